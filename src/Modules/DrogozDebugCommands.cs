/*
 * Registers three cheat console commands that act only on the sender's body, once it is confirmed
 * as the Drogoz body. One shortens the Thrust cooldown, one sets Booster fuel to a percentage, and
 * one runs the loadout card self-test. Each command reports through the command arguments' log,
 * including when the sender or component is missing.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.SkillStates;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozDebugCommands
    {
        [ConCommand(commandName = "drogoz_thrust_refund", flags = ConVarFlags.Cheat, helpText = "Removes seconds from the sender's Thrust cooldown. Usage: drogoz_thrust_refund [seconds]")]
        private static void CCRefundThrust(ConCommandArgs args)
        {
            CharacterBody body = args.TryGetSenderBody();
            if (!IsDrogoz(body))
            {
                args.Log("The sender must be Drogoz.");
                return;
            }

            // Defaults to the configured per-enemy refund; a given argument replaces it, and a
            // negative argument becomes zero.
            float refund = DrogozConfig.ThrustRefundPerEnemy.Value;
            if (args.TryGetArgFloat(0) is float seconds)
            {
                refund = Mathf.Max(0f, seconds);
            }

            // The cooldown is read before and after the call so the log can show the change; a
            // body without a utility skill reads as 0.
            float previousCooldown = body.skillLocator.utility ? body.skillLocator.utility.cooldownRemaining : 0f;
            bool changed = Thrust.ReduceCooldown(body, refund);
            float currentCooldown = body.skillLocator.utility ? body.skillLocator.utility.cooldownRemaining : 0f;

            // The return value of ReduceCooldown picks the message; false is reported as no active
            // cooldown.
            args.Log(changed
                ? "Thrust cooldown: " + previousCooldown.ToString("0.00") + "s -> " + currentCooldown.ToString("0.00") + "s"
                : "Thrust has no active cooldown to reduce.");
        }

        [ConCommand(commandName = "drogoz_booster_fuel", flags = ConVarFlags.Cheat, helpText = "Sets the sender's Booster fuel from 0 to 100. Usage: drogoz_booster_fuel [percent]")]
        private static void CCSetBoosterFuel(ConCommandArgs args)
        {
            CharacterBody body = args.TryGetSenderBody();
            if (!IsDrogoz(body))
            {
                args.Log("The sender must be Drogoz.");
                return;
            }

            DrogozBooster booster = body.GetComponent<DrogozBooster>();
            if (!booster)
            {
                args.Log("Drogoz has no Booster component.");
                return;
            }

            // With no argument the tank is filled; for example 150 clamps to 100, and 40 sets fuel
            // to 0.4 × FuelCapacity.
            float percent = 100f;
            if (args.TryGetArgFloat(0) is float requested)
            {
                percent = Mathf.Clamp(requested, 0f, 100f);
            }

            booster.SetFuel(booster.FuelCapacity * percent * 0.01f);
            // Reads FuelPercent back rather than echoing the request, so the log shows what the
            // component now holds.
            args.Log("Booster fuel: " + Mathf.RoundToInt(booster.FuelPercent * 100f) + "%");
        }

        [ConCommand(commandName = "drogoz_test_cards", flags = ConVarFlags.Cheat, helpText = "Tests every selected loadout card and restores health, fuel, ammo, and cooldowns.")]
        private static void CCTestCards(ConCommandArgs args)
        {
            CharacterBody body = args.TryGetSenderBody();
            if (!IsDrogoz(body))
            {
                args.Log("The sender must be Drogoz.");
                return;
            }

            // args.Log is passed as the output sink so the self-test writes its messages through
            // the same command log.
            DrogozCardSelfTest.Run(body, args.Log);
        }

        /// <summary>
        /// Identifies the hero by body index, as the model restorer does. Spawned bodies are named
        /// "DrogozBody(Clone)", so the GameObject name cannot tell.
        /// </summary>
        private static bool IsDrogoz(CharacterBody body)
        {
            // A null or destroyed body fails the first check, so the index comparison never runs
            // on it.
            return body && body.bodyIndex == BodyCatalog.FindBodyIndex("DrogozBody");
        }
    }
}
