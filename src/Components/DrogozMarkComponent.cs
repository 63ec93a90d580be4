using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    // Container for multiple mark sources over a single victim.
    // Each source keeps its own independent expiry timer.
    public class DrogozMarkComponent : MonoBehaviour
    {
        private readonly Dictionary<GameObject, float> sources = new Dictionary<GameObject, float>();

        // Registers or refreshes a mark source. Re-applying the same source
        // resets that source to the new expiry time, while other active sources
        // on the same victim remain distinct.
        public void AddSource(GameObject source, float expiryTime)
        {
            if (!source) return;
            // The indexer overwrites, so re-adding a source replaces its expiry rather than
            // stacking it.
            sources[source] = expiryTime;
        }

        // Returns true if `source` still has an unexpired mark on the associated
        // victim. Expired sources are removed.
        public bool HasActiveSource(GameObject source)
        {
            if (!source) return false;
            if (!sources.TryGetValue(source, out float expiry)) return false;
            // Expired entries are removed only when queried here.
            if (Time.time < expiry) return true;
            sources.Remove(source);
            return false;
        }
    }
}
