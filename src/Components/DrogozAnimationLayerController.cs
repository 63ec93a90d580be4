/*
 * Fades the "FullBody, Override" and "Gesture, Override" animator layers out while their current
 * state is BufferEmpty and back in otherwise. This keeps an idle override layer from masking the
 * layers beneath it.
 */
using UnityEngine;
namespace DrogozSurvivor.Components
{
    public class DrogozAnimationLayerController : MonoBehaviour
    {
        private static readonly int BufferEmptyHash = Animator.StringToHash("BufferEmpty");
        private Animator animator;
        /// <summary>
        /// -1 means the layer was not found; UpdateOverrideLayer then ignores it.
        /// </summary>
        private int fullBodyLayer = -1;
        private int gestureLayer = -1;
        private void Awake()
        {
            animator = GetComponentInChildren<Animator>(true);
            if (!animator)
            {
                return;
            }
            fullBodyLayer = animator.GetLayerIndex("FullBody, Override");
            gestureLayer = animator.GetLayerIndex("Gesture, Override");
        }
        private void LateUpdate()
        {
            if (!animator || !animator.enabled)
            {
                return;
            }
            UpdateOverrideLayer(fullBodyLayer);
            UpdateOverrideLayer(gestureLayer);
        }
        private void UpdateOverrideLayer(int layerIndex)
        {
            if (layerIndex < 0)
            {
                return;
            }
            float targetWeight = 1f;
            // During a transition the layer stays at full weight, so a move into or out of
            // BufferEmpty is not cut off early.
            if (!animator.IsInTransition(layerIndex))
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layerIndex);
                if (state.shortNameHash == BufferEmptyHash)
                {
                    targetWeight = 0f;
                }
            }
            if (!Mathf.Approximately(animator.GetLayerWeight(layerIndex), targetWeight))
            {
                float currentWeight = animator.GetLayerWeight(layerIndex);
                // Fading out runs at 5.5 per second, about 0.18 s from 1 to 0. Fading in runs at
                // 20 per second, about 0.05 s, so new gestures show almost at once.
                float speed = targetWeight == 0f ? 5.5f : 20f;
                float weight = Mathf.MoveTowards(currentWeight, targetWeight, Time.deltaTime * speed);
                animator.SetLayerWeight(layerIndex, weight);
            }
        }
    }
}
