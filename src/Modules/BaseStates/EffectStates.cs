/*
 * Two example skill states built on BaseTimedSkillState, setting only the timing values and
 * leaving the cast hooks empty.
 */
#region Using Directives
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
#endregion
namespace DrogozSurvivor.Modules.BaseStates
{
    /// <summary>
    /// Base duration of 1.5 with a cast window from 0.2 to 0.9; if read as fractions of the
    /// duration, that is 0.3 s to 1.35 s.
    /// </summary>
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => 0.2f;
        public override float TimedBaseCastEndPercentTime => 0.9f;
        protected override void OnCastEnter()
        {
        }
        protected override void OnCastFixedUpdate()
        {
        }
        protected override void OnCastExit()
        {
        }
    }
    /// <summary>
    /// Sets only the cast start and overrides only OnCastEnter, so the end percentage and other
    /// hooks keep BaseTimedSkillState's behaviour.
    /// </summary>
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => 0.2f;
        protected override void OnCastEnter()
        {
        }
    }
}
