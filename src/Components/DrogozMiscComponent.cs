/*
 * Reports which talent skills are selected on this object. Each property takes a skill def from
 * the survivor instance and scans every GenericSkill on the object for one whose skillName matches
 * the slot and whose current skillDef matches. Combustible and Fusillade always read the "Talent"
 * slot. Wyrm Jets and Reign of Terror read "Talent2" when the AllowTwoTalents config is on, and
 * "Talent" otherwise.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;
using DrogozSurvivor.Survivors.Drogoz;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    public class DrogozMiscComponent : MonoBehaviour
    {
        public bool HasCombustible
        {
            get
            {
                return HasSelectedSkill("Talent",DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.CombustibleDef);
            }
        }
        public bool HasFusillade
        {
            get
            {
                return HasSelectedSkill("Talent",DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.FusilladeDef);
            }
        }
        public bool HasWyrmJets
        {
            get
            {
                return HasSelectedSkill(SecondaryTalentSlot,DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.WyrmJetsDef);
            }
        }
        public bool HasReignOfTerror
        {
            get
            {
                return HasSelectedSkill(SecondaryTalentSlot,DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.ReignOfTerrorDef);
            }
        }

        private static string SecondaryTalentSlot =>
            DrogozConfig.AllowTwoTalents.Value ? "Talent2" : "Talent";

        private bool HasSelectedSkill(string slotName,SkillDef skill)
        {
            // A missing skill def counts as not selected.
            if (!skill) return false;
            GenericSkill[] slots=GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].skillName == slotName && slots[i].skillDef == skill) return true;
            }
            return false;
        }
    }
}
