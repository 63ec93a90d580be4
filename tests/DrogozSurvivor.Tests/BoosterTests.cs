/*
 * Drives a staged Drogoz body with held jump input and checks the booster. The tests cover its
 * fuel economy, animator flag, fuel bar drawing, extra capacity from items, and how the main state
 * turns and animates the body. Each test stages a fresh player with Host.Stage and moves simulated
 * time forward with Game.Advance. Expected fuel amounts are therefore rates multiplied by elapsed
 * seconds.
 */
using DrogozSurvivor.Components;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class BoosterTests
    {
        private static Animator ModelAnimator(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<Animator>();

        [Fact]
        public void HeldJumpLiftsOnFuelThenLocksOutAndRefills()
        {
            CharacterBody player = Host.Stage();
            DrogozBooster booster = player.GetComponent<DrogozBooster>();
            Game.Hold("jump");
            Game.Move = Vector3.forward;
            // After 0.1 s the body is already airborne but fuel is still at 100, so the booster is
            // expected to stay off during the first moments of a held jump.
            Game.Advance(0.1f);
            Assert.False(player.characterMotor.isGrounded);
            Assert.Equal(100f, booster.Fuel);

            Game.Advance(1.4f);
            Assert.True(booster.IsBoosting);
            Assert.True(ModelAnimator(player).GetBool("Boosting"));
            Assert.InRange(player.characterMotor.velocity.y, 5f, 7.01f);
            float before = booster.Fuel;
            Game.Advance(0.5f);
            // Drain is 31.25 per second, so 0.5 s should burn 15.625, compared to one decimal
            // place.
            Assert.Equal(31.25f * 0.5f, before - booster.Fuel, 1);
            Vector3 flat = player.characterMotor.velocity;
            flat.y = 0f;
            Assert.True(flat.magnitude > player.moveSpeed, "the booster carries him past walking speed");
            // The second GUI draw is the fuel bar, whose width is 260 times FuelPercent; at half
            // fuel it would be 130 wide.
            Assert.Equal(2, GUI.draws.Count);
            Assert.Equal(260f * booster.FuelPercent, GUI.draws[1].Key.width, 2);

            // At 2 fuel the booster runs dry and locks out. The following 0.4 s must refill past
            // the reactivation share before IsBoosting turns back on.
            booster.SetFuel(2f);
            Game.Advance(0.3f);
            Assert.False(booster.IsBoosting);
            Assert.InRange(booster.Fuel, 0.01f, 15f);
            Game.Advance(0.4f);
            Assert.True(booster.IsBoosting, "refilled past the reactivation share, the booster runs again");

            Game.Release("jump");
            Game.Advance(1.5f);
            Assert.True(player.characterMotor.velocity.y < 0f);
            before = booster.Fuel;
            Game.Advance(0.5f);
            // With jump released, fuel refills at 34.2 per second, so 0.5 s adds 17.1.
            Assert.Equal(34.2f * 0.5f, booster.Fuel - before, 1);
        }

        [Fact]
        public void EachFeatherAddsFuelCapacity()
        {
            CharacterBody player = Host.Stage();
            player.inventory.GiveItem(RoR2Content.Items.Feather, 2);
            Game.Step();
            // Two feathers lifting capacity from 100 to 150 means each feather adds 25.
            Assert.Equal(150f, player.GetComponent<DrogozBooster>().FuelCapacity);
        }

        [Fact]
        public void MainStateFacesTheAimWithTheYawOffsetAndFeedsTheAnimator()
        {
            CharacterBody player = Host.Stage();
            Game.Aim = Vector3.right;
            Game.Move = Vector3.right;
            Game.Advance(0.5f);
            // The aim points along +x and the main state applies a -20 degree yaw offset. The
            // expected yaw of 70 is the 90 of +x minus 20.
            Vector3 expected = Quaternion.Euler(0f, -20f, 0f) * Vector3.right;
            Assert.True((player.GetComponent<CharacterDirection>().moveVector - expected).magnitude < 0.01f);
            Assert.Equal(70f, player.GetComponent<CharacterDirection>().yaw, 1);
            Animator animator = ModelAnimator(player);
            Assert.True(animator.GetBool("Moving"));
            Assert.True(animator.GetBool("Grounded"));
            Assert.True(animator.GetFloat("MoveY") > 0.9f, "moving along the facing reads as forward");
        }
    }
}
