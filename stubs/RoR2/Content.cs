// Stand-in for the game (RoR2): content packs and the catalogs built from them, the game's own
// content, the language table, legacy resources and the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.ConVar;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public void Add(T[] newItems) => items.AddRange(newItems);

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
    }

    public class LoadStaticContentAsyncArgs
    {
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output = new ContentPack();
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public class FinalizeAsyncArgs
    {
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public interface IContentPackProvider
    {
        string identifier { get; }

        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);

        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);

        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        private static readonly List<ContentPack> packs = new List<ContentPack>();

        /// <summary>Loads the game's own pack, asks every provider for its pack, then builds the catalogs.</summary>
        public static void LoadContent()
        {
            packs.Clear();
            packs.Add(VanillaAssets.ContentPack());
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            // Each provider runs all three of its steps before the next provider starts. The game
            // instead finishes one step for every provider before any provider begins the next
            // step.
            foreach (IContentPackProvider provider in providers)
            {
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                Run(provider.GenerateContentPackAsync(args));
                args.output.identifier = provider.identifier;
                packs.Add(args.output);
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            BodyCatalog.Init(packs.SelectMany(p => p.bodyPrefabs));
            MasterCatalog.Init(packs.SelectMany(p => p.masterPrefabs));
            BuffCatalog.Init(packs.SelectMany(p => p.buffDefs));
            SurvivorCatalog.survivorDefs = packs.SelectMany(p => p.survivorDefs).ToArray();
            SkillCatalog.Init(packs.SelectMany(p => p.skillDefs), packs.SelectMany(p => p.skillFamilies));
            ProjectileCatalog.projectilePrefabs = packs.SelectMany(p => p.projectilePrefabs).ToArray();
            EffectCatalog.effectDefs = packs.SelectMany(p => p.effectDefs).ToArray();
            EntityStateCatalog.stateTypes = packs.SelectMany(p => p.entityStateTypes).ToArray();
            VanillaAssets.Publish();
        }

        /// <summary>
        /// Runs a coroutine to its end at once, stepping into any IEnumerator it yields. The game
        /// spreads content loading over frames. Here, any other yielded value, such as a Unity
        /// AsyncOperation, is not waited for.
        /// </summary>
        private static void Run(IEnumerator routine)
        {
            while (routine != null && routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner) Run(inner);
            }
        }
    }
}

namespace RoR2
{
    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            bodyPrefabs = prefabs.ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++) bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int index = Array.FindIndex(bodyPrefabs, p => p.name == bodyName);
            return index >= 0 ? (BodyIndex)index : BodyIndex.None;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => bodyIndex >= 0 && (int)bodyIndex < bodyPrefabs.Length ? bodyPrefabs[(int)bodyIndex] : null;

        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab ? prefab.GetComponent<CharacterBody>() : null;
        }
    }

    public static class MasterCatalog
    {
        private static GameObject[] masterPrefabs = Array.Empty<GameObject>();

        internal static void Init(IEnumerable<GameObject> prefabs) => masterPrefabs = prefabs.ToArray();

        public static GameObject FindMasterPrefab(string name) => masterPrefabs.FirstOrDefault(p => p.name == name);
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = Array.Empty<BuffDef>();

        internal static void Init(IEnumerable<BuffDef> defs)
        {
            buffDefs = defs.ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static int buffCount => buffDefs.Length;

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;

        public static BuffIndex FindBuffIndex(string buffName)
        {
            int index = Array.FindIndex(buffDefs, b => b.name == buffName);
            return index >= 0 ? (BuffIndex)index : BuffIndex.None;
        }
    }

    public static class SurvivorCatalog
    {
        internal static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();

        public static SurvivorDef FindSurvivorDef(string cachedName) => survivorDefs.FirstOrDefault(s => s.cachedName == cachedName);
    }

    public static class SkillCatalog
    {
        private static SkillDef[] skillDefs = Array.Empty<SkillDef>();
        private static SkillFamily[] skillFamilies = Array.Empty<SkillFamily>();

        internal static void Init(IEnumerable<SkillDef> defs, IEnumerable<SkillFamily> families)
        {
            skillDefs = defs.ToArray();
            skillFamilies = families.ToArray();
        }

        public static IEnumerable<SkillDef> allSkillDefs => skillDefs;

        public static IEnumerable<SkillFamily> allSkillFamilies => skillFamilies;
    }

    public static class ProjectileCatalog
    {
        internal static GameObject[] projectilePrefabs = Array.Empty<GameObject>();

        public static GameObject FindProjectilePrefab(string name) => projectilePrefabs.FirstOrDefault(p => p.name == name);
    }

    public static class EffectCatalog
    {
        internal static EffectDef[] effectDefs = Array.Empty<EffectDef>();
    }

    public static class EntityStateCatalog
    {
        internal static Type[] stateTypes = Array.Empty<Type>();

        public static bool IsRegistered(Type stateType) => Array.IndexOf(stateTypes, stateType) >= 0;

        /// <summary>
        /// The new state's fields are not filled in from any entity state configuration here. The
        /// game applies the configured field values after creating the state.
        /// </summary>
        public static EntityState InstantiateState(SerializableEntityStateType stateType) =>
            (EntityState)Activator.CreateInstance(stateType.stateType ?? typeof(Idle));
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef Feather { get; internal set; }
        }

        public static class Buffs
        {
            public static BuffDef ArmorBoost { get; internal set; }
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef EquipmentMagazineVoid { get; internal set; }
            public static ItemDef StrengthenBurn { get; internal set; }
        }
    }

    public static class DLC4Content
    {
        public static class Items
        {
            public static ItemDef RechargeableJump { get; internal set; }
        }

        public static class Buffs
        {
            public static BuffDef MalignantAttraction { get; internal set; }
        }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            ["LOGBOOK_HOVER_DESCRIPTION_FORMAT"] = "<style=cKeywordName>{0}</style><color=#{2}>{1}</color>",
            ["KEYWORD_AGILE"] = "<style=cKeywordName>Agile</style><style=cSub>The skill can be used while sprinting.</style>",
            ["KEYWORD_IGNITE"] = "<style=cKeywordName>Ignite</style><style=cSub>Deal damage over time.</style>"
        };

        /// <summary>Tokens added by mods come first; an unknown token reads as itself.</summary>
        public static string GetString(string token)
        {
            if (token == null) return string.Empty;
            if (R2API.LanguageAPI.tokens.TryGetValue(token, out string added)) return added;
            return strings.TryGetValue(token, out string text) ? text : token;
        }

        public static string GetStringFormatted(string token, params object[] args) => string.Format(CultureInfo.InvariantCulture, GetString(token), args);
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            VanillaAssets.Ensure();
            return VanillaAssets.resources.TryGetValue(path, out UnityEngine.Object asset) ? asset as T : null;
        }
    }

    public enum ConVarFlags
    {
        None = 0,
        Cheat = 2
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText;
    }

    public struct ConCommandArgs
    {
        public NetworkUser sender;
        public string commandName;
        public List<string> userArgs;

        public int Count => userArgs != null ? userArgs.Count : 0;

        public float? TryGetArgFloat(int index) =>
            index < Count && float.TryParse(userArgs[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : (float?)null;

        public CharacterBody TryGetSenderBody() => sender && sender.master ? sender.master.GetBody() : null;

        public void Log(string message) => Console.instance.Log(message);
    }

    /// <summary>
    /// The game console: commands are the static methods marked ConCommand in assemblies that opt
    /// into the attribute search. What commands log is kept.
    /// </summary>
    public class Console : MonoBehaviour
    {
        private Dictionary<string, MethodInfo> commands;
        private readonly Dictionary<string, BaseConVar> convars = new Dictionary<string, BaseConVar>
        {
            ["volume_master"] = new BaseConVar("100"),
            ["volume_sfx"] = new BaseConVar("100")
        };

        public static Console instance { get; internal set; }

        public readonly List<string> logs = new List<string>();

        public void Log(string message)
        {
            logs.Add(message);
        }

        public BaseConVar FindConVar(string name) => convars.TryGetValue(name, out BaseConVar convar) ? convar : null;

        private void FindCommands()
        {
            commands = new Dictionary<string, MethodInfo>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDefined(typeof(HG.Reflection.SearchableAttribute.OptInAttribute), false)) continue;
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        ConCommandAttribute attribute = method.GetCustomAttribute<ConCommandAttribute>();
                        if (attribute != null) commands[attribute.commandName.ToLowerInvariant()] = method;
                    }
                }
            }
        }

        public void SubmitCmd(NetworkUser sender, string cmd)
        {
            if (commands == null) FindCommands();
            List<string> words = cmd.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0) return;
            string name = words[0].ToLowerInvariant();
            words.RemoveAt(0);
            if (convars.TryGetValue(name, out BaseConVar convar) && words.Count > 0)
            {
                convar.value = words[0];
                return;
            }
            if (!commands.TryGetValue(name, out MethodInfo method))
            {
                Log("Command \"" + name + "\" not found.");
                return;
            }
            // The attribute's flags are never checked, so a command marked Cheat runs even when
            // cheats are off. The game refuses such commands unless cheats are enabled.
            try
            {
                method.Invoke(null, new object[] { new ConCommandArgs { sender = sender, commandName = name, userArgs = words } });
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException.Message);
            }
        }
    }
}

namespace RoR2.ConVar
{
    public class BaseConVar
    {
        internal string value;

        internal BaseConVar(string value)
        {
            this.value = value;
        }

        public string GetString() => value;
    }
}
