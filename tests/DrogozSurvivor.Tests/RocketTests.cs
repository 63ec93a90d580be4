/*
 * Exercises the primary rocket launcher in a staged scene. It covers a direct hit with splash onto
 * a neighbour, firing at high attack speed, a rocket at Drogoz's own feet, and how the magazine
 * refills. Each test stages the player and enemies, drives input with Press or Hold, and advances
 * simulated time. It then reads the shared damage log through HitsOn to see who was hit, for how
 * much and with which damage type. The other test classes also use HitsOn to read that log.
 */
using System.Linq;
using DrogozSurvivor.Modules;
using R2API;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class RocketTests
    {
        /// <summary>
        /// The log stores health components as victims, so the body is matched through its
        /// healthComponent. Log order is kept, so Last() is the most recent hit on that body.
        /// </summary>
        internal static DamageRecord[] HitsOn(CharacterBody body) => Game.damageLog.Where(r => r.Victim == body.healthComponent).ToArray();

        [Fact]
        public void RocketHitsItsTargetDirectlyAndSplashesTheOneBeside()
        {
            // The first enemy is 12 units straight ahead on the default aim line. The second is 2
            // units to the side and 1 further, so only the splash can reach it.
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 12f), new Vector3(2f, 0f, 13f));
            Game.Press("primary");
            Game.Advance(0.5f);

            DamageRecord direct = Assert.Single(HitsOn(Game.Enemies[0]));
            Assert.Equal(player.damage * DrogozConfig.RocketDamage.Value, direct.Dealt, 3);
            Assert.False(direct.Info.HasModdedDamageType(DrogozDamageTypes.RocketSplash));
            Assert.Equal(DrogozConfig.RocketDirectProc.Value, direct.Info.procCoefficient);

            DamageRecord splash = Assert.Single(HitsOn(Game.Enemies[1]));
            Assert.True(splash.Info.HasModdedDamageType(DrogozDamageTypes.RocketSplash));
            // The splash must deal at least 1 and at least 1 less than the direct hit, so it is a
            // reduced amount, not a second full hit.
            Assert.InRange(splash.Dealt, 1f, direct.Dealt - 1f);
            Assert.Equal(DrogozConfig.RocketSplashProc.Value, splash.Info.procCoefficient);
            // At 12 units the blast must not reach Drogoz himself.
            Assert.Empty(HitsOn(player));
        }

        /// <summary>At attack speed 8 the rocket's 0.85 s and the spit's 0.35 s states end before their fixed fire delays.</summary>
        [Fact]
        public void RocketAndSpitStillFireWhenAttackSpeedEndsTheStateBeforeTheDelay()
        {
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 8f));
            player.baseAttackSpeed = 8f;
            player.RecalculateStats();
            Game.Press("primary");
            Game.Advance(0.5f);
            Assert.Single(HitsOn(Game.Enemies[0]));

            Game.Press("secondary");
            // The 2 expected hits include the rocket hit from before, so this adds exactly one
            // spit hit.
            Game.Advance(0.7f);
            Assert.Equal(2, HitsOn(Game.Enemies[0]).Length);
        }

        [Fact]
        public void RocketAtHisFeetLaunchesAndHurtsDrogoz()
        {
            CharacterBody player = Host.Stage();
            // Aiming almost straight down with a slight forward tilt puts the impact just in front
            // of his feet.
            Game.Aim = new Vector3(0f, -1f, 0.05f);
            Game.Press("primary");
            Game.Advance(0.2f);

            Assert.True(player.characterMotor.velocity.y > 3f, "the blast pushes him up");
            DamageRecord self = Assert.Single(HitsOn(player));
            // Self-damage is the direct rocket damage scaled once more by the self-damage
            // multiplier.
            Assert.Equal(player.damage * DrogozConfig.RocketDamage.Value * DrogozConfig.RocketSelfDamageMultiplier.Value, self.Dealt, 3);
        }

        [Fact]
        public void MagazineReloadsWhenEmptyAndAfterAPauseWhenPartlyUsed()
        {
            CharacterBody player = Host.Stage();
            GenericSkill primary = player.skillLocator.primary;
            Game.Aim = Vector3.up;
            Game.Hold("primary");
            // Fires until the magazine is empty. The 500-step cap stops the loop if stock never
            // reaches zero.
            for (int i = 0; i < 500 && primary.stock > 0; i++) Game.Step();
            Game.Release("primary");
            // At 0.15 s before fire interval plus reload duration, the empty magazine is still
            // empty; 0.3 s later it has refilled all 6.
            Game.Advance(DrogozConfig.RocketFireInterval.Value + DrogozConfig.RocketReloadDuration.Value - 0.15f);
            Assert.Equal(0, primary.stock);
            Game.Advance(0.3f);
            Assert.Equal(6, primary.stock);

            Game.Press("primary");
            Game.Advance(1f);
            Assert.Equal(5, primary.stock);
            // One shot leaves 5, and 3.8 s after the press the partly used magazine still holds 5.
            // The extra 0.4 s crosses the pause and refills to 6.
            Game.Advance(0.5f + 2.3f);
            Assert.Equal(5, primary.stock);
            Game.Advance(0.4f);
            Assert.Equal(6, primary.stock);

            player.inventory.GiveItem(DLC1Content.Items.EquipmentMagazineVoid);
            // With this item the reload interval is 0.67 of the configured reload duration.
            Assert.Equal(DrogozConfig.RocketReloadDuration.Value * 0.67f, primary.GetFinalRechargeInterval(), 3);
        }
    }
}
