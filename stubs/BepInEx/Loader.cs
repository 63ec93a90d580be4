// Stand-in for the mod loader's start-up (BepInEx chainloader): finds the plug-in classes in an
// assembly and creates each on its own kept GameObject, with its info, log source and config file.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace StandIn
{
    public static class Loader
    {
        public static BaseUnityPlugin[] Load(Assembly assembly, string configDirectory)
        {
            BaseUnityPlugin.configDirectory = configDirectory;
            return assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => Create(t, assembly))
                .ToArray();
        }

        private static BaseUnityPlugin Create(Type type, Assembly assembly)
        {
            BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
            PluginInfo info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
            Chainloader.PluginInfos[metadata.GUID] = info;
            GameObject holder = new GameObject(metadata.GUID);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            BaseUnityPlugin.loading = info;
            try
            {
                info.Instance = (BaseUnityPlugin)holder.AddComponent(type);
            }
            finally
            {
                BaseUnityPlugin.loading = null;
            }
            return info.Instance;
        }
    }
}
