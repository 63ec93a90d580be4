using System;
using System.IO;
using DrogozSurvivor;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrogozSurvivor.Tests
{
    /// <summary>
    /// Loads the plug-in once through the stand-in loader, as the game does, with its config in a
    /// fresh folder. Tests share the game, so they run one at a time.
    /// </summary>
    public static class Host
    {
        private static readonly object gate = new object();
        private static bool booted;

        public static string ConfigDirectory { get; } = Path.Combine(Path.GetTempPath(), "drogoz-tests-" + Guid.NewGuid().ToString("N"));

        public static void Boot()
        {
            lock (gate)
            {
                if (booted) return;
                booted = true;
                Game.ThrowExceptions = true;
                Game.Boot(typeof(DrogozSurvivorPlugin).Assembly, ConfigDirectory);
            }
        }

        public static SurvivorDef Drogoz => SurvivorCatalog.FindSurvivorDef("Drogoz");

        /// <summary>A stage with the player as Drogoz past his spawn state, and no crits.</summary>
        public static CharacterBody Stage(params Vector3[] enemies)
        {
            Boot();
            CharacterBody player = Game.StartStage(Drogoz, enemies);
            Game.Advance(0.6f);
            foreach (CharacterBody body in Game.Enemies) NoCrits(body);
            NoCrits(player);
            return player;
        }

        public static void NoCrits(CharacterBody body)
        {
            body.baseCrit = 0f;
            body.RecalculateStats();
        }
    }
}
