/*
 * Enters without any effect and, on the authority, hands control back to the main state after 0.05
 * seconds of fixed time; while it runs, only PrioritySkill or higher interrupts it.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class TalentState : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 0.05f && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
