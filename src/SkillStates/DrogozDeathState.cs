/*
 * Death state for the Drogoz body that keeps the body after death, shuts off movement, equipment,
 * skills and the booster components, and times the model's freeze to the animator's "Death" clip.
 * OnEnter reads that clip's length. FixedUpdate, on any machine running a client, waits that long,
 * stops the animator once and calls StartModelFade. StartModelFade finds a CharacterModel, adds a
 * local half-second glass overlay that fades in, and attaches a DrogozDeathModelCleanup that hides
 * the renderers when the overlay ends.
 */
using EntityStates;
using DrogozSurvivor.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.SkillStates
{
    public class DrogozDeathState : GenericCharacterDeath
    {
        /// <summary>
        /// Fallback wait in seconds when no clip named "Death" is found; OnEnter replaces it with
        /// that clip's length.
        /// </summary>
        private float deathDuration = 2f;
        private bool animatorStopped;

        /// <summary>
        /// Returning false keeps the base death state from destroying the body on its own, so the
        /// model stays for the fade.
        /// </summary>
        public override bool shouldAutoDestroy => false;

        public override void OnEnter()
        {
            base.OnEnter();
            Log.Debug("Animation", "DrogozDeathState entered");

            // These stop the dead body from moving, using equipment or firing skills while the
            // animation plays.
            if (characterMotor)
            {
                characterMotor.enabled = false;
            }

            if (characterBody)
            {
                if (characterBody.equipmentSlot)
                {
                    characterBody.equipmentSlot.enabled = false;
                }

                if (characterBody.skillLocator)
                {
                    characterBody.skillLocator.enabled = false;
                }
            }

            DrogozBooster booster = GetComponent<DrogozBooster>();
            if (booster)
            {
                booster.StopForDeath();
            }

            DrogozBoosterAudio boosterAudio = GetComponent<DrogozBoosterAudio>();
            if (boosterAudio)
            {
                boosterAudio.StopForDeath();
            }

            Animator animator = GetModelAnimator();
            if (animator && animator.runtimeAnimatorController)
            {
                AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i] && clips[i].name == "Death")
                    {
                        // Clamped to at least 0.1 seconds, so a 0.05 second clip still waits 0.1;
                        // only the first match is used.
                        deathDuration = Mathf.Max(0.1f, clips[i].length);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the equipment slot and skill locator that OnEnter disabled, before the base
        /// exit runs.
        /// </summary>
        public override void OnExit()
        {
            if (characterBody)
            {
                if (characterBody.equipmentSlot)
                {
                    characterBody.equipmentSlot.enabled = true;
                }

                if (characterBody.skillLocator)
                {
                    characterBody.skillLocator.enabled = true;
                }
            }

            base.OnExit();
        }

        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            Animator animator = GetModelAnimator();
            if (!animator)
            {
                return;
            }

            // A negative index means the controller has no such layer, so the crossfade falls back
            // to the default layer.
            int layer = animator.GetLayerIndex("FullBody, Override");
            if (layer >= 0)
            {
                animator.SetLayerWeight(layer, 1f);
                animator.CrossFadeInFixedTime("Death", crossfadeDuration, layer);
            }
            else
            {
                animator.CrossFadeInFixedTime("Death", crossfadeDuration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Every machine with a client freezes and fades its own copy of the model; the overlay
            // below has transmit off.
            if (!NetworkClient.active)
            {
                return;
            }

            // The flag makes this run once; with a 1.6 second clip, the animator freezes on the
            // final pose at fixedAge 1.6.
            if (!animatorStopped && fixedAge >= deathDuration)
            {
                animatorStopped = true;
                Animator animator = GetModelAnimator();
                if (animator)
                {
                    animator.enabled = false;
                }

                StartModelFade();
                Log.Debug("Animation", $"Drogoz death animation finished; fade started age={fixedAge:0.00}");
            }
        }

        private void StartModelFade()
        {
            Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
            if (!modelTransform)
            {
                return;
            }

            // Looks on the body, then the model, its parents, and its children including inactive
            // ones, stopping at the first hit.
            CharacterModel characterModel = GetComponent<CharacterModel>();
            if (!characterModel)
            {
                characterModel = modelTransform.GetComponent<CharacterModel>();
            }

            if (!characterModel)
            {
                characterModel = modelTransform.GetComponentInParent<CharacterModel>();
            }

            if (!characterModel)
            {
                characterModel = modelTransform.GetComponentInChildren<CharacterModel>(true);
            }

            TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
            overlay.duration = 0.5f;
            // The model object is kept; hiding it is left to the cleanup component.
            overlay.destroyObjectOnEnd = false;
            overlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matShatteredGlass");
            overlay.inspectorCharacterModel = characterModel;
            overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            overlay.animateShaderAlpha = true;
            overlay.transmit = false;

            DrogozDeathModelCleanup cleanup = modelTransform.gameObject.GetComponent<DrogozDeathModelCleanup>();
            if (!cleanup)
            {
                cleanup = modelTransform.gameObject.AddComponent<DrogozDeathModelCleanup>();
            }

            // Matching the overlay duration hides the renderers just as the 0.5 second fade
            // completes.
            cleanup.delay = overlay.duration;
            cleanup.characterModel = characterModel;
        }
    }
}
