/*
 * Builds skill slots, skill families and skill defs on a survivor body prefab. The order is
 * ClearGenericSkills to remove the cloned slots, then CreateGenericSkillWithSkillFamily to add
 * each slot with an empty registered family, then CreateSkillDef to turn a SkillDefInfo into a
 * registered def. The Add*Skills helpers then append defs to a slot's family through the
 * SkillLocator, so the matching slot has to exist first. SkillDefInfo carries the settings, with
 * defaults for a one-charge combat skill.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// A cloned body brings its own slots, which would otherwise sit next to the new ones.
        /// </summary>
        internal static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // The true argument includes inactive children, and DestroyImmediate removes each slot
            // at once so it is gone before new slots are added.
            foreach (GenericSkill skill in bodyPrefab.GetComponentsInChildren<GenericSkill>(true))
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }
        }

        /// <summary>
        /// The slot name is also its skill name, which the talent checks match on. The slot gets a
        /// new, empty family that is registered with the content.
        /// </summary>
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, bool hidden)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            // A family name of "Primary" makes both the slot's and the skill's name "Primary".
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // A body named "DrogozBody" with family "Primary" gives "DrogozBodyPrimaryFamily".
            family.name = bodyPrefab.name + familyName + "Family";
            // Starts with no variants; AddSkillsToFamily grows this array one def at a time.
            family.variants = new SkillFamily.Variant[0];
            // The family is set through its backing field, and the shared family object is what
            // the Add*Skills helpers later modify.
            skill._skillFamily = family;
            Content.AddSkillFamily(family);
            return skill;
        }

        /// <summary>
        /// Also fills the matching SkillLocator slot, which all skill code reads.
        /// </summary>
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot, bool hidden)
        {
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // The enum name becomes the slot name, so SkillSlot.Secondary gives a slot named
            // "Secondary".
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), hidden);
            // Any other SkillSlot value still adds the slot but fills no SkillLocator field.
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    skillLocator.primary = skill;
                    break;
                case SkillSlot.Secondary:
                    skillLocator.secondary = skill;
                    break;
                case SkillSlot.Utility:
                    skillLocator.utility = skill;
                    break;
                case SkillSlot.Special:
                    skillLocator.special = skill;
                    break;
            }
            return skill;
        }

        internal static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // Each def adds one variant at the end, in argument order: two defs added to an
                // empty family become variants[0] and variants[1].
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }

        internal static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            // Throws NullReferenceException if the primary slot was never created, since the
            // locator field is still null; the other three helpers behave the same for their
            // slots.
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        internal static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        internal static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        internal static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            // Builds a plain SkillDef; the generic overload is for SkillDef subclasses.
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// Copies every field of the info; skillName also names the asset, and gameplay code
        /// matches skills by it. The def is registered with the content.
        /// </summary>
        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.skillName = skillDefInfo.skillName;
            (skillDef as ScriptableObject).name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            // Registered here, so the def reaches the content pack without callers adding it.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// The settings Skills.CreateSkillDef copies onto a new SkillDef. Icons are set on the def
    /// afterwards.
    /// </summary>
    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public string[] keywordTokens = new string[0];

        /// <summary>
        /// Has no default state; a def whose info leaves this unset has no state to enter when
        /// used.
        /// </summary>
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        /// <summary>
        /// Defaults to 0 seconds between recharges.
        /// </summary>
        public float baseRechargeInterval;
        /// <summary>
        /// The stock defaults describe one charge, restored one at a time, with one needed and one
        /// spent per use.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// These true defaults refill all stock when the skill is assigned, mark the skill as a
        /// combat skill and stop sprinting when it is used.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool mustKeyPress;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }
}
