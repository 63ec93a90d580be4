/*
 * Gives the spit mesh a continuous pulse and tumble: scale oscillates around its starting size
 * while the object spins about its local up axis, with a slower tilt about its local right axis.
 */
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozFireSpitVisual : MonoBehaviour
    {
        public float pulseSpeed = 7f;
        public float pulseAmount = 0.09f;
        public float rotationSpeed = 95f;

        private Vector3 baseScale;
        private float phase;

        private void Awake()
        {
            baseScale = transform.localScale;
            // A random starting phase keeps separate spits from pulsing in step; with the
            // defaults, scale swings between 0.91 and 1.09 of the base.
            phase = Random.value * Mathf.PI * 2f;
        }

        private void Update()
        {
            float scale = 1f + Mathf.Sin(Time.time * pulseSpeed + phase) * pulseAmount;
            transform.localScale = baseScale * scale;
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime, Space.Self);
            transform.Rotate(Vector3.right, rotationSpeed * 0.23f * Time.deltaTime, Space.Self);
        }
    }
}
