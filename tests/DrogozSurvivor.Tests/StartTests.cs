/*
 * Checks that the mod starts up correctly. It covers the example program's character select, the
 * config file written to disk and read back, debug tag switches, catalog registration, the state a
 * spawned player runs, and console commands limited to Drogoz. Several tests change shared static
 * state, namely the loadout and config entries. They put it back in finally blocks because later
 * tests read the same state.
 */
using System.IO;
using System.Linq;
using DrogozSurvivor.Modules;
using DrogozSurvivor.SkillStates;
using RoR2;
using RoR2.Skills;
using StandIn;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class StartTests
    {
        [Fact]
        public void ExampleCharacterSelectPicksDragonPunchForTheNextStage()
        {
            Host.Boot();
            StringWriter output = new StringWriter();
            try
            {
                // The script opens select, picks Dragon Punch, tries a button that does not exist,
                // starts play and presses special.
                Example.Program.Run(new StringReader("select\nclick DrogozDragonPunch\nclick Nothing\nplay\nspecial\n"), output);
            }
            finally
            {
                // Selecting in the example writes into the shared loadout, so it is cleared here
                // even if Run throws.
                Game.Loadout.Clear();
            }
            string[] lines = output.ToString().Split('\n');
            // A leading "*" marks the chosen variant in the select listing.
            Assert.Contains(lines, line => line.Contains("* DrogozDragonPunch: Dragon Punch"));
            Assert.Contains(lines, line => line == "No button named \"Nothing\" is shown.");
            // The last "pos" status line must show the Weapon state entered after pressing
            // special.
            Assert.Contains("state DragonPunch", lines.Last(line => line.StartsWith("pos")));
        }

        [Fact]
        public void ConfigFileGivesDefaultsAndIsReadBack()
        {
            Host.Boot();
            string path = Game.Plugin.Config.ConfigFilePath;
            Assert.Equal(6, DrogozConfig.RocketMaxStock.Value);
            // The default appears both as the live value and in the file on disk.
            Assert.Contains("MaxStock = 6", File.ReadAllText(path));

            // Editing the file text and then calling Reload shows that values are read back from
            // disk, not only kept in memory.
            File.WriteAllText(path, File.ReadAllText(path).Replace("MaxStock = 6", "MaxStock = 4"));
            Game.Plugin.Config.Reload();
            try
            {
                Assert.Equal(4, DrogozConfig.RocketMaxStock.Value);
            }
            finally
            {
                // Restoring and saving returns the file on disk to its default for the other
                // tests.
                DrogozConfig.RocketMaxStock.Value = 6;
                Game.Plugin.Config.Save();
            }
        }

        [Fact]
        public void DebugTagsFollowTheMasterSwitchAndTheirOwnSwitch()
        {
            Host.Boot();
            try
            {
                DrogozConfig.DebugAbilities.Value = true;
                DrogozConfig.DebugGeneral.Value = true;
                // The tag's own switch is on, but the master switch is still off, so the tag stays
                // disabled.
                Assert.False(DrogozConfig.IsDebugTagEnabled("Abilities"));

                DrogozConfig.DebugEnabled.Value = true;
                Assert.True(DrogozConfig.IsDebugTagEnabled("Abilities"));
                Assert.False(DrogozConfig.IsDebugTagEnabled("Buffs"));
                // With the master switch on, an unknown tag is enabled while DebugGeneral is on. A
                // null tag is refused once DebugGeneral is off.
                Assert.True(DrogozConfig.IsDebugTagEnabled("NoSuchTag"));
                DrogozConfig.DebugGeneral.Value = false;
                Assert.False(DrogozConfig.IsDebugTagEnabled(null));
            }
            finally
            {
                DrogozConfig.DebugEnabled.Value = false;
                DrogozConfig.DebugAbilities.Value = false;
            }
        }

        [Fact]
        public void CatalogsHoldTheSurvivorAndItsSkills()
        {
            Host.Boot();
            SurvivorDef survivor = Host.Drogoz;
            Assert.NotNull(survivor);
            // The display token must resolve through the language table to the visible name.
            Assert.Equal("Drogoz", RoR2.Language.GetString(survivor.displayNameToken));
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(BodyCatalog.FindBodyIndex("DrogozBody"));
            Assert.Equal(survivor.bodyPrefab, body.gameObject);
            Assert.NotNull(MasterCatalog.FindMasterPrefab("DrogozMonsterMaster"));
            Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex("PERSONAL_DROGOZ_AFTERBURNER"));
            Assert.NotNull(ProjectileCatalog.FindProjectilePrefab("DrogozRocketProjectile"));
            Assert.True(EntityStateCatalog.IsRegistered(typeof(DrogozMainState)));

            GenericSkill[] slots = body.GetComponents<GenericSkill>();
            // Slots are checked in prefab component order, with the talent slot ahead of the four
            // skills.
            Assert.Equal(new[] { "Talent", "Primary", "Secondary", "Utility", "Special" }, slots.Select(s => s.skillName));
            SkillLocator locator = body.GetComponent<SkillLocator>();
            string[] Variants(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillName).ToArray();
            Assert.Equal(new[] { "DrogozRocketLauncher" }, Variants(locator.primary));
            Assert.Equal(new[] { "DrogozFireSpit" }, Variants(locator.secondary));
            Assert.Equal(new[] { "DrogozThrust" }, Variants(locator.utility));
            // Salvo is variant 0 and Dragon Punch is variant 1. The talent tests rely on these
            // indices when they choose a special.
            Assert.Equal(new[] { "DrogozSalvo", "DrogozDragonPunch" }, Variants(locator.special));
            Assert.Contains(locator.special.skillFamily, SkillCatalog.allSkillFamilies);
            Assert.Contains(locator.special.skillFamily.variants[1].skillDef, SkillCatalog.allSkillDefs);
        }

        [Fact]
        public void SpawnedPlayerRunsTheMainState()
        {
            CharacterBody player = Host.Stage();
            // The "(Clone)" suffix shows the player is an instantiated copy of the registered body
            // prefab.
            Assert.Equal("DrogozBody(Clone)", player.name);
            EntityStateMachine body = EntityStateMachine.FindByCustomName(player.gameObject, "Body");
            Assert.IsType<DrogozMainState>(body.state);
        }

        [Fact]
        public void ConsoleCommandNeedsDrogoz()
        {
            CharacterBody player = Host.Stage(new UnityEngine.Vector3(0f, 0f, 10f));
            Game.Submit("drogoz_booster_fuel 50");
            // The local sender controls Drogoz, so the fuel is set and reported.
            Assert.Equal("Booster fuel: 50%", RoR2.Console.instance.logs.Last());

            NetworkUser other = new UnityEngine.GameObject("Other").AddComponent<NetworkUser>();
            // Giving the second user an enemy's master makes it a sender that is not Drogoz.
            other.master = Game.Enemies[0].master;
            RoR2.Console.instance.SubmitCmd(other, "drogoz_booster_fuel 50");
            Assert.Equal("The sender must be Drogoz.", RoR2.Console.instance.logs.Last());
        }
    }
}
