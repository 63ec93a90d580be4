/*
 * Tests the Thrust utility. Using it launches Drogoz, refills booster fuel, starts its cooldown
 * and grants the Afterburner buff. The buff raises move speed and slows fuel drain until it
 * expires. The console refund command is also tested: it only shortens a running cooldown and
 * ignores negative amounts.
 */
using System.Linq;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class ThrustTests
    {
        [Fact]
        public void ThrustLaunchesRefuelsAndGrantsAfterburner()
        {
            CharacterBody player = Host.Stage();
            DrogozBooster booster = player.GetComponent<DrogozBooster>();
            // Starting at 50 leaves room below 100 for the refill to show.
            booster.SetFuel(50f);
            Game.Press("utility");
            Game.Step(2);

            float multiplier = DrogozConfig.ThrustForceMultiplier.Value;
            Vector3 velocity = player.characterMotor.velocity;
            Assert.True(velocity.y >= DrogozConfig.ThrustUpwardVelocity.Value * multiplier - 0.5f);
            Assert.True(velocity.z >= DrogozConfig.ThrustForwardVelocity.Value * multiplier - 0.5f);
            // For example, a refill of 0.25 must leave the fuel between 75 and 76.5.
            Assert.InRange(booster.Fuel - 50f - 100f * DrogozConfig.ThrustBoosterRefillPercent.Value, 0f, 1.5f);
            Assert.InRange(player.skillLocator.utility.cooldownRemaining, DrogozConfig.ThrustCooldown.Value - 0.1f, DrogozConfig.ThrustCooldown.Value);

            Assert.True(player.HasBuff(DrogozAfterburner.buffDef));
            Assert.Equal(player.baseMoveSpeed * (1f + DrogozConfig.ThrustMoveSpeedBonus.Value), player.moveSpeed, 3);
            Game.Hold("jump");
            // Holding jump for half a second first lets the drain settle before it is measured.
            Game.Advance(0.5f);
            float before = booster.Fuel;
            Game.Advance(0.5f);
            float reduced = DrogozConfig.BoosterFuelDrainRate.Value * (1f - DrogozConfig.ThrustFuelEfficiencyReduction.Value);
            // Drain over 0.5 s is the base rate times one minus the reduction, compared to the
            // nearest whole unit.
            Assert.Equal(reduced * 0.5f, before - booster.Fuel, 0);

            Game.Advance(DrogozConfig.ThrustFuelEfficiencyDuration.Value);
            Assert.False(player.HasBuff(DrogozAfterburner.buffDef));
            // Once the buff expires, move speed returns to its base value.
            Assert.Equal(player.baseMoveSpeed, player.moveSpeed, 3);
        }

        [Fact]
        public void ConsoleRefundShortensARunningCooldownOnly()
        {
            CharacterBody player = Host.Stage();
            GenericSkill utility = player.skillLocator.utility;
            Game.Submit("drogoz_thrust_refund 2");
            // Full stock means no cooldown is running, so the command changes nothing.
            Assert.Equal("Thrust has no active cooldown to reduce.", RoR2.Console.instance.logs.Last());

            utility.stock = 0;
            // Zero stock with a stopwatch of 1 puts a cooldown in progress. The log then shows the
            // remaining time before and after the 2-second cut.
            utility.rechargeStopwatch = 1f;
            Game.Submit("drogoz_thrust_refund 2");
            Assert.Equal("Thrust cooldown: 10.00s -> 8.00s", RoR2.Console.instance.logs.Last());
            Game.Submit("drogoz_thrust_refund");
            Assert.Equal(8f - DrogozConfig.ThrustRefundPerEnemy.Value, utility.cooldownRemaining, 3);
            Game.Submit("drogoz_thrust_refund -3");
            // A negative amount leaves the cooldown where the default refund left it.
            Assert.Equal(8f - DrogozConfig.ThrustRefundPerEnemy.Value, utility.cooldownRemaining, 3);
        }
    }
}
