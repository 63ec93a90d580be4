/*
 * Hides a character model and stops its hurtbox tracking once the body's health component reports
 * death, and again whenever this component is disabled or destroyed. After death, LateUpdate
 * repeats the same shutdown every frame, so anything that turns parts back on is undone.
 */
using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozCharacterModelGuard : MonoBehaviour
    {
        private CharacterModel characterModel;

        private void Awake()
        {
            characterModel = GetComponent<CharacterModel>();
        }

        private void LateUpdate()
        {
            if (!characterModel) return;

            var body = characterModel.body;
            if (body && body.healthComponent && !body.healthComponent.alive)
            {
                Silence();
            }
        }

        private void OnDisable()
        {
            Silence();
        }

        private void OnDestroy()
        {
            Silence();
        }

        private void Silence()
        {
            if (!characterModel) return;

            characterModel.enabled = false;
            try
            {
                // The private hurtBoxInfos array is replaced, via reflection, with an empty array
                // of the same element type. If the field is absent it is left alone, and any
                // exception is swallowed.
                var field = typeof(CharacterModel).GetField("hurtBoxInfos",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                var current = field?.GetValue(characterModel) as Array;
                if (field != null && current != null)
                {
                    field.SetValue(characterModel,
                        Array.CreateInstance(current.GetType().GetElementType(), 0));
                }
            }
            catch
            {
            }

            foreach (var renderer in GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }
        }
    }
}
