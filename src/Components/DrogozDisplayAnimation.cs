/*
 * Resets a display model's Animator to a fresh pose each time the object is enabled, looking for
 * it in children, including inactive ones.
 */
using UnityEngine;

namespace DrogozSurvivor.Components
{
    // Zero the aim layer and restart the intro pose whenever the display is enabled.
    public class DrogozDisplayAnimation : MonoBehaviour
    {
        private Animator animator;

        private void Awake()
        {
            animator = GetComponentInChildren<Animator>(true);
        }

        private void OnEnable()
        {
            if (!animator) return;

            animator.enabled = true;
            for (int i = 0; i < animator.layerCount; i++)
            {
                if (animator.GetLayerName(i) == "Aim")
                    animator.SetLayerWeight(i, 0f);
            }

            // The base layer restarts at Idle, the intro plays only if the override layer exists,
            // and Update(0) applies the pose in the same frame.
            animator.Play("Idle", 0, 0f);
            int overrideLayer = animator.GetLayerIndex("FullBody, Override");
            if (overrideLayer >= 0) animator.Play("Intro", overrideLayer, 0f);
            animator.Update(0f);
        }
    }
}
