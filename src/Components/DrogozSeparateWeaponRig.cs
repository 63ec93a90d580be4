/*
 * Attaches a separately animated weapon to the character's hand bone and can keep its animation in
 * step with the character. Start hides the character's built-in weapon meshes, instantiates the
 * prefab under that bone, scales its animator root and hashes the state names once. LateUpdate
 * then matches the character's current layer-0 state against those hashes and plays the weapon
 * clip at the same index and phase.
 */
using System;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozSeparateWeaponRig : MonoBehaviour
    {
        public GameObject weaponPrefab;
        public bool synchronizeWeaponAnimation;
        public string handBoneName = "r_wep_root_bn";
        public float sourceScale = 0.32023808f;
        /// <summary>
        /// Paired by index with syncedWeaponClips: the state at index i drives the clip at index i,
        /// and a state with no clip at its index is never synced.
        /// </summary>
        public string[] syncedCharacterStates = Array.Empty<string>();
        public string[] syncedWeaponClips = Array.Empty<string>();

        private Animator characterAnimator;
        private Animator weaponAnimator;
        private GameObject weaponInstance;
        private int[] stateHashes = Array.Empty<int>();

        private void Start()
        {
            if (!weaponPrefab)
            {
                Debug.LogWarning("DrogozSeparateWeaponRig has no weapon prefab.");
                return;
            }

            characterAnimator = GetComponentInChildren<Animator>(true);

            foreach (SkinnedMeshRenderer meshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Any skinned mesh whose name begins with this prefix, in any letter case, is
                // hidden so only the instantiated weapon shows.
                if (meshRenderer.name.StartsWith("DrogozWeapon", StringComparison.OrdinalIgnoreCase))
                {
                    meshRenderer.enabled = false;
                }
            }

            Transform handBone = FindBone(transform, handBoneName);
            if (!handBone)
            {
                Debug.LogWarning("DrogozSeparateWeaponRig could not find hand bone " + handBoneName);
                return;
            }

            weaponInstance = Instantiate(weaponPrefab, handBone, false);
            weaponInstance.name = "DrogozSeparateWeapon";
            weaponInstance.transform.localPosition = Vector3.zero;
            weaponInstance.transform.localRotation = Quaternion.identity;
            weaponInstance.transform.localScale = Vector3.one;

            weaponAnimator = weaponInstance.GetComponentInChildren<Animator>(true);
            if (weaponAnimator)
            {
                weaponAnimator.transform.localPosition = Vector3.zero;
                weaponAnimator.transform.localRotation = Quaternion.identity;
                // The max keeps the scale above zero; a sourceScale of 0 or below becomes 0.0001.
                weaponAnimator.transform.localScale = Vector3.one * Mathf.Max(0.0001f, sourceScale);
            }

            stateHashes = new int[syncedCharacterStates.Length];
            for (int i = 0; i < syncedCharacterStates.Length; i++)
            {
                stateHashes[i] = Animator.StringToHash(syncedCharacterStates[i]);
            }
        }

        private void LateUpdate()
        {
            if (!synchronizeWeaponAnimation || !characterAnimator || !weaponAnimator)
            {
                return;
            }

            AnimatorStateInfo stateInfo = characterAnimator.GetCurrentAnimatorStateInfo(0);
            for (int i = 0; i < stateHashes.Length; i++)
            {
                if (stateInfo.shortNameHash == stateHashes[i] && i < syncedWeaponClips.Length)
                {
                    weaponAnimator.speed = characterAnimator.speed;
                    // Wrapping normalizedTime keeps a looping state in range: at 2.3 the clip
                    // plays at 0.3. Play is reissued every frame, so the weapon keeps re-seeking
                    // to the character's phase, and only the first matching state is used.
                    weaponAnimator.Play(syncedWeaponClips[i], 0, stateInfo.normalizedTime % 1f);
                    return;
                }
            }
        }

        public void PlayWeaponClip(string clipName)
        {
            if (weaponAnimator && !string.IsNullOrEmpty(clipName))
            {
                // Restarts the clip from time 0 on layer 0, and does nothing without a weapon
                // animator or a clip name.
                weaponAnimator.Play(clipName, 0, 0f);
            }
        }

        /// <summary>
        /// Depth-first search that checks a node before its children and returns the first
        /// transform with this exact name, or null when there is none.
        /// </summary>
        private static Transform FindBone(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindBone(root.GetChild(i), name);
                if (found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
