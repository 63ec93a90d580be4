/*
 * Gates a skill on three checks: the body has no active salvo mode component, the base skill
 * checks pass, and either the misc component's HasReignOfTerror flag is set or the primary slot
 * holds stock. While that flag is set, the cooldown is shortened by a configured amount, down to a
 * floor.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class SalvoSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            // Salvo mode is checked first, so an active mode blocks use even when stock and
            // cooldown would allow it.
            return !HasActiveSalvoMode(skillSlot) && base.CanExecute(skillSlot) && HasPrimaryAmmoOrReign(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return !HasActiveSalvoMode(skillSlot) && base.IsReady(skillSlot) && HasPrimaryAmmoOrReign(skillSlot);
        }

        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            var cooldown = base.GetRechargeInterval(skillSlot);
            var body = skillSlot.characterBody;
            var misc = body ? body.GetComponent<DrogozMiscComponent>() : null;
            if (misc && misc.HasReignOfTerror)
            {
                // Negative config values are clamped to zero, so the reduction can never lengthen
                // the cooldown.
                cooldown -= Mathf.Max(0f, DrogozConfig.ReignOfTerrorCooldownReduction.Value);
            }

            // For example, a base of 6 with a reduction of 8 gives -2, which is raised to the 0.5
            // second floor.
            return Mathf.Max(0.5f, cooldown);
        }

        private static bool HasActiveSalvoMode(GenericSkill skillSlot)
        {
            var body = skillSlot.characterBody;
            var component = body ? body.GetComponent<DrogozSalvoModeComponent>() : null;
            return component && component.IsActive;
        }

        private static bool HasPrimaryAmmoOrReign(GenericSkill skillSlot)
        {
            var body = skillSlot.characterBody;
            if (!body)
            {
                // Without a body there is no primary to check, so the skill is unavailable.
                return false;
            }

            var misc = body.GetComponent<DrogozMiscComponent>();
            if (misc && misc.HasReignOfTerror)
            {
                // With the flag set, primary ammo is not required.
                return true;
            }

            return body.skillLocator && body.skillLocator.primary && body.skillLocator.primary.stock > 0;
        }
    }
}
