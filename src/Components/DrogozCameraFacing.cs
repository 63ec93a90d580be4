/*
 * While config leaves RoR2 facing off and this client has authority, forces the body to always
 * aim, restoring the original flag when that ends, on death or on disable. In LateUpdate, after
 * animation has posed the model, it rotates the pelvis bone about world up so its yaw matches a
 * cached rest pose, only in locomotion states and with a weight that fades in and out. The rest
 * pose comes from a skinned mesh bind pose when the pelvis is found in one, otherwise from the
 * pelvis rotation at Awake.
 */
using DrogozSurvivor.Modules;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    /// <summary>
    /// Order 100 runs its LateUpdate after scripts at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class DrogozCameraFacing : MonoBehaviour
    {
        CharacterBody body;
        ModelLocator locator;
        Animator animator;
        Transform pelvis;
        Quaternion pelvisRestRelative;
        bool hasPelvisRestPose;
        bool originalAlwaysAim;
        bool forcedAim;
        float pelvisCorrectionWeight;
        static readonly int IdleHash = Animator.StringToHash("Idle");
        static readonly int RunHash = Animator.StringToHash("Run");
        static readonly int JumpPreHash = Animator.StringToHash("JumpPre");
        static readonly int JumpHash = Animator.StringToHash("Jump");
        static readonly int FallHash = Animator.StringToHash("Fall");
        static readonly int LandHash = Animator.StringToHash("Land");
        static readonly int BoosterFlightHash = Animator.StringToHash("BoosterFlight");
        static readonly int AscendDescendHash = Animator.StringToHash("AscendDescend");
        static readonly int BonusJumpHash = Animator.StringToHash("BonusJump");

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            locator = GetComponent<ModelLocator>();
            // Saved before any forcing so it can be restored later.
            originalAlwaysAim = body && body.alwaysAim;
            if (locator && locator.modelTransform)
            {
                animator = locator.modelTransform.GetComponentInChildren<Animator>(true);
                // Depth-first search by name below the animator's transform.
                pelvis = animator ? FindTransform(animator.transform, "pelvis") : null;
                CachePelvisRestPose();
            }
        }

        private void Update()
        {
            if (!body || !body.healthComponent || !body.healthComponent.alive)
            {
                if (forcedAim)
                {
                    body.alwaysAim = originalAlwaysAim;
                    forcedAim = false;
                }
                return;
            }

            // Only the client with effective authority forces aiming.
            bool shouldForce = !DrogozConfig.UseRoR2Facing.Value && Util.HasEffectiveAuthority(body.gameObject);
            if (shouldForce)
            {
                body.alwaysAim = true;
                forcedAim = true;
            }
            else if (forcedAim)
            {
                body.alwaysAim = originalAlwaysAim;
                forcedAim = false;
            }
        }

        private void LateUpdate()
        {
            if (!body || !body.healthComponent || !body.healthComponent.alive || !locator || !locator.modelTransform || DrogozConfig.UseRoR2Facing.Value || !Util.HasEffectiveAuthority(body.gameObject))
            {
                return;
            }

            CorrectLocomotionPelvisYaw();
        }

        private void OnDisable()
        {
            if (body && forcedAim)
            {
                body.alwaysAim = originalAlwaysAim;
            }
            forcedAim = false;
        }

        private void CachePelvisRestPose()
        {
            if (!pelvis || !locator || !locator.modelTransform)
            {
                return;
            }

            foreach (SkinnedMeshRenderer renderer in locator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Mesh mesh = renderer.sharedMesh;
                // Skips renderers whose bone and bindpose arrays don't line up index for index.
                if (mesh == null || renderer.bones == null || mesh.bindposes == null || renderer.bones.Length != mesh.bindposes.Length)
                {
                    continue;
                }

                for (int i = 0; i < renderer.bones.Length; i++)
                {
                    if (renderer.bones[i] != pelvis)
                    {
                        continue;
                    }

                    // The inverse bind pose maps bone space to mesh space; the renderer's matrix
                    // then gives the bone's rest pose in world space.
                    Matrix4x4 bindWorld = renderer.transform.localToWorldMatrix * mesh.bindposes[i].inverse;
                    // Stored relative to the model root so it follows the model as it turns.
                    pelvisRestRelative = Quaternion.Inverse(locator.modelTransform.rotation) * bindWorld.rotation;
                    hasPelvisRestPose = true;
                    return;
                }
            }

            // Fallback when no renderer lists the pelvis: its current rotation relative to the
            // model.
            pelvisRestRelative = Quaternion.Inverse(locator.modelTransform.rotation) * pelvis.rotation;
            hasPelvisRestPose = true;
        }

        private void CorrectLocomotionPelvisYaw()
        {
            if (!animator || !animator.enabled || !pelvis || !hasPelvisRestPose)
            {
                return;
            }

            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            // Weight 1 only for the listed states on layer 0, else 0.
            float locomotionWeight = state.shortNameHash == IdleHash
                || state.shortNameHash == RunHash
                || state.shortNameHash == JumpPreHash
                || state.shortNameHash == JumpHash
                || state.shortNameHash == FallHash
                || state.shortNameHash == LandHash
                || state.shortNameHash == BoosterFlightHash
                || state.shortNameHash == AscendDescendHash
                || state.shortNameHash == BonusJumpHash ? 1f : 0f;
            // At 8 per second the weight fades fully in or out in 0.125 s.
            pelvisCorrectionWeight = Mathf.MoveTowards(pelvisCorrectionWeight, locomotionWeight, Time.deltaTime * 8f);
            if (pelvisCorrectionWeight <= 0f)
            {
                return;
            }

            Vector3 restForward = locator.modelTransform.rotation * pelvisRestRelative * Vector3.forward;
            restForward.y = 0f;
            Vector3 currentForward = pelvis.forward;
            currentForward.y = 0f;
            // Skips when either forward points nearly straight up or down, since no yaw can be
            // read.
            if (restForward.sqrMagnitude < 0.0001f || currentForward.sqrMagnitude < 0.0001f)
            {
                return;
            }

            float restYaw = Mathf.Atan2(restForward.x, restForward.z) * Mathf.Rad2Deg;
            float currentYaw = Mathf.Atan2(currentForward.x, currentForward.z) * Mathf.Rad2Deg;
            // DeltaAngle gives the shortest signed difference. Example: current 30, rest 10 gives
            // -20, and weight 0.5 makes it -10.
            float correction = Mathf.DeltaAngle(currentYaw, restYaw) * pelvisCorrectionWeight;
            if (Mathf.Abs(correction) < 0.001f)
            {
                return;
            }

            // Pre-multiplying applies the turn about world up, changing only yaw.
            pelvis.rotation = Quaternion.AngleAxis(correction, Vector3.up) * pelvis.rotation;
        }

        private static Transform FindTransform(Transform root, string name)
        {
            // The root itself is checked first; the first match found is returned.
            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = FindTransform(root.GetChild(i), name);
                if (child)
                {
                    return child;
                }
            }

            return null;
        }
    }
}
