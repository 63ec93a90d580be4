using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Collects everything the mod creates while it loads. ContentPacks copies these lists into the
    /// content pack once the game asks for it, so anything added here before then is registered.
    /// </summary>
    internal static class Content
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            bodyPrefabs.Add(bodyPrefab);
        }

        internal static void AddMasterPrefab(GameObject masterPrefab)
        {
            masterPrefabs.Add(masterPrefab);
        }

        internal static void AddProjectilePrefab(GameObject projectilePrefab)
        {
            projectilePrefabs.Add(projectilePrefab);
        }

        internal static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            survivorDefs.Add(survivorDef);
        }

        internal static void AddSkillFamily(SkillFamily skillFamily)
        {
            skillFamilies.Add(skillFamily);
        }

        internal static void AddSkillDef(SkillDef skillDef)
        {
            skillDefs.Add(skillDef);
        }

        internal static void AddEntityState(Type entityStateType)
        {
            entityStates.Add(entityStateType);
        }

        /// <summary>
        /// The name is also the language token of the buff's name. The icon may be null; the game
        /// then shows the buff without one.
        /// </summary>
        internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            buffDefs.Add(buffDef);
            return buffDef;
        }

        internal static void CreateAndAddEffectDef(GameObject effectPrefab)
        {
            effectDefs.Add(new EffectDef(effectPrefab));
        }
    }
}
