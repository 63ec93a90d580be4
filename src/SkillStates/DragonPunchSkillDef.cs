/*
 * Skill definition for the dragon punch that refuses use while the punch component reports
 * IsFlying, and shortens the recharge when the body's misc component has HasReignOfTerror set.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class DragonPunchSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            // Checked before the base test, so a flying body is rejected no matter how much stock
            // it has.
            if (IsFlying(skillSlot))
            {
                return false;
            }

            return base.CanExecute(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return !IsFlying(skillSlot) && base.IsReady(skillSlot);
        }

        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            var interval = base.GetRechargeInterval(skillSlot);
            var body = skillSlot ? skillSlot.characterBody : null;
            var misc = body ? body.GetComponent<DrogozMiscComponent>() : null;
            if (misc && misc.HasReignOfTerror)
            {
                // Negative config values are floored to zero, so the reduction can never lengthen
                // the cooldown; an 8 s base with a 3 s reduction gives 5 s.
                interval -= Mathf.Max(0f, DrogozConfig.ReignOfTerrorCooldownReduction.Value);
            }

            // The result never drops below 0.5 s; a 2 s base with a 3 s reduction gives 0.5 s, not
            // -1 s.
            return Mathf.Max(0.5f, interval);
        }

        private static bool IsFlying(GenericSkill skillSlot)
        {
            var body = skillSlot ? skillSlot.characterBody : null;
            var punch = body ? body.GetComponent<DrogozDragonPunchComponent>() : null;
            return punch && punch.IsFlying;
        }
    }
}
