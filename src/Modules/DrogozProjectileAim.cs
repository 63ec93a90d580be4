/*
 * Chooses the spawn point and direction for a projectile from the muzzle or head bone of the
 * owner's model, aimed at whatever the aim ray hits. Bone lookups are cached per body and searched
 * again when the body's model transform changes. GetMuzzleAim and GetHeadAim choose a start point
 * and pass it to ResolveAim. Its return value tells the caller whether a real bone was found.
 */
using RoR2;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozProjectileAim
    {
        private sealed class AimBones
        {
            public Transform Model;
            public Transform Muzzle;
            public Transform Fallback;
            public Transform Head;
        }

        /// <summary>
        /// ConditionalWeakTable holds its keys weakly, so an entry can be collected once its body
        /// is no longer referenced.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterBody, AimBones> boneCache = new ConditionalWeakTable<CharacterBody, AimBones>();

        private const string MuzzleBone = "muzzleflash_bn";
        private const string FallbackBone = "r_wep_root_bn";
        private const string HeadBone = "head";
        private const float MaxDistance = 1000f;

        public static Transform FindBone(CharacterBody body, string boneName)
        {
            AimBones bones = GetBones(body);
            if (bones == null)
            {
                return null;
            }

            if (boneName == MuzzleBone)
            {
                return bones.Muzzle;
            }

            if (boneName == FallbackBone)
            {
                return bones.Fallback;
            }

            if (boneName == HeadBone)
            {
                return bones.Head;
            }

            // Names other than the three cached bones are searched through the model on every
            // call.
            return FindTransform(bones.Model, boneName);
        }

        private static AimBones GetBones(CharacterBody body)
        {
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return null;
            }

            Transform model = body.modelLocator.modelTransform;
            // A cached entry is reused only if it was built for the current model transform; a
            // swapped model triggers a fresh search.
            if (boneCache.TryGetValue(body, out AimBones bones) && bones.Model == model)
            {
                return bones;
            }

            bones = new AimBones
            {
                Model = model,
                Muzzle = FindTransform(model, MuzzleBone),
                Fallback = FindTransform(model, FallbackBone),
                Head = FindTransform(model, HeadBone)
            };

            // ConditionalWeakTable.Add throws on an existing key, so a stale entry is removed
            // first.
            if (boneCache.TryGetValue(body, out AimBones _))
            {
                boneCache.Remove(body);
            }

            boneCache.Add(body, bones);
            return bones;
        }

        public static bool GetMuzzleAim(GameObject owner, Ray aim, out Vector3 origin, out Vector3 direction)
        {
            AimBones bones = GetBones(owner ? owner.GetComponent<CharacterBody>() : null);
            Transform source = bones != null ? bones.Muzzle : null;
            // Falls back to the weapon root bone, and to the aim ray's origin when neither bone
            // exists.
            if (!source && bones != null)
            {
                source = bones.Fallback;
            }

            Vector3 rawOrigin = source ? source.position : aim.origin;
            return ResolveAim(owner, aim, rawOrigin, source != null, out origin, out direction);
        }

        public static bool GetHeadAim(GameObject owner, Ray aim, out Vector3 origin, out Vector3 direction)
        {
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            AimBones bones = GetBones(body);
            Transform source = bones != null ? bones.Head : null;
            // Without a head bone, uses a point 0.75 units above the body's core position, or the
            // aim origin when there is no body.
            Vector3 rawOrigin = source
                ? source.position
                : (body ? body.corePosition + Vector3.up * 0.75f : aim.origin);
            return ResolveAim(owner, aim, rawOrigin, source != null, out origin, out direction);
        }

        /// <summary>
        /// Depth-first search that checks a node before its children, so the first match in child
        /// order wins.
        /// </summary>
        private static Transform FindTransform(Transform root, string name)
        {
            if (!root)
            {
                return null;
            }

            if (root.name == name)
            {
                return root;
            }

            for (int child = 0; child < root.childCount; child++)
            {
                Transform found = FindTransform(root.GetChild(child), name);
                if (found)
                {
                    return found;
                }
            }

            return null;
        }

        private static bool ResolveAim(GameObject owner, Ray aim, Vector3 start, bool boneFound, out Vector3 origin, out Vector3 direction)
        {
            origin = start;
            direction = aim.direction;

            // Keep the spawn point out of adjacent walls, using the aim ray as the visual reference.
            if (Physics.Linecast(aim.origin, origin, out RaycastHit wallHit, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Moves the origin 0.1 units off the wall along its normal so the projectile does
                // not start inside the surface.
                origin = wallHit.point + wallHit.normal * 0.1f;
            }

            Vector3 target = aim.GetPoint(MaxDistance);
            // Targets the first world or entity hit along the aim ray within 1000 units, or the
            // point 1000 units out when nothing is hit.
            if (Util.CharacterRaycast(owner, aim, out RaycastHit hit, MaxDistance,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                target = hit.point;
            }

            Vector3 resolved = target - origin;
            // Skips normalising a near-zero vector, which keeps the raw aim direction when the
            // origin already sits on the target.
            if (resolved.sqrMagnitude > 0.0001f)
            {
                direction = resolved.normalized;
            }

            // If the corrected direction points back against the aim by more than about 96
            // degrees, for example when the hit lies behind the muzzle, the raw aim direction is
            // used instead.
            if (Vector3.Dot(direction, aim.direction) < -0.1f)
            {
                direction = aim.direction;
            }

            return boneFound;
        }
    }
}
