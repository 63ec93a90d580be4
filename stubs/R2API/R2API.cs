// Stand-in for the modding library (R2API): a small working replacement of the members the plug-in
// calls. Language, prefab cloning, modded damage types, stat hooks, sound banks and net messages.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class LanguageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.language";

        /// <summary>Tokens added by mods; the game's language reads them before its own.</summary>
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public static void Add(string key, string value) => tokens[key] = value;
    }

    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";

        internal static readonly HashSet<GameObject> networkPrefabs = new HashSet<GameObject>();

        /// <summary>
        /// Copies the object as a prefab: the copy sits under an inactive holder, so none of its
        /// components wake until the game instantiates it.
        /// </summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject prefab = UnityEngine.Object.Instantiate(g, Engine.PrefabRoot, false);
            prefab.name = nameToSet;
            if (registerNetwork) networkPrefabs.Add(prefab);
            return prefab;
        }
    }

    public static class DamageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.damagetype";

        private static int reserved;

        public enum ModdedDamageType
        {
        }

        public static ModdedDamageType ReserveDamageType()
        {
            // The count is capped at 64 so that every type fits one bit of a ulong mask. R2API's
            // own reserve has no such cap and keeps the flags in a byte array that grows as
            // needed.
            if (reserved >= 64) throw new InvalidOperationException("No modded damage type is left.");
            return (ModdedDamageType)reserved++;
        }

        private static ulong Bit(ModdedDamageType type) => 1UL << (int)type;

        public static void AddModdedDamageType(ref DamageTypeCombo damageType, ModdedDamageType moddedDamageType) =>
            damageType.moddedDamageTypes |= Bit(moddedDamageType);

        public static bool RemoveModdedDamageType(ref DamageTypeCombo damageType, ModdedDamageType moddedDamageType)
        {
            bool had = (damageType.moddedDamageTypes & Bit(moddedDamageType)) != 0;
            damageType.moddedDamageTypes &= ~Bit(moddedDamageType);
            return had;
        }

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) =>
            (damageInfo.damageType.moddedDamageTypes & Bit(moddedDamageType)) != 0;
    }

    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = "com.bepis.r2api.recalculatestats";

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            /// <summary>
            /// Only the movement-speed term exists here, while R2API's arguments carry many more
            /// stat fields.
            /// </summary>
            public float moveSpeedMultAdd;
        }

        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class SoundAPI
    {
        public const string PluginGUID = "com.bepis.r2api.sound";

        public static class SoundBanks
        {
            public static uint Add(byte[] bank) => AkSoundEngine.LoadBank(bank);
        }
    }
}

namespace R2API.Prefab
{
    public static class PrefabAPI
    {
        public const string PluginGUID = R2API.PrefabAPI.PluginGUID;
    }
}

namespace R2API.Language
{
    public static class LanguageAPI
    {
        public const string PluginGUID = R2API.LanguageAPI.PluginGUID;
    }
}

namespace R2API.DamageType
{
    public static class DamageTypeAPI
    {
        public const string PluginGUID = R2API.DamageAPI.PluginGUID;
    }
}

namespace R2API.RecalculateStats
{
    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = R2API.RecalculateStatsAPI.PluginGUID;
    }
}

namespace R2API.Sound
{
    public static class SoundAPI
    {
        public const string PluginGUID = R2API.SoundAPI.PluginGUID;
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
            Compatibility = compatibility;
            VersionStrictness = versionStrictness;
        }

        public CompatibilityLevel Compatibility { get; }
        public VersionStrictness VersionStrictness { get; }
    }
}

namespace R2API.Networking
{
    using R2API.Networking.Interfaces;

    public enum NetworkDestination : byte
    {
        Clients = 1,
        Server = 2
    }

    /// <summary>
    /// Messages travel as bytes: a header with the message type's hash, then what Serialize wrote.
    /// The receiver builds a new instance of the registered type, which reads them and handles them.
    /// A message for a side this process does not play right now waits until it takes that view.
    /// </summary>
    public static class NetworkingAPI
    {
        public const string PluginGUID = "com.bepis.r2api.networking";

        private static readonly Dictionary<int, Func<INetMessage>> factories = new Dictionary<int, Func<INetMessage>>();
        private static readonly List<byte[]> toServer = new List<byte[]>();
        private static readonly List<KeyValuePair<NetworkConnection, byte[]>> toClients = new List<KeyValuePair<NetworkConnection, byte[]>>();

        internal static int Hash(Type type)
        {
            int hash = 17;
            foreach (char c in type.FullName) hash = unchecked(hash * 31 + c);
            return hash;
        }

        public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new() =>
            factories[Hash(typeof(TMessage))] = () => new TMessage();

        internal static byte[] Write(INetMessage message)
        {
            int hash = Hash(message.GetType());
            if (!factories.ContainsKey(hash)) throw new InvalidOperationException(message.GetType().Name + " is not a registered message type.");
            NetworkWriter writer = new NetworkWriter();
            writer.Write(hash);
            message.Serialize(writer);
            return writer.ToArray();
        }

        internal static void ToServer(byte[] bytes)
        {
            // Queues the bytes and, when this process is the server, hands them over in the same
            // process. R2API instead sends a network message.
            toServer.Add(bytes);
            Flush();
        }

        internal static void ToClient(NetworkConnection target, byte[] bytes)
        {
            toClients.Add(new KeyValuePair<NetworkConnection, byte[]>(target, bytes));
            Flush();
        }

        /// <summary>Hands every waiting message to the side this process plays now.</summary>
        public static void Flush()
        {
            while (true)
            {
                byte[] next = null;
                if (NetworkServer.active && toServer.Count > 0)
                {
                    next = toServer[0];
                    toServer.RemoveAt(0);
                }
                else if (NetworkClient.active)
                {
                    int index = toClients.FindIndex(p => p.Key == NetworkConnection.local);
                    if (index >= 0)
                    {
                        next = toClients[index].Value;
                        toClients.RemoveAt(index);
                    }
                }
                if (next == null) return;
                Receive(next);
            }
        }

        private static void Receive(byte[] bytes)
        {
            NetworkReader reader = new NetworkReader(bytes);
            INetMessage message = factories[reader.ReadInt32()]();
            message.Deserialize(reader);
            message.OnReceived();
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);

        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            byte[] bytes = NetworkingAPI.Write(message);
            // Only the Server flag is acted on. A message for Clients is dropped here, while R2API
            // sends it to every client.
            if ((destination & NetworkDestination.Server) != 0) NetworkingAPI.ToServer(bytes);
        }

        public static void Send(this INetMessage message, NetworkConnection target) => NetworkingAPI.ToClient(target, NetworkingAPI.Write(message));
    }
}
