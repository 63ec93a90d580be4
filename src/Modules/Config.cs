/*
 * Binds the mod's BepInEx config entries through a chain of overloads. The overloads fill in a
 * default description, a "(restart required)" suffix and a default 0 to 20 slider range before
 * calling ConfigFile.Bind. It also checks keyboard shortcuts against Unity's Input for the current
 * frame.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    public static class Config
    {
        /// <summary>
        /// Initialized the first time the class is touched, from the plugin instance. That means
        /// DrogozSurvivorPlugin.Awake must already have set instance.
        /// </summary>
        public static ConfigFile MyConfig = DrogozSurvivorPlugin.instance.Config;

        public static ConfigEntry<bool> CharacterEnableConfig(string section, string characterName, string description = "", bool enabledByDefault = true)
        {
            if (string.IsNullOrEmpty(description))
                description = "Set to false to disable this character and as much of its code and content as possible";

            // Character toggles are always marked as needing a restart. For example, a character
            // named "Drogoz" becomes the key "Enable Drogoz", and the description ends in "
            // (restart required)".
            return BindAndOptions(section, "Enable " + characterName, enabledByDefault, description, true);
        }

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description = "", bool restartRequired = false)
        {
            // Entries bound without an explicit range get min 0 and max 20.
            return BindAndOptions(section, name, defaultValue, 0f, 20f, description, restartRequired);
        }

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, float min, float max, string description = "", bool restartRequired = false)
        {
            // An empty description falls back to the entry name. The restart suffix is then added
            // to whichever text is used.
            if (string.IsNullOrEmpty(description))
                description = name;

            if (restartRequired)
                description += " (restart required)";

            // Bind returns the existing entry when the same section and name were bound before.
            // The saved value in the config file takes precedence over defaultValue.
            var configEntry = MyConfig.Bind(section, name, defaultValue, description);

            Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");

            return configEntry;
        }

        public static ConfigEntry<float> BindAndOptionsSlider(string section, string name, float defaultValue, string description, float min = 0f, float max = 20f, bool restartRequired = false)
        {
            return BindAndOptions(section, name, defaultValue, min, max, description, restartRequired);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static void TryRegisterOption<T>(ConfigEntry<T> entry, float min, float max, bool restartRequired)
        {
        }

        public static bool GetKeyPressed(BepInEx.Configuration.KeyboardShortcut entry)
        {
            // Every modifier in the shortcut must be held down right now. A single missing
            // modifier returns false at once.
            foreach (KeyCode element in entry.Modifiers)
            {
                if (!Input.GetKey(element))
                {
                    return false;
                }
            }
            // GetKeyDown is true only on the frame the main key goes down. If the modifiers are
            // pressed after the main key, the shortcut does not fire. With no modifiers, this
            // reduces to a plain key-down check.
            return Input.GetKeyDown(entry.MainKey);
        }
    }
}
