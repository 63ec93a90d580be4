/*
 * Runs the rocket-launcher primary as a magazine. While rockets remain, the skill's recharge is
 * kept blocked, with its stopwatch pinned every tick, and only an empty magazine lets the normal
 * recharge run. A separate auto reload starts once the magazine is partly spent and a configurable
 * delay has passed, and NotifyPrimaryShot pushes that delay back. FixedUpdate drives every step
 * and plays a reload animation stretched to the recharge duration. InterruptReload cancels any
 * reload and holds recharge blocked for a given time, and OnDisable releases the block.
 */
using RoR2;
using System;
using UnityEngine;
using DrogozSurvivor.Survivors.Drogoz;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    public class DrogozMagazineRechargeComponent : MonoBehaviour
    {
        private GenericSkill primary;
        private CharacterBody body;
        private Animator animator;
        /// <summary>
        /// Starts at -1 so the first tick that sees an empty magazine counts as a change and starts
        /// the recharge.
        /// </summary>
        private int lastPrimaryStock = -1;
        private float reloadClipLength;
        /// <summary>
        /// Time.time deadline set by InterruptReload; until it passes, FixedUpdate only keeps
        /// recharge blocked.
        /// </summary>
        private float reloadSuppressedUntil;
        private bool reloadAnimationActive;
        /// <summary>
        /// Records whether SetBlockedCooldownSkillState(true) is in effect, so the block call is
        /// made once and not every tick.
        /// </summary>
        private bool rechargeBlocked;
        /// <summary>
        /// While true, the empty-magazine branch is skipped, so the unblocked recharge can top up a
        /// partly spent magazine.
        /// </summary>
        private bool autoReloadActive;
        private float nextAutoReloadTime;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            Refresh();
            FindAnimator();
            FindReloadClipLength();
            // Starts the idle timer at spawn, so an auto reload cannot begin at once.
            nextAutoReloadTime = Time.time + GetAutoReloadDelay();
        }

        public void Refresh()
        {
            SkillLocator locator = GetComponent<SkillLocator>();
            primary = locator ? locator.primary : null;
        }

        private void FixedUpdate()
        {
            if (!primary)
            {
                Refresh();
                if (!primary) return;
            }

            // The model can be missing at Awake, so the animator lookup is retried here and the
            // clip length is looked up again with it.
            if (!animator)
            {
                FindAnimator();
                FindReloadClipLength();
            }

            if (Time.time < reloadSuppressedUntil)
            {
                SuppressPrimaryRecharge();
                reloadAnimationActive = false;
                return;
            }

            if (DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance == null ||
                !DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.RocketLauncherDef) return;

            // Any primary other than the rocket launcher is kept blocked, so it never recharges
            // here.
            bool usingRocketLauncher = primary.skillDef == DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.RocketLauncherDef;
            if (usingRocketLauncher)
            {
                if (!autoReloadActive)
                {
                    if (primary.stock > 0)
                    {
                        SuppressPrimaryRecharge();
                    }
                    else if (lastPrimaryStock != 0 || rechargeBlocked)
                    {
                        primary.SetBlockedCooldownSkillState(false);
                        rechargeBlocked = false;
                        primary.rechargeStopwatch = 0f;
                        lastPrimaryStock = 0;
                        Log.Debug("Animation", "Drogoz magazine is empty. Reload recharge started.");
                    }
                }
            }
            else
            {
                SuppressPrimaryRecharge();
            }

            bool rechargeRunning = usingRocketLauncher && primary.stock <= 0 && primary.rechargeStock > 0 &&
                                   (primary.cooldownRemaining > 0f || primary.rechargeStopwatch > 0f);
            if (autoReloadActive && primary.stock >= primary.maxStock)
            {
                FinishAutoReload();
            }
            else if (!autoReloadActive && usingRocketLauncher && primary.stock > 0 && primary.stock < primary.maxStock &&
                     !rechargeRunning && Time.time >= nextAutoReloadTime)
            {
                StartAutoReload();
            }

            // The animation flag latches until no reload is running, so each reload triggers the
            // animation once.
            bool reloadRunning = rechargeRunning || autoReloadActive;
            if (reloadRunning && !reloadAnimationActive) StartReloadAnimation();
            else if (!reloadRunning) reloadAnimationActive = false;
        }

        private void FindAnimator()
        {
            if (body && body.modelLocator && body.modelLocator.modelTransform)
                animator = body.modelLocator.modelTransform.GetComponentInChildren<Animator>(true);
        }

        private void FindReloadClipLength()
        {
            reloadClipLength = 0f;
            if (!animator || !animator.runtimeAnimatorController) return;
            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            {
                // Takes the first clip named exactly "reload" or ending in "|reload"
                // (case-insensitive); with no match the length stays 0.
                if (clip && (clip.name == "reload" || clip.name.EndsWith("|reload", StringComparison.OrdinalIgnoreCase)))
                {
                    reloadClipLength = clip.length;
                    return;
                }
            }
        }

        private void StartReloadAnimation()
        {
            // The flag is set before the animator and layer checks, so a missing layer is not
            // retried every tick.
            reloadAnimationActive = true;
            if (!animator)
            {
                return;
            }
            int layer = animator.GetLayerIndex("FullBody, Override");
            if (layer < 0)
            {
                return;
            }
            animator.SetLayerWeight(layer, 1f);
            float duration = GetReloadDuration();
            // Example: a 2 s clip over a 4 s reload gives rate 0.5, so the clip spans the whole
            // reload; with no clip found the rate is 1.
            float rate = reloadClipLength > 0f ? reloadClipLength / duration : 1f;
            animator.SetFloat("Reload.playbackRate", rate);
            animator.CrossFadeInFixedTime("Reload", 0.15f, layer);
            Log.Debug("Animation", $"Drogoz reload animation started. duration={duration:0.00}s rate={rate:0.00}.");
        }

        private void StartAutoReload()
        {
            autoReloadActive = true;
            primary.SetBlockedCooldownSkillState(false);
            rechargeBlocked = false;
            primary.rechargeStopwatch = 0f;
            // Clearing the flag lets FixedUpdate start the reload animation on this same tick.
            reloadAnimationActive = false;
            Log.Debug("Animation", $"Drogoz auto reload started. stock={primary.stock}/{primary.maxStock} duration={GetReloadDuration():0.00}s.");
        }

        private void FinishAutoReload()
        {
            autoReloadActive = false;
            nextAutoReloadTime = Time.time + GetAutoReloadDelay();
            reloadAnimationActive = false;
            Log.Debug("Animation", $"Drogoz auto reload complete. stock={primary.stock}/{primary.maxStock}.");
        }

        private void CancelAutoReload()
        {
            // Does nothing when no auto reload is running, so the idle timer is left untouched in
            // that case.
            if (!autoReloadActive) return;
            autoReloadActive = false;
            nextAutoReloadTime = Time.time + GetAutoReloadDelay();
            reloadAnimationActive = false;
            Log.Debug("Animation", "Drogoz auto reload interrupted. Waiting for next auto reload timer.");
        }

        public void NotifyPrimaryShot()
        {
            nextAutoReloadTime = Time.time + GetAutoReloadDelay();
        }

        private float GetAutoReloadDelay()
        {
            return Mathf.Max(0.1f, DrogozConfig.RocketAutoReloadDelay.Value);
        }

        private float GetReloadDuration()
        {
            if (!primary || !primary.skillDef)
                return Mathf.Max(0.1f, DrogozConfig.RocketReloadDuration.Value);
            // Duration is interval divided by recharge rate: a 3 s interval at rate 1.5 gives 2 s.
            // The rate floor of 0.01 prevents division by zero.
            float interval = Mathf.Max(0.1f, primary.GetFinalRechargeInterval());
            float recharge = Mathf.Max(0.01f, primary.skillDef.GetRechargeRate(primary));
            return Mathf.Max(0.1f, interval / recharge);
        }

        private void SuppressPrimaryRecharge()
        {
            if (!primary) return;
            if (!rechargeBlocked)
            {
                primary.SetBlockedCooldownSkillState(true);
                rechargeBlocked = true;
            }
            // Records the current stock, so a later drop to zero is seen as a change in
            // FixedUpdate.
            primary.rechargeStopwatch = Mathf.Max(0f, primary.GetFinalRechargeInterval());
            lastPrimaryStock = primary.stock;
        }

        public void InterruptReload(float suppressSeconds)
        {
            CancelAutoReload();
            SuppressPrimaryRecharge();
            // Suppression lasts at least 0.1 s. The override layer is lowered only if the reload
            // animation was playing.
            reloadSuppressedUntil = Time.time + Mathf.Max(0.1f, suppressSeconds);
            if (reloadAnimationActive && animator)
            {
                int layer = animator.GetLayerIndex("FullBody, Override");
                if (layer >= 0) animator.SetLayerWeight(layer, 0f);
            }
            reloadAnimationActive = false;
            Log.Debug("Animation",
                $"Drogoz reload interrupted. Recharge restarts after {Mathf.Max(0.1f, suppressSeconds):0.00}s.");
        }

        private void OnDisable()
        {
            autoReloadActive = false;
            if (!primary) return;
            // Lifts the block so the skill is not left stuck blocked while this component is off.
            primary.SetBlockedCooldownSkillState(false);
            primary.rechargeStopwatch = 0f;
            rechargeBlocked = false;
        }
    }
}
