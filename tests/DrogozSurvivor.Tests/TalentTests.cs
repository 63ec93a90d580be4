/*
 * Tests each talent by writing loadout indices before the stage is built. The talents covered are
 * Combustible burns and knockback, Fusillade crits, Wyrm Jets lift and air damage reduction, and
 * Reign of Terror changes to Salvo and Dragon Punch. A final test covers the config that splits
 * talents into two rows. TalentStage sets the Talent and Special choices and stages the scene,
 * then clears the shared loadout. It reuses helpers from the other test classes: Tough, HitsOn and
 * the fire-spit detonation helper.
 */
using System.Linq;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using DrogozSurvivor.SkillStates;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;
using Survivor = DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor;

namespace DrogozSurvivor.Tests
{
    public class TalentTests
    {
        /// <summary>With one talent row the four talents are its variants, in this order.</summary>
        private const int Combustible = 0, Fusillade = 1, WyrmJets = 2, ReignOfTerror = 3;

        /// <summary>
        /// The choices must be in the loadout before Host.Stage builds the player. They are cleared
        /// in finally even if staging throws, so other tests start from the defaults. Passing 0 for
        /// special picks Salvo and 1 picks Dragon Punch.
        /// </summary>
        private static CharacterBody TalentStage(int talent, int special, params Vector3[] enemies)
        {
            Host.Boot();
            Game.Loadout["Talent"] = talent;
            Game.Loadout["Special"] = special;
            try
            {
                return Host.Stage(enemies);
            }
            finally
            {
                Game.Loadout.Clear();
            }
        }

        [Fact]
        public void CombustibleDetonationsKnockBackAndBurn()
        {
            CharacterBody player = TalentStage(Combustible, 0, new Vector3(0f, 0f, 12f));
            CharacterBody enemy = Game.Enemies[0];
            SalvoTests.Tough(enemy);
            // A detonation triggered through the fire-spit test helper supplies the Combustible
            // blast.
            FireSpitTests.DetonateOverhead();

            Assert.False(enemy.characterMotor.isGrounded, "the detonation throws the enemy up");
            DotController dots = enemy.GetComponent<DotController>();
            // The target must carry exactly the configured number of burn stacks.
            Assert.Equal(DrogozConfig.CombustibleBurnStacks.Value, dots.dotStackList.Count(s => s.dotIndex == DotController.DotIndex.Burn));
        }

        [Fact]
        public void FusilladeMakesDirectRocketHitsCritical()
        {
            CharacterBody player = TalentStage(Fusillade, 0, new Vector3(0f, 0f, 12f), new Vector3(2f, 0f, 13f));
            Game.Press("primary");
            Game.Advance(0.5f);

            DamageRecord direct = Assert.Single(RocketTests.HitsOn(Game.Enemies[0]));
            Assert.True(direct.Info.crit);
            // A crit doubles the hit, so the direct hit is 2 × damage × rocket coefficient. The
            // splash on the second enemy stays non-critical.
            Assert.Equal(2f * player.damage * DrogozConfig.RocketDamage.Value, direct.Dealt, 3);
            Assert.False(Assert.Single(RocketTests.HitsOn(Game.Enemies[1])).Info.crit);
        }

        [Fact]
        public void WyrmJetsLiftHigherAndShieldInTheAir()
        {
            CharacterBody player = TalentStage(WyrmJets, 0);
            Game.Hold("jump");
            Game.Advance(2f);
            // After 2 s of holding jump, vertical speed must exceed the configured maximum lift by
            // more than 1.
            Assert.True(player.characterMotor.velocity.y > DrogozConfig.BoosterMaxLiftSpeed.Value + 1f);
            Assert.True(player.HasBuff(DrogozCards.wyrmJetsAirBuff));

            player.healthComponent.TakeDamage(new DamageInfo { damage = 20f, position = player.corePosition });
            // For example, with a reduction of 0.25 the 20-point hit is logged as 15.
            Assert.Equal(20f * (1f - DrogozConfig.WyrmJetsAirDamageReduction.Value), RocketTests.HitsOn(player).Last().Dealt, 3);
        }

        [Fact]
        public void ReignOfTerrorArmsSalvoAtOnceFromAnEmptyMagazine()
        {
            CharacterBody player = TalentStage(ReignOfTerror, 0);
            GenericSkill primary = player.skillLocator.primary;
            primary.stock = 0;
            Game.Press("special");
            Game.Advance(0.3f);
            Assert.Equal("DrogozSalvoBarrage", primary.skillDef.skillName);
            // Arming from an empty magazine still loads the configured Reign of Terror ammo.
            Assert.Equal(DrogozConfig.ReignOfTerrorAmmo.Value, primary.stock);
            Assert.Equal(DrogozConfig.SalvoCooldown.Value - DrogozConfig.ReignOfTerrorCooldownReduction.Value, player.skillLocator.special.GetFinalRechargeInterval());
        }

        [Fact]
        public void ReignOfTerrorTurnsDragonPunchIntoAGrowingRam()
        {
            // The nearer enemy is toughened so the ram keeps going; the farther one is not, so it
            // dies and counts as a kill.
            CharacterBody player = TalentStage(ReignOfTerror, 1, new Vector3(0f, 0f, 8f), new Vector3(0f, 0f, 16f));
            SalvoTests.Tough(Game.Enemies[0]);
            float start = Time.time;
            Game.Press("special");
            Game.Advance(DrogozConfig.DragonPunchChannel.Value + 1.5f);

            float first = Assert.Single(RocketTests.HitsOn(Game.Enemies[0])).Dealt;
            // The ram's first hit scales from baseDamage rather than the recalculated damage stat.
            // The second hit is the first multiplied by the growth factor.
            Assert.Equal(player.baseDamage * DrogozConfig.DragonPunchReignDamage.Value, first, 2);
            Assert.Equal(first * DrogozConfig.DragonPunchReignDamageGrowthPerHit.Value, Assert.Single(RocketTests.HitsOn(Game.Enemies[1])).Dealt, 2);
            Assert.False(Game.Enemies[1].healthComponent.alive);
            // Channel time plus 1.5 s is still inside the ram's flight.
            Assert.IsType<DragonPunch>(EntityStateMachine.FindByCustomName(player.gameObject, "Weapon").state);

            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            // Steps at most 1000 frames until Dragon Punch ends.
            for (int i = 0; i < 1000 && weapon.state is DragonPunch; i++) Game.Step();
            float flight = DrogozConfig.DragonPunchReignFlightTime.Value + DrogozConfig.DragonPunchReignKillDurationBonus.Value;
            // Total time must exceed channel, base flight and kill bonus together, which shows the
            // kill extended the flight.
            Assert.True(Time.time - start > DrogozConfig.DragonPunchChannel.Value + flight, "the kill lengthened the flight");
            float cooldown = DrogozConfig.DragonPunchCooldown.Value - DrogozConfig.ReignOfTerrorCooldownReduction.Value;
            // For example, a cooldown of 10 with a reduction of 2 gives 8. One kill then removes
            // the per-kill amount, say 1, and a refund of 0.25 removes 2, leaving 5.
            float expected = cooldown - DrogozConfig.DragonPunchReignCooldownReductionPerKill.Value - cooldown * DrogozConfig.DragonPunchRefund.Value;
            Assert.Equal(expected, player.skillLocator.special.cooldownRemaining, 1);
        }

        [Fact]
        public void TwoTalentRowsSplitThePairs()
        {
            Host.Boot();
            // The booted survivor is saved and restored in finally, so building a second survivor
            // here does not leave it as the current instance.
            Survivor loaded = Survivor.instance;
            DrogozConfig.AllowTwoTalents.Value = true;
            try
            {
                Survivor split = new Survivor();
                split.Initialize();
                GenericSkill[] slots = split.bodyPrefab.GetComponents<GenericSkill>();
                string[] Variants(string slot) => slots.Single(s => s.skillName == slot).skillFamily.variants.Select(v => v.skillDef.skillName).ToArray();
                Assert.Equal(new[] { "DrogozCombustible", "DrogozFusillade" }, Variants("Talent"));
                // With two rows enabled, the first row holds Combustible and Fusillade, and the
                // second holds Wyrm Jets and Reign of Terror.
                Assert.Equal(new[] { "DrogozWyrmJets", "DrogozReignOfTerror" }, Variants("Talent2"));

                // Index 1 in the second row picks Reign of Terror for the stage built from the
                // split survivor.
                Game.Loadout["Talent2"] = 1;
                Game.StartStage(split.survivorDef);
                Assert.True(Game.Player.GetComponent<DrogozMiscComponent>().HasReignOfTerror);
            }
            finally
            {
                DrogozConfig.AllowTwoTalents.Value = false;
                Survivor.instance = loaded;
                Game.Loadout.Clear();
            }
        }
    }
}
