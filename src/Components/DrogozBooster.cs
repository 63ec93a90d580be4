/*
 * A jump-held jetpack for a character body, run in FixedUpdate. Each step it decides whether to
 * boost, drains a fuel pool, pushes the motor up toward a lift-speed cap, steers and drags
 * horizontal velocity around a speed cap, and refills fuel after a delay once boosting stops. Fuel
 * capacity grows with extra-jump items and is recomputed only when their count changes. While
 * airborne it overrides the motor's air control and puts the saved value back on landing, disable
 * or death. Other components can force the flight animation, pulse thrust visuals or fuel
 * efficiency, and set or refill fuel.
 */
using DrogozSurvivor.Modules;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozBooster : MonoBehaviour
    {
        /// <summary>
        /// Seconds after takeoff with jump held before the booster may engage; armed only on the
        /// first airborne step.
        /// </summary>
        const float GroundJumpBoosterDelay = 0.2f;

        CharacterBody body;
        CharacterMotor motor;
        Animator animator;

        /// <summary>
        /// Blocks boosting until jump is released; also cleared by lockout ending or RefillFuel.
        /// </summary>
        bool jumpReleaseRequired;
        /// <summary>
        /// Set when fuel runs dry mid-boost; cleared only once fuel refills to the configured
        /// reactivation fraction.
        /// </summary>
        bool fuelLockout;
        /// <summary>
        /// Motor air control captured when momentum mode starts, written back when it ends.
        /// </summary>
        float originalAirControl;
        bool momentumMode;
        /// <summary>
        /// Keeps the animator's Boosting flag on; the Airborne companion records that the body has
        /// left the ground since, so the flag clears on the next landing.
        /// </summary>
        bool forceFlightAnimation;
        bool forceFlightAnimationAirborne;
        bool wasGrounded;
        /// <summary>
        /// Time.time before which boosting is held back; 0 means no delay.
        /// </summary>
        float boosterDelayUntil;
        /// <summary>
        /// Negative infinity makes the refill-delay check pass from the first step.
        /// </summary>
        float lastFuelUseTime = float.NegativeInfinity;
        float baseFuelCapacity;
        /// <summary>
        /// -1 never equals a real count, so the first UpdateFuelFromJumpItems call always sizes
        /// capacity.
        /// </summary>
        int lastExtraJumps = -1;
        float nextSpeedReport;
        float thrustActiveUntil;
        float fuelEfficiencyUntil;
        float fuelEfficiencyReduction;

        public float Fuel { get; private set; }
        public float FuelCapacity { get; private set; }
        /// <summary>
        /// Zero capacity yields 0 instead of dividing by zero.
        /// </summary>
        public float FuelPercent => FuelCapacity > 0f ? Mathf.Clamp01(Fuel / FuelCapacity) : 0f;
        public bool IsBoosting { get; private set; }
        public bool IsThrustActive => Time.time < thrustActiveUntil;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Capacity is at least 1 whatever the config holds.
            baseFuelCapacity = Mathf.Max(1f, DrogozConfig.BoosterFuelCapacity.Value);
            FuelCapacity = baseFuelCapacity;
            Fuel = FuelCapacity;
            wasGrounded = true;
            boosterDelayUntil = 0f;
        }

        private void Start()
        {
            if (!body)
            {
                return;
            }

            motor = body.characterMotor;
            // The animator may stay null; every animator use checks it.
            animator = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponentInChildren<Animator>() : null;
        }

        private void FixedUpdate()
        {
            // The motor is found in Start, so nothing runs until Start has succeeded.
            if (!body || !motor)
            {
                return;
            }

            float deltaTime = Time.fixedDeltaTime;
            UpdateFuelFromJumpItems();
            float reactivation = Mathf.Clamp01(DrogozConfig.BoosterReactivationPercent.Value);
            // Example: capacity 100, reactivation 0.5, so the lockout lifts once fuel is back to
            // 50; clearing jumpReleaseRequired too lets a held jump resume at once.
            if (fuelLockout && Fuel >= FuelCapacity * reactivation)
            {
                fuelLockout = false;
                jumpReleaseRequired = false;
            }
            bool grounded = motor.isGrounded;
            // Only a living, player-controlled body with effective authority and jump held asks to
            // boost.
            bool boostRequested = body.healthComponent && body.healthComponent.alive && body.isPlayerControlled && body.hasEffectiveAuthority && body.inputBank && body.inputBank.jump.down;
            if (grounded)
            {
                wasGrounded = true;
                boosterDelayUntil = 0f;
                // A forced flight animation that has been airborne ends on the first grounded
                // step.
                if (forceFlightAnimationAirborne)
                {
                    forceFlightAnimation = false;
                    forceFlightAnimationAirborne = false;
                }
            }
            else
            {
                // Arms the delay only on the step the body leaves the ground with jump held.
                if (wasGrounded && boostRequested)
                {
                    boosterDelayUntil = Time.time + GroundJumpBoosterDelay;
                }

                wasGrounded = false;
                if (forceFlightAnimation)
                {
                    forceFlightAnimationAirborne = true;
                }
            }
            // Releasing jump clears both the release requirement and any pending takeoff delay.
            if (!boostRequested)
            {
                jumpReleaseRequired = false;
                boosterDelayUntil = 0f;
            }
            // All six conditions must hold; fuel must exceed 0.001, matching the empty threshold
            // below.
            bool boosting = boostRequested && !jumpReleaseRequired && !fuelLockout && !grounded && Fuel > 0.001f && Time.time >= boosterDelayUntil;
            // Momentum mode follows airborne state, not boosting; boosting only picks which
            // air-control multiplier applies.
            SetMomentumMode(!grounded, boosting);

            if (boosting)
            {
                IsBoosting = true;
                // Example: reduction 0.25 during an efficiency pulse drains at 75% of the
                // configured rate.
                float fuelEfficiencyScale = Time.time < fuelEfficiencyUntil ? 1f - Mathf.Clamp01(fuelEfficiencyReduction) : 1f;
                Fuel = Mathf.Max(0f, Fuel - Mathf.Max(0f, DrogozConfig.BoosterFuelDrainRate.Value) * fuelEfficiencyScale * deltaTime);
                lastFuelUseTime = Time.time;

                DrogozMiscComponent misc = GetComponent<DrogozMiscComponent>();
                bool wyrmJets = misc && misc.HasWyrmJets;
                // WyrmJets multipliers are floored at 1, so config can only raise these values.
                float verticalSpeedScale = wyrmJets ? Mathf.Max(1f, DrogozConfig.WyrmJetsVerticalSpeedMultiplier.Value) : 1f;
                float verticalAccelScale = wyrmJets ? Mathf.Max(1f, DrogozConfig.WyrmJetsVerticalAccelerationMultiplier.Value) : 1f;
                // Steering also scales by the card control multiplier, which can push it below 1.
                float steeringScale = (wyrmJets ? Mathf.Max(1f, DrogozConfig.WyrmJetsSteeringMultiplier.Value) : 1f) * DrogozCards.GetBoosterControlMultiplier(body);
                float maxLiftSpeed = Mathf.Max(0f, DrogozConfig.BoosterMaxLiftSpeed.Value * verticalSpeedScale);
                float verticalVelocity = motor.velocity.y;
                if (verticalVelocity < maxLiftSpeed)
                {
                    // Adds acceleration times dt, never more than the gap to the cap. Example:
                    // acceleration 40, dt 0.02, speed 9.5, cap 10 adds min(0.8, 0.5) = 0.5.
                    float verticalSpeedToAdd = Mathf.Min(Mathf.Max(0f, DrogozConfig.BoosterLiftAcceleration.Value * verticalAccelScale) * deltaTime, maxLiftSpeed - verticalVelocity);
                    // The speed change is multiplied by motor mass, floored at 0.01, before being
                    // applied as a force.
                    motor.ApplyForce(Vector3.up * verticalSpeedToAdd * Mathf.Max(0.01f, motor.mass), alwaysApply: true, disableAirControlUntilCollision: false);

                    Vector3 velocity = motor.velocity;
                    // Clamps any overshoot past the lift cap produced by the force.
                    if (verticalVelocity <= maxLiftSpeed && velocity.y > maxLiftSpeed)
                    {
                        velocity.y = maxLiftSpeed;
                        motor.velocity = velocity;
                    }
                }

                Vector3 input = body.inputBank.moveVector;
                input.y = 0f;
                float maxHorizontalSpeed = GetMaxHorizontalSpeed();
                if (input.sqrMagnitude > 0.0001f)
                {
                    input.Normalize();
                    Vector3 horizontalVelocity = motor.velocity;
                    horizontalVelocity.y = 0f;
                    float horizontalSpeed = horizontalVelocity.magnitude;
                    // Below the cap, input accelerates along its own direction, again never past
                    // the cap.
                    if (horizontalSpeed < maxHorizontalSpeed)
                    {
                        float acceleration = Mathf.Min(Mathf.Max(0f, DrogozConfig.BoosterHorizontalAcceleration.Value) * deltaTime, maxHorizontalSpeed - horizontalSpeed);
                        motor.ApplyForce(input * acceleration * Mathf.Max(0.01f, motor.mass), alwaysApply: true, disableAirControlUntilCollision: false);
                    }
                    else if (horizontalSpeed > 0.0001f)
                    {
                        // At or above the cap, input instead bends the existing velocity.
                        float acceleration = Mathf.Max(0f, DrogozConfig.BoosterHorizontalAcceleration.Value) * steeringScale * deltaTime;
                        Vector3 steeredVelocity = horizontalVelocity + input * acceleration;
                        // allowedSpeed is the larger of cap and current speed, so steering can
                        // turn but never add speed.
                        float allowedSpeed = Mathf.Max(maxHorizontalSpeed, horizontalSpeed);
                        if (steeredVelocity.magnitude > allowedSpeed)
                        {
                            steeredVelocity = steeredVelocity.normalized * allowedSpeed;
                        }

                        // Deg2Rad converts degrees per second into the radians that
                        // RotateTowards takes. A magnitude delta of 0 leaves speed unchanged.
                        float steeringSpeed = Mathf.Max(0f, DrogozConfig.BoosterSteeringSpeed.Value) * steeringScale * Mathf.Deg2Rad * deltaTime;
                        // Turns toward the input direction by at most steeringSpeed radians this
                        // step.
                        Vector3 direction = Vector3.RotateTowards(steeredVelocity, input * horizontalSpeed, steeringSpeed, 0f);
                        // Only the horizontal components are replaced; vertical velocity stays as
                        // the motor has it.
                        motor.velocity = new Vector3(direction.x, motor.velocity.y, direction.z);
                    }
                }

                Vector3 currentHorizontalVelocity = motor.velocity;
                currentHorizontalVelocity.y = 0f;
                float currentHorizontalSpeed = currentHorizontalVelocity.magnitude;
                // Overspeed drag pulls horizontal speed back toward the cap, harder the further
                // over it is.
                if (currentHorizontalSpeed > maxHorizontalSpeed)
                {
                    // Keeps fullDragSpeed at least 0.01 above the cap so the progress division
                    // never divides by zero.
                    float fullDragSpeed = Mathf.Max(maxHorizontalSpeed + 0.01f, DrogozConfig.BoosterOverspeedDragFullSpeed.Value);
                    float progress = Mathf.Clamp01((currentHorizontalSpeed - maxHorizontalSpeed) / (fullDragSpeed - maxHorizontalSpeed));
                    float minDrag = Mathf.Max(0f, DrogozConfig.BoosterOverspeedDrag.Value);
                    float maxDrag = Mathf.Max(minDrag, DrogozConfig.BoosterOverspeedDragMax.Value);
                    // Quadratic ramp. Example: cap 20, full-drag speed 40, speed 30 gives progress
                    // 0.5, weight 0.25, so drag is min plus a quarter of (max minus min), times
                    // dt.
                    float dragAmount = Mathf.Lerp(minDrag, maxDrag, progress * progress) * deltaTime;
                    // MoveTowards stops at the cap, so drag never slows below it.
                    float draggedSpeed = Mathf.MoveTowards(currentHorizontalSpeed, maxHorizontalSpeed, dragAmount);
                    currentHorizontalVelocity = currentHorizontalVelocity.normalized * draggedSpeed;
                    motor.velocity = new Vector3(currentHorizontalVelocity.x, motor.velocity.y, currentHorizontalVelocity.z);
                }

                // Running dry ends the boost, requires a jump release and locks out until the
                // reactivation fraction is reached.
                if (Fuel <= 0.001f)
                {
                    Fuel = 0f;
                    IsBoosting = false;
                    jumpReleaseRequired = true;
                    fuelLockout = true;
                }
            }
            else
            {
                IsBoosting = false;
            }

            float refillDelay = Mathf.Max(0f, DrogozConfig.BoosterFuelRefillDelay.Value);
            // Refill waits refillDelay seconds after the last drain, with separate ground and air
            // rate multipliers.
            if (!IsBoosting && Time.time - lastFuelUseTime >= refillDelay)
            {
                float refillMultiplier = grounded
                    ? Mathf.Max(0f, DrogozConfig.BoosterGroundRefillMultiplier.Value)
                    : Mathf.Max(0f, DrogozConfig.BoosterAirRefillMultiplier.Value);
                float refillRate = Mathf.Max(0f, DrogozConfig.BoosterFuelRefillRate.Value) * refillMultiplier;
                Fuel = Mathf.Min(FuelCapacity, Fuel + refillRate * deltaTime);
            }

            UpdateAnimation();

            ReportSpeed();
        }

        private void ReportSpeed()
        {
            // Debug output at most every 0.5 s of unscaled time, only with the Booster tag and
            // authority.
            if (!DrogozConfig.IsDebugTagEnabled("Booster") || !body || !motor || !body.hasEffectiveAuthority || Time.unscaledTime < nextSpeedReport)
            {
                return;
            }

            nextSpeedReport = Time.unscaledTime + 0.5f;
            Vector3 horizontalVelocity = motor.velocity;
            horizontalVelocity.y = 0f;
            Vector3 input = body.inputBank ? body.inputBank.moveVector : Vector3.zero;
            input.y = 0f;
            // Component of horizontal velocity along the input direction; 0 with no input.
            float directionalSpeed = input.sqrMagnitude > 0.0001f ? Vector3.Dot(horizontalVelocity, input.normalized) : 0f;
            float maxSpeed = GetMaxHorizontalSpeed();
            Log.Debug("Booster", "Drogoz booster: speed=" + horizontalVelocity.magnitude.ToString("0.0")
                + " directional=" + directionalSpeed.ToString("0.0")
                + " max=" + maxSpeed.ToString("0.0")
                + $" velocity={motor.velocity} boosting={IsBoosting} fuel={Fuel.ToString("0.0")}"
                + $" grounded={motor.isGrounded} moveSpeed={body.moveSpeed.ToString("0.0")}"
                + " baseMoveSpeed=" + body.baseMoveSpeed.ToString("0.0")
                + " airControl=" + motor.airControl.ToString("0.00")
                + " control=" + DrogozCards.GetBoosterControlMultiplier(body).ToString("0.00"));
        }

        private float GetMaxHorizontalSpeed()
        {
            float maxSpeed = Mathf.Max(0f, DrogozConfig.BoosterMaxHorizontalSpeed.Value);
            if (body.baseMoveSpeed > 0.0001f)
            {
                // Example: base 7, current 10.5 gives ratio 1.5; effectiveness 0.5 scales the cap
                // by 1.25. The floor at 1 means slows never lower the cap.
                float moveSpeedRatio = Mathf.Max(1f, body.moveSpeed / body.baseMoveSpeed);
                float effectiveness = Mathf.Clamp01(DrogozConfig.BoosterMoveSpeedBonusEffectiveness.Value);
                maxSpeed *= 1f + (moveSpeedRatio - 1f) * effectiveness;
            }

            DrogozMiscComponent misc = GetComponent<DrogozMiscComponent>();
            if (misc && misc.HasWyrmJets)
            {
                maxSpeed *= Mathf.Max(1f, DrogozConfig.WyrmJetsHorizontalSpeedMultiplier.Value);
            }

            return maxSpeed;
        }

        private void UpdateFuelFromJumpItems()
        {
            if (!body)
            {
                return;
            }

            // Base jump count is reset to 1 every step while extra-jump items are counted to size
            // fuel.
            body.baseJumpCount = 1;

            int extraJumps = 0;
            if (body.inventory)
            {
                extraJumps += body.inventory.GetItemCountEffective(RoR2Content.Items.Feather);
                // Each present RechargeableJump stack set counts 1 plus 2 per stack; example: 2
                // stacks give 5 extra jumps.
                int rechargeableJumpStacks = DLC4Content.Items.RechargeableJump ? body.inventory.GetItemCountEffective(DLC4Content.Items.RechargeableJump) : 0;
                if (rechargeableJumpStacks > 0)
                {
                    extraJumps += 1 + 2 * rechargeableJumpStacks;
                }
            }

            if (extraJumps == lastExtraJumps)
            {
                return;
            }

            lastExtraJumps = extraJumps;
            float oldCapacity = FuelCapacity;
            FuelCapacity = baseFuelCapacity + extraJumps * Mathf.Max(0f, DrogozConfig.BoosterFuelPerExtraJump.Value);
            if (FuelCapacity > oldCapacity)
            {
                // Gained capacity is added as fuel too. Example: capacity 100 to 120 with 60 fuel
                // gives 80; losing capacity only clamps fuel.
                Fuel = Mathf.Min(FuelCapacity, Fuel + FuelCapacity - oldCapacity);
            }
            else
            {
                Fuel = Mathf.Min(Fuel, FuelCapacity);
            }
        }

        private void SetMomentumMode(bool active, bool boosting)
        {
            if (!motor)
            {
                return;
            }

            if (active)
            {
                // Captured only on entry, so later airborne steps don't save the already modified
                // value.
                if (!momentumMode)
                {
                    originalAirControl = motor.airControl;
                    momentumMode = true;
                }

                float controlMultiplier = boosting
                    ? DrogozConfig.BoosterAirControlMultiplier.Value
                    : DrogozConfig.NormalAirControlMultiplier.Value;
                // Example: multiplier 0.8 with move speed at double its base gives 0.4, then
                // clamped to 0..1.
                motor.airControl = Mathf.Clamp01(controlMultiplier * GetSpeedBonusDampeningScale());
            }
            else if (momentumMode)
            {
                motor.airControl = originalAirControl;
                momentumMode = false;
            }
        }

        private float GetSpeedBonusDampeningScale()
        {
            if (!body || body.baseMoveSpeed <= 0.0001f)
            {
                return 1f;
            }

            float moveSpeedRatio = Mathf.Max(1f, body.moveSpeed / body.baseMoveSpeed);
            // Inverse of the move-speed ratio, never above 1 because the ratio is floored at 1.
            return 1f / moveSpeedRatio;
        }

        private void OnDisable()
        {
            // Disabling mid-air still restores the saved air control.
            if (motor && momentumMode)
            {
                motor.airControl = originalAirControl;
                momentumMode = false;
            }
        }

        private void UpdateAnimation()
        {
            if (animator)
            {
                // The Boosting parameter is on during a boost or a forced flight animation.
                animator.SetBool("Boosting", IsBoosting || forceFlightAnimation);
            }
        }

        public void ForceFlightAnimation()
        {
            // Clearing the airborne marker means the animation lasts until the body leaves the
            // ground and lands again.
            forceFlightAnimation = true;
            forceFlightAnimationAirborne = false;
        }

        public void StopForDeath()
        {
            // Ends boosting and the forced animation immediately and restores air control; fuel is
            // left as is.
            IsBoosting = false;
            forceFlightAnimation = false;
            forceFlightAnimationAirborne = false;
            if (animator)
            {
                animator.SetBool("Boosting", false);
            }

            if (motor && momentumMode)
            {
                motor.airControl = originalAirControl;
                momentumMode = false;
            }
        }

        public void PulseThrustVFX(float duration)
        {
            // IsThrustActive reads true for duration seconds; negative durations count as 0.
            thrustActiveUntil = Time.time + Mathf.Max(0f, duration);
        }

        public void PulseFuelEfficiency(float duration, float reduction)
        {
            // A new pulse replaces any running one rather than stacking.
            fuelEfficiencyUntil = Time.time + Mathf.Max(0f, duration);
            fuelEfficiencyReduction = Mathf.Clamp01(reduction);
        }

        public void SetFuel(float fuel)
        {
            Fuel = Mathf.Clamp(fuel, 0f, FuelCapacity);
            if (Fuel <= 0.001f)
            {
                // Emptying fuel this way demands a jump release but does not set the lockout.
                jumpReleaseRequired = true;
            }
        }

        public void RefillFuel()
        {
            SetFuel(FuelCapacity);
            // The lockout, if any, lifts on the next FixedUpdate because full fuel meets any
            // reactivation fraction.
            jumpReleaseRequired = false;
        }

        private void OnGUI()
        {
            // Drawn only when enabled, unpaused, and for the living local player with authority.
            if (!DrogozConfig.BoosterShowFuelHud.Value || !body || !body.isPlayerControlled || !body.hasEffectiveAuthority || PauseManager.isPaused)
            {
                return;
            }
            if (!body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }

            float width = 260f;
            float x = (Screen.width - width) * 0.5f;
            float y = Screen.height - 92f;
            Color oldColor = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.7f);
            // A dark strip 2 px larger on each side frames a white fill whose width tracks
            // FuelPercent; GUI.color is put back afterward.
            GUI.DrawTexture(new Rect(x - 2f, y - 2f, width + 4f, 16f), Texture2D.whiteTexture);
            GUI.color = new Color(1f, 1f, 1f, 1f);
            GUI.DrawTexture(new Rect(x, y, width * FuelPercent, 12f), Texture2D.whiteTexture);
            GUI.color = oldColor;
        }

    }
}
