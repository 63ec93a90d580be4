/*
 * Wraps the BepInEx log source given by the plugin. Debug output is filtered per tag through
 * DrogozConfig.IsDebugTagEnabled, while the other levels always pass straight through. Init must
 * run before any call other than Debug.
 */
using BepInEx.Logging;
using UnityEngine;

namespace DrogozSurvivor
{
    static class Log
    {
        internal static ManualLogSource _logSource;

        internal static void Init(ManualLogSource logSource)
        {
            _logSource = logSource;
        }
        // log levels based on BepInEx's:
        // https://github.com/BepInEx/BepInEx/blob/master/Runtime/Logging/LogLevel.cs

        internal static void Debug(object data) => Debug("General", data);

        internal static void Debug(string tag, object data)
        {
            // A message is written only if Init has run and its tag is enabled. For example,
            // Debug("Networking", "x") prints "[Networking] x". If data is null, only the "[tag] "
            // prefix is printed, because the null result of data?.ToString() concatenates as
            // empty.
            if (_logSource != null && Modules.DrogozConfig.IsDebugTagEnabled(tag))
                _logSource.LogDebug($"[{tag}] " + data?.ToString());
        }

        internal static void Error(object data)
        {
            _logSource.LogError(data);
        }

        internal static void ErrorAssetBundle(string assetName, string bundleName)
        {
            // Example: ErrorAssetBundle("icon", "drogoz") logs "failed to load asset, icon,
            // because it does not exist in asset bundle, drogoz".
            Error($"failed to load asset, {assetName}, because it does not exist in asset bundle, {bundleName}");
        }

        internal static void Fatal(object data)
        {
            _logSource.LogFatal(data);
        }

        internal static void Info(object data)
        {
            _logSource.LogInfo(data);
        }

        internal static void Message(object data)
        {
            _logSource.LogMessage(data);
        }

        internal static void Warning(object data)
        {
            _logSource.LogWarning(data);
        }
    }
}
