using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class Asset
    {
        /// <summary>
        /// A bundle can be loaded from its file only once at a time, so every caller shares the first
        /// load.
        /// </summary>
        internal static readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// Looks next to the plugin DLL, like the sound bank. Returns null when the file is missing;
        /// every caller then takes its fallback.
        /// </summary>
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            if (!loadedBundles.TryGetValue(bundleName, out AssetBundle bundle))
            {
                string path = Path.Combine(Path.GetDirectoryName(DrogozSurvivorPlugin.instance.Info.Location), bundleName);
                bundle = AssetBundle.LoadFromFile(path);
                loadedBundles[bundleName] = bundle;
            }
            return bundle;
        }

        /// <summary>
        /// "Standard" gives the game's StandardCrosshair prefab.
        /// </summary>
        internal static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }
    }
}
