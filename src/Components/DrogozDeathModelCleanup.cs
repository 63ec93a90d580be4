/*
 * Once age, summed from frame times, reaches delay (0.5 seconds by default), disables the
 * CharacterModel and every child renderer, including inactive ones.
 */
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozDeathModelCleanup : MonoBehaviour
    {
        public CharacterModel characterModel;
        public float delay = 0.5f;
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            if (age < delay)
            {
                return;
            }

            if (characterModel)
            {
                characterModel.enabled = false;
            }

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            // Turning itself off stops Update, so the hiding runs once.
            enabled = false;
        }
    }
}
