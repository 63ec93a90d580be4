/*
 * Skill definition for the dragon punch cancel that can be used and shows ready only while the
 * body's dragon punch component reports IsActive, in addition to the normal SkillDef checks.
 */
using DrogozSurvivor.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class DragonPunchCancelSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            return IsActive(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return IsActive(skillSlot) && base.IsReady(skillSlot);
        }

        private static bool IsActive(GenericSkill skillSlot)
        {
            var body = skillSlot ? skillSlot.characterBody : null;
            var component = body ? body.GetComponent<DrogozDragonPunchComponent>() : null;
            // A missing slot, body or component counts as inactive, so the cancel stays
            // unavailable.
            return component && component.IsActive;
        }
    }
}
