/*
 * Plays the reload animation stretched over the configured duration divided by attack speed; on
 * the authority, once that time passes, it refills the primary to max stock and returns to main.
 */
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class Reload : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var reloadDuration = Mathf.Max(0.1f, DrogozConfig.RocketReloadDuration.Value) / Mathf.Max(0.01f, attackSpeedStat);
            PlayCrossfade("FullBody, Override", "Reload", "Reload.playbackRate", reloadDuration, 0.15f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Recomputed every tick from current attack speed, so a mid-reload change in attack
            // speed moves the end time but not the animation already started.
            var reloadDuration = Mathf.Max(0.1f, DrogozConfig.RocketReloadDuration.Value) / Mathf.Max(0.01f, attackSpeedStat);
            if (!isAuthority || fixedAge < reloadDuration)
            {
                return;
            }

            var primary = skillLocator ? skillLocator.primary : null;
            if (primary)
            {
                primary.stock = primary.maxStock;
                // Clearing the stopwatch restarts any partial recharge from zero after the refill.
                primary.rechargeStopwatch = 0f;
            }

            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }
}
