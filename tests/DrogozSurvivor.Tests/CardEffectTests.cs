/*
 * Equips five-card loadouts through the saved card storage and stages a player with a chosen
 * special. It then fires skills and checks each card's effect on heals, cooldowns, buffs, fuel,
 * knockback and damage taken. CardStage turns cards on, stores the loadout and sets the special
 * variant before staging, because the body reads these when it spawns. Dispose restores the shared
 * static config and storage so later tests start with cards off and the default refill rate. Enemy
 * hardening, hit records and the overhead detonation come from the rocket, salvo and fire spit
 * tests.
 */
using System;
using System.Linq;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    /// <summary>Each card through the skill or event that sets it off, grouped by skill.</summary>
    public class CardEffectTests : IDisposable
    {
        /// <summary>
        /// Writes the static config, storage and loadout choice before staging so the spawned body
        /// picks them up. The special entry is cleared in finally so the next stage falls back to
        /// the default special even if staging throws.
        /// </summary>
        private static CharacterBody CardStage(CardLoadout loadout, int special, params Vector3[] enemies)
        {
            Host.Boot();
            DrogozConfig.LoadoutCardsEnabled.Value = true;
            DrogozCardLoadoutStorage.Current = loadout;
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

        /// <summary>
        /// These values are static and shared between tests, so each test ends with cards off, the
        /// refill rate back at 34.2 and an empty loadout.
        /// </summary>
        public void Dispose()
        {
            DrogozConfig.LoadoutCardsEnabled.Value = false;
            DrogozConfig.BoosterFuelRefillRate.Value = 34.2f;
            DrogozCardLoadoutStorage.Current = new CardLoadout();
        }

        /// <summary>
        /// Every card at rank 3, so five ids make the full 15 points a loadout needs.
        /// </summary>
        private static CardLoadout Loadout(params string[] ids) => CardTests.Loadout(ids.Select(id => (id, 3)).ToArray());

        /// <summary>
        /// Drops health to half of max first so a heal is never clipped at full health. The result
        /// is the net change, which can be negative when self-damage outweighs healing.
        /// </summary>
        private static float Heal(CharacterBody body, Action act)
        {
            body.healthComponent.health = body.maxHealth * 0.5f;
            act();
            return body.healthComponent.health - body.maxHealth * 0.5f;
        }

        [Fact]
        public void SavedLoadoutReachesTheSpawnedBodyOnlyWhenCardsAreOn()
        {
            CharacterBody player = CardStage(Loadout("bask", "hot_swap", "rocket_jump", "thrust_force", "masterful"), 0);
            Assert.Equal(3, DrogozCards.GetRank(player, "bask"));
            // Ranks are read through the config switch at query time, so turning cards off zeroes
            // them on a body that already spawned.
            DrogozConfig.LoadoutCardsEnabled.Value = false;
            Assert.Equal(0, DrogozCards.GetRank(player, "bask"));

            DrogozConfig.LoadoutCardsEnabled.Value = true;
            // Ranks 3, 3, 3, 3, 2 total only 14 points, and such a loadout is expected to give the
            // body no cards at all.
            player = CardStage(CardTests.Loadout(("bask", 3), ("hot_swap", 3), ("rocket_jump", 3), ("thrust_force", 3), ("masterful", 2)), 0);
            Assert.Equal(0, DrogozCards.GetRank(player, "bask"));
        }

        [Fact]
        public void RocketCardsWidenTheBlastPushHarderStunAndRefundRockets()
        {
            CharacterBody player = CardStage(Loadout("rocket_jump", "rocket_radius", "overdrive", "hot_swap", "fire_spit_reach"), 0,
                new Vector3(0f, 0f, 12f), new Vector3(0f, 0f, 17.9f));
            SalvoTests.Tough(Game.Enemies[0]);
            Game.Press("primary");
            Game.Advance(0.5f);
            Assert.NotEmpty(RocketTests.HitsOn(Game.Enemies[1]));

            int stuns = 0;
            // Counts stuns on the first enemy only and still calls the original so stuns take
            // effect. The hook is removed in finally so it cannot leak into other tests.
            On.RoR2.SetStateOnHurt.hook_SetStun count = (orig, self, duration) =>
            {
                if (self.gameObject == Game.Enemies[0].gameObject) stuns++;
                orig(self, duration);
            };
            On.RoR2.SetStateOnHurt.SetStun += count;
            bool refunded = false;
            try
            {
                GenericSkill primary = player.skillLocator.primary;
                Game.Hold("primary");
                // 900 steps of held fire give the chance-based cards enough rolls. A refund shows
                // as stock rising by exactly one within a single step, which normal recharge is
                // not expected to do.
                for (int i = 0; i < 900; i++)
                {
                    int before = primary.stock;
                    Game.Step();
                    refunded |= primary.stock == before + 1;
                }
            }
            finally
            {
                On.RoR2.SetStateOnHurt.SetStun -= count;
            }
            Assert.True(stuns > 0, "Concussive Round stuns within its pity count");
            Assert.True(refunded, "Hot Swap hands a rocket back within its pity count");

            Game.Release("primary");
            Game.Advance(DrogozConfig.RocketReloadDuration.Value + 1f);
            // Aiming almost straight down puts the blast under the player. Lift above 1.3 times
            // plain knockback over mass shows the extra push from the cards.
            Game.Aim = new Vector3(0f, -1f, 0.05f);
            Game.Press("primary");
            Game.Advance(0.2f);
            Assert.True(player.characterMotor.velocity.y > DrogozConfig.RocketSelfKnockback.Value / player.characterMotor.mass * 1.3f);
        }

        [Fact]
        public void FireSpitCardsBrandLongerReachFartherHealAndRefund()
        {
            CharacterBody player = CardStage(Loadout("fire_spit_reach", "fire_spit_sustain", "scent_trail", "masterful", "rocket_jump"), 0,
                new Vector3(0f, 0f, 12f), new Vector3(4f, 0f, 14f));
            GenericSkill secondary = player.skillLocator.secondary;
            float healed = Heal(player, FireSpitTests.DetonateOverhead);
            // The net heal expected is two portions of 3% of max health.
            Assert.Equal(2 * 0.03f * player.maxHealth, healed, 2);
            // The detonation radius gains 0.7 per rank, so rank 3 adds 2.1.
            Assert.Equal(DrogozConfig.FireSpitDetonationRadius.Value + 3 * 0.7f, EffectManager.spawned.Last().Value.scale, 2);
            // The cooldown is the base minus 1 s of elapsed time minus two 0.75 s refunds, so 2.5
            // s less than base.
            Assert.Equal(DrogozConfig.FireSpitCooldown.Value - 1f - 2 * 0.75f, secondary.cooldownRemaining, 1);

            // Restages with the same stored loadout and a single enemy at 8, close enough for a
            // direct spit hit.
            CardStage(DrogozCardLoadoutStorage.Current, 0, new Vector3(0f, 0f, 8f));
            Game.Press("secondary");
            Game.Advance(0.8f);
            Assert.True(Game.Enemies[0].HasBuff(DrogozMark.buffDef));
            // The brand is expected to outlast MarkDuration by 0.8 s and then be gone 0.8 s later.
            Game.Advance(DrogozConfig.MarkDuration.Value + 0.8f);
            Assert.True(Game.Enemies[0].HasBuff(DrogozMark.buffDef));
            Game.Advance(0.8f);
            Assert.False(Game.Enemies[0].HasBuff(DrogozMark.buffDef));
        }

        [Fact]
        public void ThrustAndBoosterCardsHealShieldLaunchSteerAndSpeedUp()
        {
            CharacterBody player = CardStage(Loadout("emergency_flare", "thrust_plating", "thrust_force", "booster_control", "booster_capacity"), 0);
            // This damage leaves health at exactly 25% of max, the level this test expects to
            // trigger the adrenaline buff.
            player.healthComponent.TakeDamage(new DamageInfo { damage = player.healthComponent.health - player.maxHealth * 0.25f });
            Game.Step(2);
            Assert.True(player.HasBuff(DrogozCards.adrenalineBuff));
            // The buff gives 1.3 times base move speed, and speed is back to base after 2.1 s.
            Assert.Equal(player.baseMoveSpeed * 1.3f, player.moveSpeed, 3);
            Game.Advance(2.1f);
            Assert.Equal(player.baseMoveSpeed, player.moveSpeed, 3);

            float healed = Heal(player, () =>
            {
                Game.Press("utility");
                Game.Step(2);
            });
            Assert.Equal(0.06f * player.maxHealth, healed, 2);
            // Upward speed must exceed upward velocity times the force multiplier times 1.3, with
            // 0.5 of slack.
            Assert.True(player.characterMotor.velocity.y > DrogozConfig.ThrustUpwardVelocity.Value * DrogozConfig.ThrustForceMultiplier.Value * 1.3f - 0.5f);
            player.healthComponent.TakeDamage(new DamageInfo { damage = 20f });
            // 20 damage is expected to land as 17 after a 15% reduction.
            Assert.Equal(20f * 0.85f, RocketTests.HitsOn(player).Last().Dealt, 3);

            // Holds jump and forward input while setting a sideways speed of 30, above the cap,
            // then returns the heading after five steps. A larger angle means the velocity swung
            // further toward forward.
            float TurnWithCards(bool on)
            {
                DrogozConfig.LoadoutCardsEnabled.Value = on;
                Game.Hold("jump");
                Game.Move = Vector3.forward;
                player.characterMotor.velocity = new Vector3(30f, player.characterMotor.velocity.y, 0f);
                Game.Step(5);
                Vector3 flat = player.characterMotor.velocity;
                return Mathf.Atan2(flat.z, flat.x);
            }
            Game.Advance(0.5f);
            // Runs without cards first and then with them on the same body, so the only difference
            // between the two turns is the config switch.
            float without = TurnWithCards(false);
            float with = TurnWithCards(true);
            Assert.True(with > without * 1.05f, "Altitude steers harder above the speed cap");
        }

        [Fact]
        public void SalvoAndDragonPunchCardsRefundHealFuelShieldAndSpeedUp()
        {
            // Four enemies packed just in front, so the salvo's rockets hit several of them.
            CharacterBody player = CardStage(Loadout("salvo_recycling", "bask", "hyper_boost", "hot_swap", "masterful"), 0,
                new Vector3(0f, 0f, 2.5f), new Vector3(1.5f, 0f, 3.5f), new Vector3(-1.5f, 0f, 3.5f), new Vector3(0f, 0f, 4.5f));
            foreach (CharacterBody enemy in Game.Enemies) SalvoTests.Tough(enemy);
            // With refill at zero, fuel changes only through cards, so 50 rising to 70 is a 20
            // point gain.
            DrogozConfig.BoosterFuelRefillRate.Value = 0f;
            DrogozBooster booster = player.GetComponent<DrogozBooster>();
            booster.SetFuel(50f);
            Game.Press("special");
            Game.Advance(1.2f);
            int earlier = RocketTests.HitsOn(player).Length;
            float healed = Heal(player, () =>
            {
                Game.Press("primary");
                Game.Step(2);
                float start = Time.time;
                Game.Advance(1.5f);
                // Subtracting elapsed time from the recharge stopwatch leaves only the recharge
                // granted by refunds. That amount must equal the base cap plus the card's cap.
                float refund = player.skillLocator.special.rechargeStopwatch - (Time.time - start);
                Assert.Equal(DrogozCards.SalvoBaseRefundCap + DrogozCards.SalvoRefundCap, refund, 1);
            });
            float selfDamage = RocketTests.HitsOn(player).Skip(earlier).Sum(r => r.Dealt);
            // Heal returns a net change, so adding back the self-damage recovers the gross heal of
            // 10% of max health.
            Assert.Equal(0.1f * player.maxHealth, healed + selfDamage, 2);
            Assert.Equal(70f, booster.Fuel, 1);

            // Special variant 1 is Dragon Punch, and the stored loadout is reused unchanged.
            player = CardStage(DrogozCardLoadoutStorage.Current, 1, new Vector3(0f, 0f, 12f));
            CharacterBody target = Game.Enemies[0];
            SalvoTests.Tough(target);
            // At 30% health the target is low enough to be executed by the punch.
            target.healthComponent.health = target.maxHealth * 0.3f;
            Game.Press("special");
            Game.Advance(1f);
            player.healthComponent.TakeDamage(new DamageInfo { damage = 20f });
            // Damage taken during the punch is cut by 30%, so 20 lands as 14.
            Assert.Equal(20f * 0.7f, RocketTests.HitsOn(player).Last().Dealt, 3);
            healed = Heal(player, () => Game.Advance(1.8f));
            Assert.False(target.healthComponent.alive);
            // The kill heals 6% of max health and grants the spitfire buff, worth 1.3 times base
            // speed.
            Assert.Equal(0.06f * player.maxHealth, healed, 2);
            Assert.True(player.HasBuff(DrogozCards.spitfireBuff));
            Assert.Equal(player.baseMoveSpeed * 1.3f, player.moveSpeed, 3);
        }

        [Fact]
        public void BaskStaysWithinItsCapWhenRocketsLandAfterTheBarrage()
        {
            CharacterBody player = CardStage(Loadout("bask", "fire_spit_reach", "rocket_jump", "thrust_force", "masterful"), 0,
                new Vector3(0f, 0f, 15f), new Vector3(3f, 0f, 17f), new Vector3(-3f, 0f, 17f), new Vector3(0f, 0f, 20f));
            foreach (CharacterBody enemy in Game.Enemies) SalvoTests.Tough(enemy);
            Game.Press("special");
            Game.Advance(1.2f);
            float healed = Heal(player, () =>
            {
                Game.Press("primary");
                Game.Advance(4f);
            });
            // Rockets keep landing for 4 s after the barrage, but the total heal is still expected
            // to stop at 10% of max health.
            Assert.Equal(0.1f * player.maxHealth, healed, 2);
        }

        [Fact]
        public void SelfTestChecksEachEquippedCardAndRestoresTheBody()
        {
            CharacterBody player = CardStage(Loadout("bask", "hot_swap", "scent_trail", "emergency_flare", "masterful"), 0, new Vector3(0f, 0f, 10f));
            DrogozBooster booster = player.GetComponent<DrogozBooster>();
            player.healthComponent.health = 80f;
            booster.SetFuel(40f);
            player.skillLocator.primary.stock = 4;
            // Counts earlier log lines so only the self-test's output is read: a header, five PASS
            // lines and a completion line.
            int before = RoR2.Console.instance.logs.Count;
            Game.Submit("drogoz_test_cards");

            string[] lines = RoR2.Console.instance.logs.Skip(before).ToArray();
            Assert.Equal(7, lines.Length);
            Assert.All(lines.Skip(1).Take(5), line => Assert.StartsWith("PASS", line));
            Assert.StartsWith("Card self-test complete", lines[6]);
            // Health, fuel, stock and buffs set before the test must all come back unchanged. The
            // extra second shows that no delayed heal arrives afterwards.
            Assert.Equal(80f, player.healthComponent.health);
            Assert.Equal(40f, booster.Fuel);
            Assert.Equal(4, player.skillLocator.primary.stock);
            Assert.False(Game.Enemies[0].HasBuff(DrogozMark.buffDef));
            Assert.False(player.HasBuff(DrogozCards.baskBuff));
            Game.Advance(1f);
            Assert.Equal(80f, player.healthComponent.health);

            // A single-card loadout is incomplete, so the self-test refuses to run and logs only
            // the failure message.
            CardStage(CardTests.Loadout(("bask", 3)), 0);
            Game.Submit("drogoz_test_cards");
            Assert.Equal("Card self-test failed: save a complete five-slot loadout with 15 points first.", RoR2.Console.instance.logs.Last());
        }
    }
}
