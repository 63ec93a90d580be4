/*
 * Holds per-body Dragon Punch flags that skill states set and read, and keeps a gold energy-shield
 * overlay on the model while the body has the Ironclad buff. The flags cascade: clearing active
 * also clears flying and any pending cancel, and clearing flying drops a pending cancel. A cancel
 * is a one-shot request that ConsumeCancel reads and clears. LateUpdate checks the overlay every
 * frame and removes it when the buff ends or the component is disabled.
 */
using RoR2;
using UnityEngine;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    // Tracks the Dragon Punch cast: which state is active and whether a cancel
    // was requested.
    public class DrogozDragonPunchComponent : MonoBehaviour
    {
        private bool cancelRequested;
        private CharacterBody body;

        public bool IsActive { get; private set; }
        public bool IsFlying { get; private set; }
        private TemporaryOverlayInstance ironcladOverlay;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void LateUpdate()
        {
            if (body && DrogozIronclad.buffDef && body.HasBuff(DrogozIronclad.buffDef.buffIndex))
            {
                EnsureOverlay();
            }
            else
            {
                RemoveOverlay();
            }
        }

        internal void SetActive(bool value)
        {
            IsActive = value;
            if (!value)
            {
                IsFlying = false;
                cancelRequested = false;
            }
        }

        internal void SetFlying(bool value)
        {
            IsFlying = value;
            if (!value) cancelRequested = false;
        }

        // Flags the active Dragon Punch to end.
        internal void RequestCancel()
        {
            // Requests made while no punch is active are ignored rather than held over.
            if (IsActive) cancelRequested = true;
        }

        /// <summary>
        /// Read-and-clear: a second call without a new request returns false, so each cancel is
        /// acted on once.
        /// </summary>
        internal bool ConsumeCancel()
        {
            bool value = cancelRequested;
            cancelRequested = false;
            return value;
        }

        private void EnsureOverlay()
        {
            if (ironcladOverlay != null) return;
            var locator = body ? body.modelLocator : null;
            var characterModel = locator && locator.modelTransform
                ? locator.modelTransform.GetComponent<CharacterModel>() : null;
            // Without a CharacterModel or the shared shield material, no overlay is made and the
            // check runs again next frame.
            if (!characterModel || !CharacterModel.energyShieldMaterial) return;

            ironcladOverlay = TemporaryOverlayManager.AddOverlay(locator.modelTransform.gameObject);
            ironcladOverlay.duration = float.PositiveInfinity;
            ironcladOverlay.destroyComponentOnEnd = true;
            ironcladOverlay.originalMaterial = CharacterModel.energyShieldMaterial;
            ironcladOverlay.inspectorCharacterModel = characterModel;
            // Infinite duration with a constant alpha of 1 keeps the overlay fully visible until
            // RemoveOverlay destroys it.
            ironcladOverlay.alphaCurve = AnimationCurve.Constant(0f, 1f, 1f);
            ironcladOverlay.animateShaderAlpha = true;
            ironcladOverlay.transmit = false;
            ironcladOverlay.Start();

            var instance = ironcladOverlay.materialInstance;
            if (instance)
            {
                Color gold = new Color(1f, 0.8f, 0.2f, 1f);
                if (instance.HasProperty("_Color")) instance.SetColor("_Color", gold);
                if (instance.HasProperty("_TintColor")) instance.SetColor("_TintColor", gold);
                if (instance.HasProperty("_EmissionColor"))
                    instance.SetColor("_EmissionColor", gold);
            }
        }

        private void RemoveOverlay()
        {
            if (ironcladOverlay == null) return;
            ironcladOverlay.Destroy();
            ironcladOverlay = null;
        }

        private void OnDisable()
        {
            RemoveOverlay();
        }
    }
}
