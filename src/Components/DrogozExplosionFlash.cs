/*
 * Plays a short expanding, fading flash on a mesh, then destroys its own object. Over duration
 * seconds the mesh grows from 0.4 to maxScale along an ease-out curve, while the material's alpha
 * and emission alpha fall linearly to zero. With billboard set, it turns to face the rendering
 * camera each frame.
 */
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozExplosionFlash : MonoBehaviour
    {
        public float duration = 0.45f;
        public float maxScale = 3f;
        public bool billboard = true;

        private MeshRenderer renderer;
        private Material material;
        private Color baseEmission;
        private bool hasEmission;
        private float baseAlpha;
        private float age;

        private void Awake()
        {
            renderer = GetComponent<MeshRenderer>();
            if (renderer)
            {
                // Reading renderer.material creates a per-renderer copy, so the fade changes only
                // this flash.
                material = renderer.material;
                if (material)
                {
                    baseAlpha = material.color.a;
                    hasEmission = material.HasProperty("_EmissionColor");
                    if (hasEmission) baseEmission = material.GetColor("_EmissionColor");
                }
            }
        }

        private void Update()
        {
            if (billboard)
            {
                var camera = Camera.current ? Camera.current : Camera.main;
                if (camera) transform.rotation = camera.transform.rotation;
            }

            age += Time.deltaTime;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(age / duration);
            // Quadratic ease-out: at t = 0.5, ease = 0.75 and scale = 0.4 + 2.6 × 0.75 = 2.35 with
            // the default maxScale of 3, while alpha is at half its starting value.
            float ease = 1f - (1f - t) * (1f - t);
            float scale = Mathf.Lerp(0.4f, maxScale, ease);
            transform.localScale = Vector3.one * scale;

            if (material)
            {
                var color = material.color;
                color.a = baseAlpha * (1f - t);
                material.color = color;

                if (hasEmission)
                {
                    var emission = material.GetColor("_EmissionColor");
                    emission.a = baseEmission.a * (1f - t);
                    material.SetColor("_EmissionColor", emission);
                }
            }

            if (t >= 1f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The material instance from Awake belongs to this flash alone.
            if (material) Destroy(material);
        }
    }
}
