/*
 * Runs once when BepInEx loads the plugin and sets up the survivor in a fixed order. It sets the
 * static instance and the logger, then initializes the config, damage types, cards, talent and
 * hook modules. Next it registers the five network message types and the projectiles and language,
 * then builds the survivor and its card icons and loadout rows. The content pack is created last.
 * The steps share state through static classes, so the order of calls in Awake matters.
 */
using System.Security.Permissions;
using BepInEx;
using BepInEx.Configuration;
using R2API.Utils;
using DrogozSurvivor.Modules;
using UnityEngine;
using System.Runtime.CompilerServices;
using RoR2;
using HG;

#pragma warning disable CS0618
[assembly: HG.Reflection.SearchableAttribute.OptIn]

namespace DrogozSurvivor
{
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Prefab.PrefabAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Language.LanguageAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Networking.NetworkingAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.DamageType.DamageTypeAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.RecalculateStats.RecalculateStatsAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Sound.SoundAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    // This is the main declaration of our plugin class. BepInEx searches for all classes inheriting from BaseUnityPlugin to initialize on startup.
    // BaseUnityPlugin itself inherits from MonoBehaviour, so you can use this as a reference for what you can declare and use in your plugin class: https://docs.unity3d.com/ScriptReference/MonoBehaviour.html
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class DrogozSurvivorPlugin : BaseUnityPlugin
    {
        // if you don't change these you're giving permission to deprecate the mod-
        //  please change the names to your own stuff, thanks
        //   this shouldn't even have to be said
        public const string MODUID = "com.Personal.DrogozSurvivor";
        /// <summary>
        /// With EveryoneNeedSameModVersion set above, every player in a lobby must have this exact
        /// version string. Any change to a network message's wire layout therefore only needs
        /// matching builds.
        /// </summary>
        public const string MODNAME = "DrogozSurvivor";
        public const string MODVERSION = "0.1.40";

        // a prefix for name tokens to prevent conflicts- please capitalize all name tokens for convention
        public const string DEVELOPER_PREFIX = "PERSONAL";

        /// <summary>
        /// Set at the start of Awake. Modules.Config reads instance.Config in a static field
        /// initializer, so any use of Config before Awake assigns this would find no instance.
        /// </summary>
        public static DrogozSurvivorPlugin instance;

        void Awake()
        {
            // Must come before DrogozConfig.Init and anything else that can reach Modules.Config,
            // whose static MyConfig field reads this instance when the class is first used.
            instance = this;
            // Log.Init runs before the module Init calls so their logging has a source. Only
            // Log.Debug checks for a missing source; the other levels call it directly.
            Log.Init(Logger);

            // load assets and read config
            DrogozConfig.Init();
            DrogozDamageTypes.Init();
            DrogozCards.Init();
            DrogozAfterburner.Init();
            DrogozEasyTarget.Init();
            DrogozSittingDuck.Init();
            DrogozIronclad.Init();
            DrogozMark.Init();
            DrogozTalents.Init();
            DrogozDragonPunchHooks.Init();
            Components.DrogozModelRestorer.Init();
            // Each message type must be registered with NetworkingAPI before it can be sent or
            // received. All peers run the same Awake, so every peer registers the same set of
            // types.
            R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.SyncThrustRefund>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.SyncFireSpitRefund>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.SyncSalvoRefund>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.SyncDrogozCards>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.SyncDragonPunchDamage>();
            Projectiles.Init();
            Modules.Language.Init();

            // survivors
            new Survivors.Drogoz.DrogozSurvivor().Initialize();

            DrogozCardCatalog.InitIcons();
            DrogozCards.RefreshBuffIcons();

            Components.DrogozCardLoadoutRows.Init();

            // now make a content pack and add it- this part will change with the next update
            new ContentPacks().Initialize();
        }
    }
}
