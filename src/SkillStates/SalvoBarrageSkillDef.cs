/*
 * Extends the base skill checks so the skill can neither fire nor show as ready unless its own
 * slot holds at least one stock.
 */
using RoR2;
using RoR2.Skills;

namespace DrogozSurvivor.SkillStates
{
    public class SalvoBarrageSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            return base.CanExecute(skillSlot) && skillSlot.stock > 0;
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && skillSlot.stock > 0;
        }
    }
}
