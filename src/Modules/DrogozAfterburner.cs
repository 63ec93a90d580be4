using R2API;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Thrust's Afterburner: while the buff lasts the body moves ThrustMoveSpeedBonus faster. The
    /// fuel half of Afterburner is the booster's PulseFuelEfficiency.
    /// </summary>
    internal static class DrogozAfterburner
    {
        internal static BuffDef buffDef;

        internal static void Init()
        {
            if (buffDef)
            {
                return;
            }

            buffDef = Content.CreateAndAddBuff("PERSONAL_DROGOZ_AFTERBURNER", null, new Color(1f, 0.5f, 0.1f), false, false);
            buffDef.isCooldown = false;
            buffDef.isHidden = false;
            RecalculateStatsAPI.GetStatCoefficients += HandleStatCoefficients;
        }

        /// <summary>
        /// A second Thrust while the buff runs refreshes it to the longer of the two durations.
        /// </summary>
        internal static void Apply(CharacterBody body, float duration)
        {
            if (!body || !buffDef)
            {
                return;
            }

            body.AddTimedBuff(buffDef, duration);
            Log.Debug("Buffs", $"Afterburner applied body={body.name} duration={duration:0.0}s bonus={DrogozConfig.ThrustMoveSpeedBonus.Value:0.00}");
        }

        private static void HandleStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body && buffDef && body.HasBuff(buffDef))
            {
                args.moveSpeedMultAdd += DrogozConfig.ThrustMoveSpeedBonus.Value;
            }
        }
    }
}
