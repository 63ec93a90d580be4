/*
 * Skill definition that cuts the recharge interval to 67% while the body's inventory counts at
 * least one EquipmentMagazineVoid, with a floor of 0.5 s; for example, 4 s becomes 2.68 s.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class DrogozRocketLauncherSkillDef : SkillDef
    {
        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            var interval = base.GetRechargeInterval(skillSlot);
            var body = skillSlot ? skillSlot.characterBody : null;
            if (body && body.inventory && body.inventory.GetItemCountEffective(DLC1Content.Items.EquipmentMagazineVoid) > 0)
            {
                interval *= 0.67f;
            }

            return Mathf.Max(0.5f, interval);
        }
    }
}
