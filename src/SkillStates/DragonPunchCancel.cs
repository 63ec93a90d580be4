/*
 * Skill state that, only on the authority, asks the body's dragon punch component (if present) to
 * cancel and then sends the state machine straight back to main.
 */
using DrogozSurvivor.Components;
using EntityStates;
using RoR2;

namespace DrogozSurvivor.SkillStates
{
    public class DragonPunchCancel : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority)
            {
                return;
            }

            var component = GetComponent<DrogozDragonPunchComponent>();
            if (component)
            {
                component.RequestCancel();
            }

            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt at Death priority can cut this state short.
            return InterruptPriority.Death;
        }
    }
}
