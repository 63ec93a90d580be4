/*
 * Short lead-in state that plays the reload entry animation and, on the authority, moves to Reload
 * once 0.12 s scaled by attack speed has passed.
 */
using DrogozSurvivor.Modules;
using EntityStates;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class EnterReload : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "EnterReload", 0.15f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // At double attack speed the wait is 0.06 s. The 0.01 floor keeps the division finite.
            var enterDuration = 0.12f / Mathf.Max(0.01f, attackSpeedStat);
            if (isAuthority && fixedAge >= enterDuration)
            {
                outer.SetNextState(new Reload());
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Any interrupt can cancel the lead-in.
            return InterruptPriority.Any;
        }
    }
}
