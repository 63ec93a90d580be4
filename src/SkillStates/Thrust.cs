/*
 * Performs a short burst of movement. On entry it plays the animation and sound, then on the
 * authority applies the afterburner and card effects, refills and pulses the booster, and reshapes
 * the motor's velocity toward the aim direction. The state returns to main after a configured
 * duration. A static helper lets other code advance the recharge of the utility slot when that
 * slot holds the skill named DrogozThrust.
 */
using System;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class Thrust : BaseSkillState
    {
        /// <summary>
        /// This is the number of seconds before returning to main, set in OnEnter and floored at
        /// 0.05 so a zero or negative config still lets the state end.
        /// </summary>
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = Mathf.Max(0.05f, DrogozConfig.ThrustDuration.Value);

            PlayCrossfade("FullBody, Override", "Thrust", 0.1f);
            DrogozSounds.PlayThrust(characterBody ? characterBody.corePosition : transform.position);

            // Motion and resource changes run only on the authority, while the animation and sound
            // play on every instance.
            if (isAuthority)
            {
                DrogozAfterburner.Apply(characterBody, DrogozConfig.ThrustFuelEfficiencyDuration.Value);
                DrogozCards.ApplyThrustPlating(characterBody);
                DrogozCards.HealEmergencyFlare(characterBody);

                var booster = GetComponent<DrogozBooster>();
                if (booster)
                {
                    booster.ForceFlightAnimation();
                    // The visual pulse lasts at least one second even when the state itself is
                    // shorter.
                    booster.PulseThrustVFX(Mathf.Max(duration, 1f));
                    booster.PulseFuelEfficiency(DrogozConfig.ThrustFuelEfficiencyDuration.Value, DrogozConfig.ThrustFuelEfficiencyReduction.Value);
                    var refillPercent = Mathf.Clamp01(DrogozConfig.ThrustBoosterRefillPercent.Value);
                    // The refill fraction is clamped to 0..1; for example, capacity 100, fuel 30
                    // and a fraction of 0.25 pass 55 to SetFuel.
                    booster.SetFuel(booster.Fuel + booster.FuelCapacity * refillPercent);
                }

                if (characterMotor)
                {
                    var cardMultiplier = DrogozCards.GetThrustForceMultiplier(characterBody);
                    // This is an upward impulse scaled by the card multiplier.
                    characterMotor.ApplyForce(Vector3.up * 6f * cardMultiplier, true, false);
                    var desiredDirection = inputBank ? inputBank.aimDirection : transform.forward;
                    // The direction falls back from flattened aim, to flattened move input, to the
                    // body's forward, whenever the previous choice is near zero length.
                    desiredDirection.y = 0f;
                    if (desiredDirection.sqrMagnitude <= 0.0001f && inputBank)
                    {
                        desiredDirection = inputBank.moveVector;
                        desiredDirection.y = 0f;
                    }

                    if (desiredDirection.sqrMagnitude <= 0.0001f)
                    {
                        desiredDirection = transform.forward;
                    }

                    desiredDirection.y = 0f;
                    desiredDirection.Normalize();

                    var velocity = characterMotor.velocity;
                    var horizontalVelocity = velocity;
                    horizontalVelocity.y = 0f;
                    var currentSpeed = horizontalVelocity.magnitude;
                    var thrustSpeed = Mathf.Max(0f, DrogozConfig.ThrustForwardVelocity.Value) * cardMultiplier;
                    // When already moving, the horizontal velocity turns toward the desired
                    // direction by at most the configured angle while keeping its speed, and is
                    // then raised to the thrust speed if slower. For example, moving at 10 with a
                    // thrust speed of 15 ends at 15 fully along the desired direction, discarding
                    // the partial turn.
                    if (currentSpeed > 0.01f)
                    {
                        var maxTurnRadians = Mathf.Max(0f, DrogozConfig.ThrustRedirectMaxTurnAngle.Value) * Mathf.Deg2Rad;
                        horizontalVelocity = Vector3.RotateTowards(horizontalVelocity, desiredDirection * currentSpeed, maxTurnRadians, 0f);
                        if (horizontalVelocity.magnitude < thrustSpeed)
                        {
                            horizontalVelocity = desiredDirection * thrustSpeed;
                        }
                    }
                    else
                    {
                        // From rest there is nothing to rotate, so the thrust speed is applied
                        // straight along the desired direction.
                        horizontalVelocity = desiredDirection * thrustSpeed;
                    }

                    velocity.x = horizontalVelocity.x;
                    velocity.z = horizontalVelocity.z;
                    // Vertical speed only rises, so an existing climb faster than the configured
                    // upward velocity is kept.
                    velocity.y = Mathf.Max(velocity.y, Mathf.Max(0f, DrogozConfig.ThrustUpwardVelocity.Value) * cardMultiplier);
                    characterMotor.velocity = velocity;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Advances the utility slot's recharge stopwatch by the given seconds, capped at one full
        /// interval, and returns true only when this lowered the remaining cooldown. It returns
        /// false for a missing body or skill locator, non-positive seconds, a different skill in
        /// the slot, full stock, no recharge stock, or no cooldown left.
        /// </summary>
        public static bool ReduceCooldown(CharacterBody body, float seconds)
        {
            if (!body || seconds <= 0f || !body.skillLocator)
            {
                return false;
            }

            var skill = body.skillLocator.utility;
            if (!skill || !skill.skillDef || skill.skillDef.skillName != "DrogozThrust")
            {
                return false;
            }

            if (skill.stock >= skill.maxStock || skill.rechargeStock <= 0 || skill.cooldownRemaining <= 0f)
            {
                return false;
            }

            var previousCooldown = skill.cooldownRemaining;
            var interval = skill.GetFinalRechargeInterval();
            // Capping at the interval keeps the stopwatch from passing one recharge, so excess
            // seconds are dropped rather than carried toward the next stock.
            skill.rechargeStopwatch = Mathf.Min(interval, skill.rechargeStopwatch + Mathf.Max(0f, seconds));
            // The small margin ignores float noise when deciding whether the cooldown actually
            // moved.
            return skill.cooldownRemaining < previousCooldown - 0.0001f;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
