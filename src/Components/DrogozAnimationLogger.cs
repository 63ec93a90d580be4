/*
 * Debug-logs the animator's per-layer states, the layer 0 clips, the input, facing, bone yaws and
 * the animator parameters of the locally controlled body. It does so only when the "Animation"
 * debug tag is on. Awake builds hash lookups and caches components and bones. LateUpdate then
 * builds a report whenever any layer's state changes, every 0.25 s for facing, or every 1 s while
 * an attack-type state plays. Timers use unscaled time, so pauses and time scaling do not change
 * the cadence.
 */
using System;
using System.Collections.Generic;
using DrogozSurvivor.Modules;
using RoR2;
using UnityEngine;
namespace DrogozSurvivor.Components
{
    /// <summary>
    /// Execution order 200 places this LateUpdate after scripts at the default order, so it reads
    /// values they set this frame.
    /// </summary>
    [DefaultExecutionOrder(200)]
    public class DrogozAnimationLogger : MonoBehaviour
    {
        private Animator animator;
        private CharacterBody body;
        private InputBankTest input;
        private CharacterDirection direction;
        private Transform rootBone;
        private Transform pelvisBone;
        /// <summary>
        /// One full-path hash per animator layer, compared each frame to detect state changes; it
        /// is only allocated when an animator was found.
        /// </summary>
        private int[] lastStateHashes;
        private string lastBaseClips = "";
        private float nextAttackReport;
        private float nextFacingReport;
        /// <summary>
        /// Maps short-name hashes to readable names for the log; unknown hashes are printed as
        /// numbers.
        /// </summary>
        private readonly Dictionary<int, string> stateNames = new Dictionary<int, string>();
        private readonly HashSet<int> attackStates = new HashSet<int>();
        private static readonly string[] StateNames = new string[]
        {
            "Idle", "Run", "TurnLeft", "TurnRight", "JumpPre", "Jump", "Fall", "Land",
            "BoosterFlight", "GroundAim", "FlightAim", "AscendDescend", "BonusJump", "BufferEmpty",
            "Thrust", "SalvoArm", "SalvoFull", "Death", "Intro", "Stunned",
            "Fire", "Shoot", "BoosterShoot", "Reload", "EnterReload", "FireSpit", "Salvo", "SalvoAlt", "SalvoLast", "Melee"
        };
        /// <summary>
        /// A state in this list on any layer counts as attacking and enables the 1-second attack
        /// report.
        /// </summary>
        private static readonly string[] AttackStateNames = new string[]
        {
            "Thrust", "SalvoArm", "SalvoFull", "Death", "Intro", "Stunned",
            "Fire", "Shoot", "BoosterShoot", "Reload", "EnterReload", "FireSpit", "Salvo", "SalvoAlt", "SalvoLast", "Melee"
        };
        private void Awake()
        {
            foreach (string stateName in StateNames)
            {
                stateNames[Animator.StringToHash(stateName)] = stateName;
            }
            foreach (string attackStateName in AttackStateNames)
            {
                attackStates.Add(Animator.StringToHash(attackStateName));
            }
            animator = GetComponentInChildren<Animator>(true);
            body = GetComponentInParent<CharacterBody>(true);
            input = body ? body.inputBank : null;
            direction = body ? body.GetComponent<CharacterDirection>() : null;
            rootBone = animator ? FindTransform(animator.transform, "root") : null;
            pelvisBone = animator ? FindTransform(animator.transform, "pelvis") : null;
            if (animator)
            {
                lastStateHashes = new int[animator.layerCount];
            }
        }
        private void LateUpdate()
        {
            if (!animator || !animator.enabled || lastStateHashes == null || !DrogozConfig.IsDebugTagEnabled("Animation"))
            {
                return;
            }
            // Only the locally owned, living, player-controlled body is reported, which keeps
            // remote players and AI out of the log.
            if (!body || !body.isPlayerControlled || !body.hasEffectiveAuthority || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            // The input bank may not exist yet in Awake, so it is fetched again here until found.
            if (!input && body)
            {
                input = body.inputBank;
            }
            bool stateChanged = false;
            bool attacking = false;
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);
                if (lastStateHashes[layer] != state.fullPathHash)
                {
                    lastStateHashes[layer] = state.fullPathHash;
                    stateChanged = true;
                }
                // The shortNameHash is matched against the attack set, so the state's layer or
                // sub-state-machine path does not matter.
                attacking |= attackStates.Contains(state.shortNameHash);
            }
            bool facingDue = Time.unscaledTime >= nextFacingReport;
            bool attackDue = attacking && Time.unscaledTime >= nextAttackReport;
            // A report goes out only when a layer changed state, the facing timer is due, or an
            // attack is playing and its timer is due.
            if (!stateChanged && !facingDue && !attackDue)
            {
                return;
            }
            string message = "Drogoz animation:";
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);
                string layerName = animator.GetLayerName(layer);
                string stateName = GetStateName(state.shortNameHash);
                message += " [" + layerName + ":" + stateName + "(" + state.fullPathHash + ")"
                    + " t=" + state.normalizedTime.ToString("0.00")
                    + " w=" + animator.GetLayerWeight(layer).ToString("0.00")
                    + "]";
            }
            string baseClips = GetBaseClipLog();
            if (lastBaseClips != baseClips)
            {
                lastBaseClips = baseClips;
                stateChanged = true;
            }
            message += " BaseClips=" + baseClips;
            if (input)
            {
                // Move and aim are converted into the model base's local space, falling back to
                // the body transform, so they can be compared with the animator's MoveX/MoveY and
                // AimX/AimY.
                Transform basis = body.modelLocator && body.modelLocator.modelBaseTransform
                    ? body.modelLocator.modelBaseTransform
                    : body.gameObject.transform;
                Transform renderedModel = body.modelLocator ? body.modelLocator.modelTransform : null;
                Vector3 localMove = basis.InverseTransformDirection(input.moveVector);
                Vector3 localAim = basis.InverseTransformDirection(input.aimDirection);
                Vector3 aimFlat = input.aimDirection;
                aimFlat.y = 0f;
                // Yaw is measured from +Z toward +X, so an aim of (1, 0, 0) gives 90 and (0, 0,
                // -1) gives 180.
                float aimYaw = Mathf.Atan2(aimFlat.x, aimFlat.z) * Mathf.Rad2Deg;
                message += " move=" + input.moveVector
                    + " localMove=" + localMove
                    + " look=" + input.aimDirection
                    + " localLook=" + localAim
                    + " aimYaw=" + aimYaw.ToString("0.0")
                    + " facingYaw=" + basis.eulerAngles.y.ToString("0.0")
                    + " modelYaw=" + (renderedModel ? renderedModel.eulerAngles.y.ToString("0.0") : "none");
                if (direction)
                {
                    message += " directionYaw=" + direction.yaw.ToString("0.0")
                        + " dirMove=" + direction.moveVector
                        + " dirTarget=" + (direction.targetTransform ? direction.targetTransform.name : "none");
                }
                if (rootBone)
                {
                    // The root rotation is shown relative to the rendered model when there is one,
                    // so it reflects only the skeleton's own turn; otherwise the bone's local
                    // rotation is used.
                    Quaternion rootLocal = renderedModel
                        ? Quaternion.Inverse(renderedModel.rotation) * rootBone.rotation
                        : rootBone.localRotation;
                    message += " rootYaw=" + rootBone.eulerAngles.y.ToString("0.0")
                        + " rootLocal=" + rootLocal.eulerAngles.ToString("0.0");
                }
                if (pelvisBone)
                {
                    Vector3 pelvisForward = pelvisBone.forward;
                    pelvisForward.y = 0f;
                    float pelvisYaw = Mathf.Atan2(pelvisForward.x, pelvisForward.z) * Mathf.Rad2Deg;
                    message += " pelvisYaw=" + pelvisYaw.ToString("0.0")
                        + " pelvisLocal=" + pelvisBone.localRotation.eulerAngles.ToString("0.0");
                }
                message += " sprinting=" + body.isSprinting;
            }
            if (body.characterMotor)
            {
                message += " velocity=" + body.characterMotor.velocity
                    + " grounded=" + body.characterMotor.isGrounded;
            }
            message += " MoveX=" + animator.GetFloat("MoveX")
                + " MoveY=" + animator.GetFloat("MoveY")
                + " AimX=" + animator.GetFloat("AimX")
                + " AimY=" + animator.GetFloat("AimY")
                + " Boosting=" + animator.GetBool("Boosting");
            Log.Debug("Animation", message);
            // Each timer is reset only when it was due, so a report triggered by a state change
            // does not postpone the periodic ones.
            if (facingDue)
            {
                nextFacingReport = Time.unscaledTime + 0.25f;
            }
            if (attackDue)
            {
                nextAttackReport = Time.unscaledTime + 1f;
            }
        }
        /// <summary>
        /// Builds "name(weight)" entries for layer 0's current clips, comma-separated, skipping
        /// null clips, and returns "none" when nothing remains.
        /// </summary>
        private string GetBaseClipLog()
        {
            AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
            string result = "";
            for (int i = 0; i < clips.Length; i++)
            {
                AnimationClip clip = clips[i].clip;
                if (!clip)
                {
                    continue;
                }
                if (result.Length > 0)
                {
                    result += ",";
                }
                result += clip.name + "(" + clips[i].weight.ToString("0.00") + ")";
            }
            return result.Length > 0 ? result : "none";
        }
        private string GetStateName(int hash)
        {
            return stateNames.TryGetValue(hash, out string value) ? value : hash.ToString();
        }
        /// <summary>
        /// Depth-first search that checks the node before its children and returns the first match,
        /// including root itself, or null.
        /// </summary>
        private static Transform FindTransform(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                Transform result = FindTransform(root.GetChild(i), name);
                if (result)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
