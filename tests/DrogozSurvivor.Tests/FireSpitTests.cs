/*
 * Checks Fire Spit's direct hit and its orb detonation. A direct hit deals direct damage and
 * brands the enemy, so a later rocket hit is raised by MarkDamageBonus until the brand expires
 * after MarkDuration. A rocket blast near the orb sets it off, hitting every enemy for more than
 * twice the direct damage and refunding thrust for each enemy caught. DetonateOverhead is shared
 * with the card tests.
 */
using System.Linq;
using DrogozSurvivor.Modules;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class FireSpitTests
    {
        /// <summary>An orb spat up and ahead, then a rocket at the enemy ahead, whose blast sets the orb off.</summary>
        internal static void DetonateOverhead()
        {
            // Aiming 45 degrees up and forward leaves the orb above and ahead, where the later
            // rocket's blast can reach it.
            Game.Aim = new Vector3(0f, 1f, 1f);
            Game.Press("secondary");
            Game.Advance(0.5f);
            Game.Aim = Vector3.forward;
            Game.Press("primary");
            Game.Advance(0.5f);
        }

        [Fact]
        public void DirectHitBrandsTheEnemyAndTheBrandRaisesLaterDamage()
        {
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 8f));
            CharacterBody enemy = Game.Enemies[0];
            Game.Press("secondary");
            Game.Advance(0.7f);

            DamageRecord spit = Assert.Single(RocketTests.HitsOn(enemy));
            Assert.Equal(player.damage * DrogozConfig.FireSpitDirectDamage.Value, spit.Dealt, 3);
            Assert.True(enemy.HasBuff(DrogozMark.buffDef));
            // The cooldown started within the last 0.8 s.
            Assert.InRange(player.skillLocator.secondary.cooldownRemaining, DrogozConfig.FireSpitCooldown.Value - 0.8f, DrogozConfig.FireSpitCooldown.Value);

            Game.Press("primary");
            Game.Advance(0.3f);
            DamageRecord rocket = RocketTests.HitsOn(enemy).Last();
            Assert.Equal(player.damage * DrogozConfig.RocketDamage.Value * (1f + DrogozConfig.MarkDamageBonus.Value), rocket.Dealt, 3);

            Game.Advance(DrogozConfig.MarkDuration.Value);
            Assert.False(enemy.HasBuff(DrogozMark.buffDef));
        }

        [Fact]
        public void RocketExplodingNearTheOrbDetonatesItAndRefundsThrust()
        {
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 12f), new Vector3(4f, 0f, 14f));
            GenericSkill utility = player.skillLocator.utility;
            // Empties thrust and restarts its recharge so the refund shows as a measurable drop in
            // the remaining cooldown.
            utility.stock = 0;
            utility.rechargeStopwatch = 0f;
            DetonateOverhead();

            foreach (CharacterBody enemy in Game.Enemies)
            {
                // Each enemy must take exactly one hit whose inflictor is the spit projectile,
                // which is the detonation.
                DamageRecord blast = RocketTests.HitsOn(enemy).Single(r => r.Info.inflictor is GameObject inflictor && inflictor.name.StartsWith("DrogozFireSpitProjectile"));
                Assert.True(blast.Dealt > player.damage * DrogozConfig.FireSpitDirectDamage.Value * 2f, "the detonation is far stronger than the spit");
            }
            // The two 0.5 s advances in DetonateOverhead make 1 s elapsed. The two enemies caught
            // give two per-enemy refunds.
            float elapsed = 1f;
            float refund = 2 * DrogozConfig.ThrustRefundPerEnemy.Value;
            Assert.Equal(DrogozConfig.ThrustCooldown.Value - elapsed - refund, utility.cooldownRemaining, 1);
        }
    }
}
