/*
 * Tells which special skill a body has equipped by comparing exact skill names on its special
 * slot; it returns None if the body, locator, slot or skill definition is missing, and Other for
 * any other skill.
 */
using DrogozSurvivor.SkillStates;
using RoR2;
using DrogozSurvivor;
using R2API;
using UnityEngine;
using DrogozSurvivor.Components;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozSpecial
    {
        internal static DrogozSpecialKind GetSpecial(CharacterBody body)
        {
            if (!body || !body.skillLocator || !body.skillLocator.special) return DrogozSpecialKind.None;
            RoR2.Skills.SkillDef def = body.skillLocator.special.skillDef;
            if (!def) return DrogozSpecialKind.None;
            if (def.skillName == "DrogozSalvo") return DrogozSpecialKind.Salvo;
            if (def.skillName == "DrogozDragonPunch") return DrogozSpecialKind.DragonPunch;
            return DrogozSpecialKind.Other;
        }
    }
}
