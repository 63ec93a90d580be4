// Stand-in for the game's run (RoR2): boots the loader and the content, opens character select,
// starts a stage with the local player's survivor and some enemies, feeds the player's keys and steps
// time. The example and the tests drive the game through this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using EntityStates;
using R2API.Networking;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace StandIn
{
    public sealed class DamageRecord
    {
        internal DamageRecord(HealthComponent victim, DamageInfo info, float dealt)
        {
            Victim = victim;
            Info = info;
            Dealt = dealt;
        }

        public HealthComponent Victim { get; }
        public DamageInfo Info { get; }

        /// <summary>The damage after crits, before barrier and shield took their part.</summary>
        public float Dealt { get; }
    }

    public static class Game
    {
        public const float StepSeconds = 0.02f;

        /// <summary>Every hit the game's damage step dealt since the stage started.</summary>
        public static readonly List<DamageRecord> damageLog = new List<DamageRecord>();

        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly HashSet<string> pressed = new HashSet<string>();

        public static BaseUnityPlugin Plugin { get; private set; }
        public static NetworkConnection HostConnection { get; } = new NetworkConnection(0);
        /// <summary>The player whose keys this process reads; a client's view may take another.</summary>
        public static NetworkUser LocalUser { get; set; }
        public static CharacterMaster PlayerMaster => LocalUser ? LocalUser.master : null;
        public static CharacterBody Player => PlayerMaster ? PlayerMaster.GetBody() : null;
        public static readonly List<CharacterBody> Enemies = new List<CharacterBody>();

        /// <summary>Skill variant per slot name, and the skin, for the next player spawned.</summary>
        public static readonly Dictionary<string, int> Loadout = new Dictionary<string, int>();
        public static uint Skin;

        public static Vector3 Aim = Vector3.forward;
        public static Vector3 Move = Vector3.zero;

        public static bool ThrowExceptions
        {
            get => Engine.ThrowExceptions;
            set => Engine.ThrowExceptions = value;
        }

        /// <summary>The loader creates the plug-in, then the game collects every content pack.</summary>
        public static BaseUnityPlugin Boot(Assembly pluginAssembly, string configDirectory)
        {
            GameObject managers = new GameObject("GameManagers");
            UnityEngine.Object.DontDestroyOnLoad(managers);
            RoR2.Console.instance = managers.AddComponent<RoR2.Console>();
            GlobalEventManager.instance = managers.AddComponent<GlobalEventManager>();
            ProjectileManager.instance = managers.AddComponent<ProjectileManager>();
            VanillaAssets.Ensure();
            Plugin = Loader.Load(pluginAssembly, configDirectory).FirstOrDefault();
            ContentManager.LoadContent();
            return Plugin;
        }

        /// <summary>
        /// A flat stage: the local player spawns from the survivor at the origin facing +z, and the
        /// enemies stand in front of him.
        /// </summary>
        public static CharacterBody StartStage(SurvivorDef survivor, params Vector3[] enemyPositions)
        {
            ViewAsHost();
            Engine.ClearScene();
            damageLog.Clear();
            Enemies.Clear();
            held.Clear();
            pressed.Clear();
            EffectManager.spawned.Clear();
            AudioSource.played.Clear();
            AkSoundEngine.posted.Clear();
            GlobalEventManager.instance.enemyHits.Clear();
            GlobalEventManager.instance.allHits.Clear();
            RoR2.Console.instance.logs.Clear();
            Aim = Vector3.forward;
            Move = Vector3.zero;
            GameObject ground = new GameObject("Ground", typeof(BoxCollider));
            ground.layer = LayerIndex.world.intVal;
            ground.transform.position = new Vector3(0f, -1f, 0f);
            ground.GetComponent<BoxCollider>().size = new Vector3(400f, 2f, 400f);
            LocalUser = SpawnPlayer(survivor.bodyPrefab, Vector3.zero, HostConnection);
            foreach (Vector3 position in enemyPositions) Enemies.Add(SpawnMonster(MasterCatalog.FindMasterPrefab("CommandoMonsterMaster"), position, TeamIndex.Monster));
            return Player;
        }

        private static Vector3 Standing(GameObject bodyPrefab, Vector3 feet)
        {
            CapsuleCollider capsule = bodyPrefab.GetComponent<CapsuleCollider>();
            return feet + Vector3.up * (capsule ? capsule.height * 0.5f : 0.91f);
        }

        /// <summary>A player's user and master, and the body spawned for them with the current loadout.</summary>
        public static NetworkUser SpawnPlayer(GameObject bodyPrefab, Vector3 feet, NetworkConnection connection)
        {
            GameObject holder = new GameObject("PlayerMaster", typeof(NetworkIdentity), typeof(CharacterMaster), typeof(Inventory), typeof(PlayerCharacterMasterController), typeof(NetworkUser));
            NetworkUser user = holder.GetComponent<NetworkUser>();
            CharacterMaster master = holder.GetComponent<CharacterMaster>();
            user.master = master;
            user.bodyIndexPreference = bodyPrefab.GetComponent<CharacterBody>().bodyIndex;
            holder.GetComponent<PlayerCharacterMasterController>().networkUser = user;
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            master.skinIndex = Skin;
            foreach (KeyValuePair<string, int> choice in Loadout) master.skillVariants[choice.Key] = choice.Value;
            master.SpawnBody(Standing(bodyPrefab, feet), Quaternion.identity, connection);
            return user;
        }

        /// <summary>An AI-driven character from a master prefab, standing at the given feet position.</summary>
        public static CharacterBody SpawnMonster(GameObject masterPrefab, Vector3 feet, TeamIndex team)
        {
            GameObject holder = UnityEngine.Object.Instantiate(masterPrefab, Vector3.zero, Quaternion.identity);
            CharacterMaster master = holder.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            return master.SpawnBody(Standing(master.bodyPrefab, feet), Quaternion.LookRotation(new Vector3(-feet.x, 0f, -feet.z).sqrMagnitude > 0f ? new Vector3(-feet.x, 0f, -feet.z) : Vector3.back), null);
        }

        public static void Hold(string key) => held.Add(key);

        public static void Release(string key) => held.Remove(key);

        /// <summary>Down for the next step only.</summary>
        public static void Press(string key) => pressed.Add(key);

        public static void Step(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                PushInput();
                Engine.Step(StepSeconds);
                TemporaryOverlayManager.Step(StepSeconds);
                pressed.Clear();
            }
        }

        public static void Advance(float seconds) => Step(Mathf.Max(1, Mathf.RoundToInt(seconds / StepSeconds)));

        private static bool Down(string key) => held.Contains(key) || pressed.Contains(key);

        private static void PushInput()
        {
            CharacterBody body = Player;
            InputBankTest input = body ? body.inputBank : null;
            if (!input || !body.hasEffectiveAuthority) return;
            input.aimOrigin = body.corePosition;
            input.aimDirection = Aim;
            input.moveVector = Move;
            input.skill1.PushState(Down("primary"));
            input.skill2.PushState(Down("secondary"));
            input.skill3.PushState(Down("utility"));
            input.skill4.PushState(Down("special"));
            input.jump.PushState(Down("jump"));
        }

        /// <summary>This process plays the client on that connection: no server, that client's objects under its authority.</summary>
        public static void ViewAsClient(NetworkConnection connection)
        {
            NetworkServer.active = false;
            NetworkClient.active = true;
            NetworkConnection.local = connection;
            NetworkingAPI.Flush();
        }

        public static void ViewAsHost()
        {
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkConnection.local = HostConnection;
            NetworkingAPI.Flush();
        }

        /// <summary>Character select: a canvas with the local user's event system and the loadout panel, built for the survivor he prefers.</summary>
        public static LoadoutPanelController OpenCharacterSelect()
        {
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject panelObject = new GameObject("LoadoutPanel", typeof(RectTransform));
            panelObject.transform.SetParent(canvas.transform, false);
            panelObject.AddComponent<MPEventSystemLocator>();
            MPEventSystemLocator.main = new GameObject("EventSystem").AddComponent<MPEventSystem>();
            MPEventSystemLocator.main.localUser = new RoR2.LocalUser { currentNetworkUser = LocalUser };
            LoadoutPanelController panel = panelObject.AddComponent<LoadoutPanelController>();
            panel.Rebuild();
            return panel;
        }

        /// <summary>A command runs inside a frame, so what it destroys is gone before the next step.</summary>
        public static void Submit(string command)
        {
            RoR2.Console.instance.SubmitCmd(LocalUser, command);
            Engine.FlushDestroy();
        }
    }
}
