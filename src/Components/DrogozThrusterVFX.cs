/*
 * Shows thruster particle effects on six wing emitter bones while the character is alive and its
 * booster is boosting or thrusting, or its dragon punch is active. Start instantiates one hidden
 * copy of the effect prefab for each emitter found through the model's ChildLocator and caches
 * that copy's particle systems. Update then moves between three states held in active and
 * stopping: idle, playing, and fading out after emission stops, where the copies are deactivated
 * only once every particle has died. If setup fails, effects stays null and Update does nothing.
 */
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozThrusterVFX : MonoBehaviour
    {
        private static readonly string[] EmitterNames = new string[]
        {
            "l_wingfx_01_bn",
            "l_wingfx_02_bn",
            "l_wingfx_03_bn",
            "r_wingfx_01_bn",
            "r_wingfx_02_bn",
            "r_wingfx_03_bn"
        };

        public GameObject effectPrefab;

        private CharacterBody body;
        private DrogozBooster booster;
        private DrogozDragonPunchComponent dragonPunch;
        /// <summary>
        /// Indexed like EmitterNames; a slot stays null when its emitter bone was not found, so
        /// every loop null-checks it.
        /// </summary>
        private GameObject[] effects;
        private ParticleSystem[][] particles;
        private bool active;
        private bool stopping;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            booster = GetComponent<DrogozBooster>();
            dragonPunch = GetComponent<DrogozDragonPunchComponent>();

            if (!body || !booster || !effectPrefab || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return;
            }

            ChildLocator childLocator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
            if (!childLocator)
            {
                return;
            }

            effects = new GameObject[EmitterNames.Length];
            particles = new ParticleSystem[EmitterNames.Length][];

            for (int i = 0; i < EmitterNames.Length; i++)
            {
                Transform emitter = childLocator.FindChild(EmitterNames[i]);
                if (!emitter)
                {
                    continue;
                }

                GameObject effect = Instantiate(effectPrefab, emitter, false);
                effect.name = "DrogozThrusterFX";
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
                // Dividing by the emitter's world Y scale cancels the bone's scaling: with a
                // lossyScale.y of 0.5 the effect gets a local scale of 2 and appears at the
                // prefab's own size. The max guards against dividing by zero.
                float parentScale = Mathf.Max(0.0001f, emitter.lossyScale.y);
                effect.transform.localScale = Vector3.one / parentScale;
                effect.SetActive(false);
                effects[i] = effect;
                particles[i] = effect.GetComponentsInChildren<ParticleSystem>(true);
            }
        }

        private void Update()
        {
            if (!body || !booster || effects == null)
            {
                return;
            }

            bool shouldShow = body.healthComponent && body.healthComponent.alive &&
                (booster.IsBoosting || booster.IsThrustActive || (dragonPunch && dragonPunch.IsActive));

            if (shouldShow)
            {
                // Restarting while stopping resumes emission on the fading particles instead of
                // waiting for them to die.
                if (!active || stopping)
                {
                    StartEffects();
                }
                return;
            }

            // StopEffects runs once per hide, on the first frame in which active is still true,
            // and turns stopping on so that later frames poll the fade.
            if (active)
            {
                StopEffects();
            }

            if (stopping)
            {
                FinishFadeWhenDone();
            }
        }

        private void StartEffects()
        {
            active = true;
            stopping = false;

            for (int i = 0; i < effects.Length; i++)
            {
                if (!effects[i])
                {
                    continue;
                }

                effects[i].SetActive(true);
                if (particles[i] == null)
                {
                    continue;
                }

                for (int j = 0; j < particles[i].Length; j++)
                {
                    if (particles[i][j])
                    {
                        particles[i][j].Play();
                    }
                }
            }
        }

        private void StopEffects()
        {
            active = false;
            stopping = true;

            for (int i = 0; i < effects.Length; i++)
            {
                if (!effects[i] || particles[i] == null)
                {
                    continue;
                }

                for (int j = 0; j < particles[i].Length; j++)
                {
                    if (particles[i][j])
                    {
                        // StopEmitting lets particles that have already been emitted live out
                        // their lifetime, which is what FinishFadeWhenDone waits for.
                        particles[i][j].Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
        }

        private void FinishFadeWhenDone()
        {
            bool anyAlive = false;

            for (int i = 0; i < effects.Length; i++)
            {
                if (!effects[i] || particles[i] == null)
                {
                    continue;
                }

                for (int j = 0; j < particles[i].Length; j++)
                {
                    // IsAlive(true) also counts child particle systems; one live system is enough
                    // to keep waiting until a later frame.
                    if (particles[i][j] && particles[i][j].IsAlive(true))
                    {
                        anyAlive = true;
                        break;
                    }
                }

                if (anyAlive)
                {
                    break;
                }
            }

            if (anyAlive)
            {
                return;
            }

            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i])
                {
                    effects[i].SetActive(false);
                }
            }

            // Clearing stopping returns the component to idle, so Update stops polling until the
            // effects are shown again.
            stopping = false;
        }

        private void OnDisable()
        {
            // Unlike a normal stop, disabling hides every copy at once without a fade.
            active = false;
            stopping = false;

            if (effects == null)
            {
                return;
            }

            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i])
                {
                    effects[i].SetActive(false);
                }
            }
        }
    }
}
