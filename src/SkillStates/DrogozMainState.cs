/*
 * Main character state that, on top of the standard movement, can turn the body to face the flat
 * aim direction and each frame feeds the model animator with smoothed local movement, aim offsets,
 * turn-in-place flags and footstep sounds. HandleMovements sets the facing. Update derives
 * movement from the input bank and motor, then calls UpdateAim, UpdateTurnAnimation and
 * UpdateFootsteps in that order. The smoothed values and the last-yaw and last-step fields carry
 * over between frames of one state instance, and OnEnter resets the aim layer lookup and the turn
 * tracking.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class DrogozMainState : GenericCharacterMain
    {
        private Animator animator;
        /// <summary>
        /// A value of -1 means no layer named "Aim" was found, so UpdateAim skips setting a layer
        /// weight.
        /// </summary>
        private int aimLayerIndex = -1;
        private Vector2 smoothedMove;
        private Vector2 smoothedAim;
        private float aimWeight;
        private float lastFacingYaw;
        /// <summary>
        /// Low-pass filtered yaw rate in degrees per second. It drives both the turn flags and the
        /// turn playback rate.
        /// </summary>
        private float smoothedYawSpeed;
        private bool turnYawInitialized;
        /// <summary>
        /// Id of the last footstep played. -1 means none, so the first eligible step always plays.
        /// </summary>
        private int lastFootstepStep = -1;
        private const float TurnSpeedThreshold = 120f;
        /// <summary>
        /// Elevation within ±6° maps to zero aim pitch, and 70° maps to full pitch.
        /// </summary>
        private const float AimPitchDeadZone = 6f;
        private const float AimPitchRange = 70f;

        public override void OnEnter()
        {
            base.OnEnter();
            animator = GetModelAnimator();
            aimLayerIndex = -1;
            turnYawInitialized = false;

            if (animator)
            {
                animator.enabled = true;
                animator.speed = 1f;

                // The layer is found by name, so the aim layer works at any index; only the first
                // match is used.
                for (var i = 0; i < animator.layerCount; i++)
                {
                    if (animator.GetLayerName(i) == "Aim")
                    {
                        aimLayerIndex = i;
                        break;
                    }
                }
            }
        }

        public override void HandleMovements()
        {
            base.HandleMovements();

            // When the config keeps the stock facing, or the direction or input components are
            // missing, the base movement's facing is left untouched.
            if (DrogozConfig.UseRoR2Facing.Value || !characterDirection || !inputBank)
            {
                return;
            }

            var aim = inputBank.aimDirection;
            // Flattening removes pitch. An aim pointing almost straight up or down leaves a
            // near-zero vector, which is skipped rather than normalized.
            aim.y = 0f;
            if (aim.sqrMagnitude < 0.0001f)
            {
                return;
            }

            aim.Normalize();
            // The configured yaw offset rotates the facing about the vertical axis; an offset of
            // 90 turns an aim along +Z into a facing along +X.
            aim = Quaternion.Euler(0f, DrogozConfig.AimFacingYawOffset.Value, 0f) * aim;
            characterDirection.moveVector = aim;
        }

        public override void Update()
        {
            base.Update();
            if (!animator || !characterBody || !inputBank)
            {
                return;
            }

            var facingTransform = GetFacingTransform();
            var facingRotation = facingTransform.rotation;
            // Uses the same flat aim and yaw offset as HandleMovements, so movement is measured
            // against the direction the body was turned to.
            if (!DrogozConfig.UseRoR2Facing.Value)
            {
                var aim = inputBank.aimDirection;
                aim.y = 0f;
                if (aim.sqrMagnitude > 0.0001f)
                {
                    facingRotation = Quaternion.LookRotation(aim.normalized, Vector3.up);
                    facingRotation = Quaternion.Euler(0f, DrogozConfig.AimFacingYawOffset.Value, 0f) * facingRotation;
                }
            }

            // Movement is made relative to the facing; when facing +Z, input along +X gives MoveX
            // 1 and MoveY 0.
            var localMove = Quaternion.Inverse(facingRotation) * inputBank.moveVector;
            localMove.y = 0f;
            // Magnitude is kept apart from direction, so targetMove keeps the input's direction
            // with length up to 1; half-tilted input gives length 0.5.
            var moveAmount = Mathf.Clamp01(localMove.magnitude);
            if (localMove.sqrMagnitude > 0.0001f)
            {
                localMove.Normalize();
            }

            var targetMove = new Vector2(localMove.x, localMove.z) * moveAmount;
            // Each axis changes by at most 8 units per second, so going from 0 to full takes 0.125
            // s.
            smoothedMove.x = Mathf.MoveTowards(smoothedMove.x, targetMove.x, Time.deltaTime * 8f);
            smoothedMove.y = Mathf.MoveTowards(smoothedMove.y, targetMove.y, Time.deltaTime * 8f);
            animator.SetFloat("MoveX", smoothedMove.x);
            animator.SetFloat("MoveY", smoothedMove.y);
            // Moving needs both input and a nonzero move speed, so a rooted body that has input
            // does not show as moving.
            animator.SetBool("Moving", moveAmount > 0.05f && characterBody.moveSpeed > 0.05f);
            animator.SetBool("Grounded", characterMotor && characterMotor.isGrounded);
            animator.SetFloat("VerticalSpeed", characterMotor ? characterMotor.velocity.y : 0f);

            UpdateAim();

            var moving = moveAmount > 0.05f && characterBody.moveSpeed > 0.05f;
            var grounded = characterMotor && characterMotor.isGrounded;
            UpdateTurnAnimation(facingTransform, moveAmount, grounded);

            // The base layer's current state feeds the footstep timing.
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            UpdateFootsteps(stateInfo, moving, grounded);
        }

        // Turn animation driven by the facing transform's yaw rate while standing still.
        private void UpdateTurnAnimation(Transform facingTransform, float moveAmount, bool grounded)
        {
            // Reads the model's actual yaw rather than the aim, so turning reacts to how fast the
            // body really rotates.
            var currentYaw = facingTransform.eulerAngles.y;
            // On the first frame the previous yaw is seeded with the current one, so entering the
            // state does not register a false turn.
            if (!turnYawInitialized)
            {
                lastFacingYaw = currentYaw;
                turnYawInitialized = true;
            }

            // DeltaAngle wraps the difference into ±180°; going from 350° to 10° gives +20°, not
            // -340°.
            var deltaYaw = Mathf.DeltaAngle(lastFacingYaw, currentYaw);
            lastFacingYaw = currentYaw;
            // Tiny frame times are treated as zero, and a zero frame time gives zero speed instead
            // of a division by zero.
            var dt = Time.deltaTime > 0.0001f ? Time.deltaTime : 0f;
            var instantYawSpeed = dt > 0f ? deltaYaw / dt : 0f;
            // Frame-rate independent exponential smoothing: at 60 fps the factor is about 0.18 per
            // frame, a time constant of roughly 83 ms.
            var smoothing = 1f - Mathf.Exp(-Time.deltaTime * 12f);
            smoothedYawSpeed = Mathf.Lerp(smoothedYawSpeed, instantYawSpeed, smoothing);

            var standingStill = grounded && moveAmount <= 0.05f;
            // A negative smoothed rate sets TurnLeft and a positive one sets TurnRight, but only
            // when grounded with near-zero input and at least 120°/s.
            var turning = standingStill && Mathf.Abs(smoothedYawSpeed) >= TurnSpeedThreshold;
            animator.SetBool("TurnLeft", turning && smoothedYawSpeed < 0f);
            animator.SetBool("TurnRight", turning && smoothedYawSpeed > 0f);

            // Scale playback by how fast the body is turning, clamped to a sane range.
            var playbackRate = Mathf.Clamp(Mathf.Abs(smoothedYawSpeed) / 90f, 0.75f, 2.5f);
            // 180°/s gives a rate of 2, 45°/s is raised to 0.75, and 300°/s is capped at 2.5.
            animator.SetFloat("Turn.playbackRate", playbackRate);
        }

        private void UpdateAim()
        {
            var aimDirection = inputBank.aimDirection;
            var aimMagnitude = aimDirection.magnitude;
            var targetAim = Vector2.zero;

            if (aimMagnitude > 0.001f)
            {
                // Vertical aim uses the world elevation angle of the aim direction.
                var elevation = Mathf.Asin(Mathf.Clamp(aimDirection.y / aimMagnitude, -1f, 1f)) * Mathf.Rad2Deg;
                var y = 0f;
                var x = 0f;
                // Horizontal aim is only computed with stock facing; otherwise the body already
                // faces the aim and X stays 0.
                if (DrogozConfig.UseRoR2Facing.Value)
                {
                    var localAim = GetFacingTransform().InverseTransformDirection(aimDirection);
                    // Aim yaw relative to the facing, scaled so that ±55° reaches ±1; 27.5° to the
                    // right gives 0.5.
                    x = Mathf.Clamp(Mathf.Atan2(localAim.x, localAim.z) * Mathf.Rad2Deg / 55f, -1f, 1f);
                }

                if (Mathf.Abs(elevation) <= AimPitchDeadZone)
                {
                    y = 0f;
                }
                else
                {
                    // Past the dead zone, pitch starts at 0 and reaches 1 at 70°; 38° gives
                    // (38-6)/64 = 0.5, and -38° gives -0.5.
                    y = (elevation - Mathf.Sign(elevation) * AimPitchDeadZone) / (AimPitchRange - AimPitchDeadZone);
                }

                // While boosting, the pitch is offset upwards by the configured amount.
                if (animator.GetBool("Boosting"))
                {
                    // Negative offsets are ignored, and the sum is clamped to 1 on the next line.
                    y += Mathf.Max(0f, DrogozConfig.BoosterAimPitchOffset.Value);
                }

                targetAim = new Vector2(x, Mathf.Clamp(y, -1f, 1f));
            }

            // Aim offsets move at 4 units per second and the weight at 8, so a full pitch swing
            // takes 0.25 s and the weight fades over 0.125 s.
            smoothedAim = Vector2.MoveTowards(smoothedAim, targetAim, Time.deltaTime * 4f);
            var targetWeight = aimMagnitude > 0.001f ? 1f : 0f;
            aimWeight = Mathf.MoveTowards(aimWeight, targetWeight, Time.deltaTime * 8f);

            animator.SetFloat("AimX", smoothedAim.x);
            animator.SetFloat("AimY", smoothedAim.y);
            animator.SetFloat("AimWeight", aimWeight);
            var dragonPunch = characterBody ? characterBody.GetComponent<DrogozDragonPunchComponent>() : null;
            // While the dragon punch component is active, the aim layer weight is forced to 0; the
            // aim floats above are still written, so they stay current.
            var holdHorizontalPose = dragonPunch && dragonPunch.IsActive;
            if (aimLayerIndex >= 0)
            {
                animator.SetLayerWeight(aimLayerIndex, holdHorizontalPose ? 0f : aimWeight);
            }
        }

        private Transform GetFacingTransform()
        {
            // Prefers the model base transform, then falls back to the body object, and finally to
            // this state's own transform.
            if (characterBody && characterBody.modelLocator && characterBody.modelLocator.modelBaseTransform)
            {
                return characterBody.modelLocator.modelBaseTransform;
            }

            return characterBody ? characterBody.gameObject.transform : transform;
        }

        private void UpdateFootsteps(AnimatorStateInfo stateInfo, bool moving, bool grounded)
        {
            // Stopping, leaving the ground or leaving a state tagged Run resets the step id, so
            // the next run starts with a fresh footstep.
            if (!moving || !grounded || !stateInfo.IsTag("Run"))
            {
                lastFootstepStep = -1;
                return;
            }

            if (!characterMotor)
            {
                return;
            }

            var velocity = characterMotor.velocity;
            var horizontalVelocity = new Vector2(velocity.x, velocity.z);
            // Below 0.5 units per second of horizontal speed no step plays; unlike the checks
            // above, this does not reset the step id.
            if (horizontalVelocity.sqrMagnitude < 0.25f)
            {
                return;
            }

            // The integer part of normalizedTime counts completed loops; 2.55 means loop 2 at 55%.
            var t = stateInfo.normalizedTime;
            var cycle = Mathf.FloorToInt(t);
            var normalizedTime = t - cycle;
            // Footfall windows in each loop: left from 0% to 18%, right from 50% to 68%.
            var leftDown = normalizedTime < 0.18f;
            var rightDown = normalizedTime >= 0.50f && normalizedTime < 0.68f;
            if (!leftDown && !rightDown)
            {
                return;
            }

            // Two ids per loop: at 2.55 the step is 2*2+1 = 5, and every frame in that window
            // repeats 5, so the sound plays once per window.
            var step = (cycle * 2) + (rightDown ? 1 : 0);
            if (step == lastFootstepStep)
            {
                return;
            }

            lastFootstepStep = step;
            DrogozSounds.PlayWalk(transform.position);
        }
    }
}
