/*
 * Init subscribes OnBodyAwake to the global body-awake event. The handler passes on only bodies
 * whose index matches "DrogozBody", and Restore then forces each visible part back on. Restore
 * clears the CharacterModel's invisibility count and re-enables every renderer, including those on
 * inactive children, along with the model's animator and the "MainHurtbox" child with its HurtBox.
 */
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    // Restores Drogoz's visible model, animator and main hurtbox whenever a
    // new CharacterBody for Drogoz awakens.
    public static class DrogozModelRestorer
    {
        /// <summary>
        /// Guards against adding the handler twice when Init is called more than once.
        /// </summary>
        private static bool hooked;

        public static void Init()
        {
            if (hooked) return;
            hooked = true;
            CharacterBody.onBodyAwakeGlobal += OnBodyAwake;
        }

        private static void OnBodyAwake(CharacterBody body)
        {
            // Any exception from the lookup or the restore is swallowed, so one body's failure
            // does not break the global awake event.
            try
            {
                if (!body || body.bodyIndex != BodyCatalog.FindBodyIndex("DrogozBody")) return;
                Restore(body);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Public, so it can also be called later on a body; each part is skipped when it is
        /// missing.
        /// </summary>
        public static void Restore(CharacterBody body)
        {
            if (!body) return;
            ModelLocator locator = body.modelLocator;
            Transform modelTransform = locator ? locator.modelTransform : null;
            if (modelTransform)
            {
                CharacterModel characterModel = modelTransform.GetComponent<CharacterModel>();
                if (characterModel)
                {
                    characterModel.enabled = true;
                    characterModel.invisibilityCount = 0;
                }
                foreach (Renderer r in modelTransform.GetComponentsInChildren<Renderer>(true))
                {
                    r.enabled = true;
                }
                Animator animator = modelTransform.GetComponent<Animator>();
                if (animator) animator.enabled = true;
            }
            Transform hurtboxObject = body.gameObject.transform.Find("MainHurtbox");
            if (hurtboxObject)
            {
                hurtboxObject.gameObject.SetActive(true);
                HurtBox hurtBox = hurtboxObject.GetComponent<HurtBox>();
                if (hurtBox) hurtBox.enabled = true;
            }
        }
    }
}
