/*
 * Tests the Salvo special. Arming turns the primary skill into a barrage that keeps the loaded
 * rocket count. The barrage fires each rocket, then the launcher returns empty and reloads. Each
 * hit takes time off the Salvo cooldown up to a cap, and shields take extra damage. StartBarrage
 * records when the barrage began. The refund is then measured as the special's recharge stopwatch
 * minus the time elapsed since that moment. Tough keeps enemies alive, and SalvoHits keeps only
 * barrage damage, so ordinary rocket hits never count.
 */
using System.Linq;
using DrogozSurvivor.Modules;
using DrogozSurvivor.SkillStates;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class SalvoTests
    {
        /// <summary>
        /// Health is set after RecalculateStats because maxHealth only takes the new base value
        /// there. A full 100000 pool means no barrage hit can kill the target.
        /// </summary>
        internal static void Tough(CharacterBody body)
        {
            body.baseMaxHealth = 100000f;
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
        }

        /// <summary>
        /// Matching by prefix also covers spawned copies whose names carry a suffix. Normal
        /// launcher rockets do not match this name and are left out.
        /// </summary>
        private static DamageRecord[] SalvoHits(CharacterBody body) =>
            RocketTests.HitsOn(body).Where(r => r.Info.inflictor is GameObject g && g.name.StartsWith("DrogozSalvoRocketProjectile")).ToArray();

        /// <summary>Starts the barrage and returns when it began; the Salvo cooldown counts from there.</summary>
        private static float StartBarrage(CharacterBody player)
        {
            // Steps at most 10 frames until the Weapon machine enters SalvoBarrage. Time.time at
            // that moment is the zero point for the refund arithmetic.
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            Game.Press("primary");
            for (int i = 0; i < 10 && !(weapon.state is SalvoBarrage); i++) Game.Step();
            return Time.time;
        }

        [Fact]
        public void ArmingTurnsThePrimaryIntoTheBarrageWithTheLoadedRockets()
        {
            CharacterBody player = Host.Stage();
            GenericSkill primary = player.skillLocator.primary;
            GenericSkill special = player.skillLocator.special;
            primary.stock = 0;
            // With an empty magazine the special cannot be used at all.
            Assert.False(special.CanExecute());

            primary.stock = 4;
            Game.Aim = Vector3.up;
            Game.Press("special");
            // Half a second in, the primary is still the launcher, so arming is still in progress;
            // by 1.1 s it has become the barrage.
            Game.Advance(0.5f);
            Assert.Equal("DrogozRocketLauncher", primary.skillDef.skillName);
            Game.Advance(0.6f);
            Assert.Equal("DrogozSalvoBarrage", primary.skillDef.skillName);
            // The barrage inherits the 4 loaded rockets, not a full magazine.
            Assert.Equal(4, primary.stock);
            Game.Advance(2f);
            // Aiming up means no barrage rocket hits anything, so no refund has lowered the
            // cooldown.
            Assert.Equal(DrogozConfig.SalvoCooldown.Value, special.cooldownRemaining);
        }

        [Fact]
        public void BarrageFiresEachRocketThenReloadsRefundsSalvoAndDoublesOnShields()
        {
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 2.5f));
            CharacterBody enemy = Game.Enemies[0];
            Tough(enemy);
            // A large shield makes every hit land on shield, so each hit gets the shield bonus.
            enemy.healthComponent.shield = 10000f;
            GenericSkill primary = player.skillLocator.primary;
            GenericSkill special = player.skillLocator.special;
            primary.stock = 4;
            Game.Press("special");
            Game.Advance(1.2f);
            float start = StartBarrage(player);
            for (int i = 0; i < 50 && SalvoHits(enemy).Length == 0; i++) Game.Step();
            // Whatever the stopwatch holds beyond the time since StartBarrage is the refund from
            // the first hit, checked to one decimal.
            Assert.Equal(DrogozCards.SalvoBaseRefundPerHit, special.rechargeStopwatch - (Time.time - start), 1);
            Game.Advance(1.5f);

            DamageRecord[] hits = SalvoHits(enemy);
            Assert.Equal(4, hits.Length);
            float salvoDamage = player.damage * DrogozConfig.SalvoDamage.Value;
            // For example, with a salvo coefficient of 2 and a bonus of 0.5, each hit is player
            // damage × 2 × 1.5.
            Assert.All(hits, hit => Assert.Equal(salvoDamage * (1f + DrogozConfig.SalvoShieldBonus.Value), hit.Dealt, 3));
            Assert.Equal("DrogozRocketLauncher", primary.skillDef.skillName);
            // After the barrage the primary is the launcher again, with no rockets left.
            Assert.Equal(0, primary.stock);

            Game.Advance(DrogozConfig.RocketReloadDuration.Value);
            Assert.Equal(6, primary.stock);
        }

        [Fact]
        public void BarrageRefundStopsAtItsCap()
        {
            // Four toughened enemies are packed 2.5 to 4.5 units ahead, so the starting magazine
            // produces far more hits than the cap needs.
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 2.5f), new Vector3(1.5f, 0f, 3.5f), new Vector3(-1.5f, 0f, 3.5f), new Vector3(0f, 0f, 4.5f));
            foreach (CharacterBody enemy in Game.Enemies) Tough(enemy);
            GenericSkill special = player.skillLocator.special;
            Game.Press("special");
            Game.Advance(1.2f);
            float start = StartBarrage(player);
            Game.Advance(1.5f);

            Assert.Equal(24, Game.Enemies.Sum(e => SalvoHits(e).Length));
            // Even with 24 hits, the refund stops at the cap and does not grow with each hit.
            Assert.Equal(DrogozCards.SalvoBaseRefundCap, special.rechargeStopwatch - (Time.time - start), 1);
        }
    }
}
