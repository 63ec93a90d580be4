// Stand-in for the game (RoR2): character bodies and masters, their motor, input, model, skins,
// buffs, items, death and crowd control.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    public class ItemDef : ScriptableObject
    {
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public string iconPath;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();

        public int GetItemCountEffective(ItemDef itemDef) => itemDef && items.TryGetValue(itemDef, out int count) ? count : 0;

        /// <summary>
        /// Unlike the game, where giving items is a server-only call that returns with a warning on
        /// a client, this stub has no NetworkServer check and gives the item on any peer.
        /// </summary>
        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef) return;
            items[itemDef] = Mathf.Max(0, GetItemCountEffective(itemDef) + count);
            foreach (CharacterMaster master in GetComponents<CharacterMaster>())
            {
                CharacterBody body = master.GetBody();
                if (body) body.MarkAllStatsDirty();
            }
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyAwakeGlobal;

        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public Transform overrideCoreTransform;
        public bool alwaysAim;
        public float baseMaxHealth = 110f;
        public float baseRegen = 1f;
        public float baseArmor;
        public float baseMaxShield;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseMoveSpeed = 7f;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public CharacterMaster master;

        private int[] buffs = Array.Empty<int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private bool statsDirty = true;

        private sealed class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            ImmuneToExecutes = 1 << 10
        }

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float critMultiplier { get; private set; } = 2f;
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        /// <summary>
        /// Fixed at false in this stub; in the game this reports whether the body is currently
        /// sprinting, so sprint-dependent code never sees a sprinting body here.
        /// </summary>
        public bool isSprinting => false;

        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();
        public Inventory inventory => master ? master.inventory : null;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool hasAuthority => Util.HasEffectiveAuthority(gameObject);
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);

        public HurtBox mainHurtBox
        {
            get
            {
                Transform model = modelLocator ? modelLocator.modelTransform : null;
                HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
                return group ? group.mainHurtBox : null;
            }
        }

        public Transform coreTransform => overrideCoreTransform ? overrideCoreTransform : mainHurtBox ? mainHurtBox.transform : transform;

        public Vector3 corePosition => coreTransform.position;

        private void Awake()
        {
            RecalculateStats();
            onBodyAwakeGlobal?.Invoke(this);
        }

        private void Start()
        {
            RecalculateStats();
            HealthComponent health = healthComponent;
            if (health) health.health = maxHealth;
        }

        /// <summary>Stats come from the base values; the stat hook adds its move speed share.</summary>
        public void RecalculateStats()
        {
            // Unlike the game, level, items and buffs take no part here: every stat except move
            // speed is copied straight from its base value. The stat hook's other shares are
            // raised but ignored, so a buff or item changes nothing but move speed.
            statsDirty = false;
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Raise(this);
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth;
            maxShield = baseMaxShield;
            damage = baseDamage;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            moveSpeed = baseMoveSpeed * Mathf.Max(0f, 1f + args.moveSpeedMultAdd);
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            HealthComponent health = healthComponent;
            if (health && oldMax > 0f && maxHealth != oldMax) health.health = Mathf.Min(health.health, maxHealth);
        }

        internal void MarkAllStatsDirty() => statsDirty = true;

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (TimedBuff timed in timedBuffs.ToArray())
            {
                timed.timer -= dt;
                if (timed.timer > 0f) continue;
                timedBuffs.Remove(timed);
                SetBuffCount(timed.buffIndex, GetBuffCount(timed.buffIndex) - 1);
            }
            if (statsDirty) RecalculateStats();
        }

        public int GetBuffCount(BuffIndex buffType) => buffType >= 0 && (int)buffType < buffs.Length ? buffs[(int)buffType] : 0;

        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;

        public bool HasBuff(BuffDef buffDef) => buffDef && HasBuff(buffDef.buffIndex);

        /// <summary>Server only, as in the game.</summary>
        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            if (!NetworkServer.active || buffType < 0) return;
            if (buffs.Length < BuffCatalog.buffCount) Array.Resize(ref buffs, BuffCatalog.buffCount);
            if ((int)buffType >= buffs.Length) return;
            newCount = Mathf.Max(0, newCount);
            if (buffs[(int)buffType] == newCount) return;
            buffs[(int)buffType] = newCount;
            if (newCount == 0) timedBuffs.RemoveAll(t => t.buffIndex == buffType);
            statsDirty = true;
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef) SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) - 1);
        }

        /// <summary>A buff that does not stack keeps one timer, raised to the longer duration.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!NetworkServer.active || !buffDef || buffDef.buffIndex < 0) return;
            TimedBuff existing = timedBuffs.FirstOrDefault(t => t.buffIndex == buffDef.buffIndex);
            if (!buffDef.canStack && existing != null)
            {
                existing.timer = Mathf.Max(existing.timer, duration);
                return;
            }
            if (!buffDef.canStack && HasBuff(buffDef)) return;
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) + 1);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        private CharacterBody body;

        /// <summary>Variant chosen per skill slot name, and the skin; what the loadout screen saves.</summary>
        public readonly Dictionary<string, int> skillVariants = new Dictionary<string, int>();
        public uint skinIndex;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        public CharacterBody GetBody() => body;

        private void OnEnable() => InstanceTracker.Add(this);

        private void OnDisable() => InstanceTracker.Remove(this);

        /// <summary>
        /// Instantiates the body (its Awake runs first, as in the game), then ties it to this master:
        /// owner, team, skin and the loadout's skill variants.
        /// </summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation, NetworkConnection owner = null)
        {
            // Unlike the game, the body is only instantiated locally; it is not spawned on the
            // network, so clients never receive it.
            GameObject instance = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            body = instance.GetComponent<CharacterBody>();
            body.master = this;
            body.skinIndex = skinIndex;
            NetworkIdentity identity = instance.GetComponent<NetworkIdentity>();
            if (identity) identity.clientAuthorityOwner = owner;
            TeamComponent team = instance.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            foreach (GenericSkill skill in instance.GetComponents<GenericSkill>())
            {
                if (skill.skillFamily && skillVariants.TryGetValue(skill.skillName, out int variant) && variant < skill.skillFamily.variants.Length)
                {
                    skill.SetBaseSkill(skill.skillFamily.variants[variant].skillDef);
                }
            }
            body.RecalculateStats();
            return body;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }

    public class NetworkUser : MonoBehaviour
    {
        public BodyIndex bodyIndexPreference = BodyIndex.None;
        public CharacterMaster master;
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
    }

    public class InputBankTest : MonoBehaviour
    {
        public ButtonState jump;
        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public Vector3 moveVector;
        public Vector3 aimOrigin;
        private Vector3 aim = Vector3.forward;

        public Vector3 aimDirection
        {
            get => aim;
            set => aim = value.normalized;
        }

        public struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public float turnSpeed = 720f;
        private float yawValue;

        public float yaw => yawValue;

        private void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                float target = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                yawValue = Mathf.MoveTowards(yawValue, yawValue + Mathf.DeltaAngle(yawValue, target), turnSpeed * Time.deltaTime);
            }
            if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yawValue, 0f);
        }
    }

    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int antiGravityNeutralizerCount;
        public int channeledAntiGravityGranterCount;

        public bool CheckShouldUseGravity() =>
            antiGravityNeutralizerCount > 0 || environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0;
    }

    /// <summary>
    /// Moves the body: gravity, forces, walking toward the move direction (weaker in the air by air
    /// control) and the ground found below it by a ray against the world.
    /// </summary>
    [DefaultExecutionOrder(50)]
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float airControl = 0.25f;
        public float mass = 100f;
        [SerializeField] private CharacterGravityParameters gravity;
        private bool grounded;
        private bool airControlDisabled;
        internal int jumpCount;

        public CharacterGravityParameters gravityParameters
        {
            get => gravity;
            set => gravity = value;
        }

        public bool isGrounded => grounded;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        private float HalfHeight
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? capsule.height * 0.5f * Mathf.Abs(transform.lossyScale.y) : 0.9f;
            }
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            Vector3 change = force / mass;
            if (grounded && !alwaysApply && change.y < 6f) change.y = 0f;
            if (change.y > 0f) Unground();
            velocity += change;
            if (disableAirControlUntilCollision) airControlDisabled = true;
        }

        private void Unground()
        {
            grounded = false;
            KinematicCharacterMotor motor = Motor;
            if (motor) motor.ForceUnground(0.1f);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            float speed = body ? body.moveSpeed : 7f;
            float acceleration = (body ? body.acceleration : 80f) * (grounded ? 1f : airControlDisabled ? 0f : airControl);
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 target = new Vector3(moveDirection.x, 0f, moveDirection.z);
            if (target.sqrMagnitude > 1f) target.Normalize();
            flat = Vector3.MoveTowards(flat, target * speed, acceleration * dt);
            velocity.x = flat.x;
            velocity.z = flat.z;
            if (!grounded && gravity.CheckShouldUseGravity()) velocity += Physics.gravity * dt;
            transform.position += velocity * dt;

            KinematicCharacterMotor motor = Motor;
            bool mayGround = (!motor || Time.time >= motor.ungroundedUntil) && velocity.y <= 0f;
            float half = HalfHeight;
            Vector3 origin = transform.position + Vector3.up * half;
            if (mayGround && Physics.Raycast(origin, Vector3.down, out RaycastHit hit, half * 2f + 0.05f, LayerIndex.world.mask))
            {
                transform.position = new Vector3(transform.position.x, hit.point.y + half, transform.position.z);
                velocity.y = 0f;
                if (!grounded) jumpCount = 0;
                grounded = true;
                airControlDisabled = false;
            }
            else
            {
                grounded = false;
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public enum VisibilityLevel
    {
        Invisible,
        Cloaked,
        Revealed,
        Visible
    }

    [Serializable]
    public class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public T directRef;
    }

    public class CharacterModel : MonoBehaviour
    {
        public static Material energyShieldMaterial;

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public LightInfo[] baseLightInfos = Array.Empty<LightInfo>();
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public VisibilityLevel visibility = VisibilityLevel.Visible;
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();

        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public bool ignoreOverlays;
        }

        [Serializable]
        public struct LightInfo
        {
        }

        /// <summary>Renderers wear their default materials, and hide while something asks the model to.</summary>
        private void LateUpdate()
        {
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (!info.renderer) continue;
                info.renderer.sharedMaterial = info.defaultMaterial;
                if (invisibilityCount > 0) info.renderer.enabled = false;
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public AssetOrDirectReference<RuntimeAnimatorController> animatorControllerRef = new AssetOrDirectReference<RuntimeAnimatorController>();
        public AssetOrDirectReference<Avatar> avatarRef = new AssetOrDirectReference<Avatar>();
        public int currentSkinIndex = -1;

        private void Start()
        {
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();

        [Serializable]
        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }
    }

    /// <summary>
    /// A skin names renderers and objects of the model it was made on; applied to a copy of that
    /// model, each is found again by its path below the skin's root object.
    /// </summary>
    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;

        private string PathOf(Transform t)
        {
            List<string> parts = new List<string>();
            for (; t != null && (!rootObject || t != rootObject.transform); t = t.parent) parts.Insert(0, t.name);
            return string.Join("/", parts);
        }

        private T Find<T>(GameObject model, Component original) where T : Component
        {
            if (!original) return null;
            string path = PathOf(original.transform);
            Transform found = path.Length == 0 ? model.transform : model.transform.Find(path);
            return found ? found.GetComponent<T>() : null;
        }

        public void Apply(GameObject modelObject)
        {
            if (!skinDefParams) return;
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            if (model)
            {
                model.baseRendererInfos = skinDefParams.rendererInfos.Select(info => new CharacterModel.RendererInfo
                {
                    renderer = Find<Renderer>(modelObject, info.renderer),
                    defaultMaterial = info.defaultMaterial,
                    ignoreOverlays = info.ignoreOverlays
                }).ToArray();
            }
            foreach (SkinDefParams.MeshReplacement replacement in skinDefParams.meshReplacements)
            {
                SkinnedMeshRenderer renderer = Find<SkinnedMeshRenderer>(modelObject, replacement.renderer);
                if (renderer) renderer.sharedMesh = replacement.mesh;
            }
            foreach (SkinDefParams.GameObjectActivation activation in skinDefParams.gameObjectActivations)
            {
                Transform target = activation.gameObject ? Find<Transform>(modelObject, activation.gameObject.transform) : null;
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public void AddChild(string childName, Transform transform)
        {
            Array.Resize(ref transformPairs, transformPairs.Length + 1);
            transformPairs[transformPairs.Length - 1] = new NameTransformPair { name = childName, transform = transform };
        }

        public Transform FindChild(string childName)
        {
            foreach (NameTransformPair pair in transformPairs)
            {
                if (pair.name == childName) return pair.transform;
            }
            return null;
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        /// <summary>The death machine enters the death state; the others fall idle.</summary>
        public void OnDeath()
        {
            if (deathStateMachine) deathStateMachine.SetState(EntityStateCatalog.InstantiateState(deathState));
            foreach (EntityStateMachine machine in idleStateMachine)
            {
                if (machine) machine.SetState(new Idle());
            }
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        public void SetStun(float duration) => On.RoR2.SetStateOnHurt.RunStun(this, duration, (self, d) => self.Enter(new StunState { duration = d }));

        public void SetFrozen(float duration) => On.RoR2.SetStateOnHurt.RunFrozen(this, duration, (self, d) => self.Enter(new FrozenState { duration = d }));

        private void Enter(EntityState state)
        {
            HealthComponent health = GetComponent<HealthComponent>();
            if (!targetStateMachine || health && !health.alive) return;
            targetStateMachine.SetInterruptState(state, InterruptPriority.Stun);
            foreach (EntityStateMachine machine in idleStateMachine)
            {
                if (machine) machine.SetInterruptState(new Idle(), InterruptPriority.Stun);
            }
        }

        public static void SetStunOnObject(GameObject target, float duration)
        {
            SetStateOnHurt hurt = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (hurt) hurt.SetStun(duration);
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public UnlockableDef unlockableDef;
        public string cachedName;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class CharacterSelectSurvivorPreviewDisplayController : MonoBehaviour
    {
        public GameObject bodyPrefab;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    [Serializable]
    public struct CharacterCameraParamsData
    {
        public Vector3 idealLocalCameraPos;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class TemporaryOverlayInstance
    {
        public GameObject owner;
        public float duration = 1f;
        public AnimationCurve alphaCurve;
        public bool animateShaderAlpha;
        public bool destroyComponentOnEnd;
        public bool destroyObjectOnEnd;
        public Material originalMaterial;
        public Material materialInstance;
        public CharacterModel inspectorCharacterModel;
        public bool transmit = true;
        internal float stopwatch;
        internal bool started;
        internal bool removed;

        /// <summary>Makes the overlay's own material and puts it on the model; runs once.</summary>
        public void Start()
        {
            if (started || removed) return;
            started = true;
            if (originalMaterial) materialInstance = new Material(originalMaterial);
            if (inspectorCharacterModel) inspectorCharacterModel.temporaryOverlays.Add(this);
        }

        internal void Tick(float dt)
        {
            stopwatch += dt;
            if (animateShaderAlpha && materialInstance && alphaCurve != null)
            {
                materialInstance.SetFloat("_ExternalAlpha", alphaCurve.Evaluate(duration > 0f ? stopwatch / duration : 1f));
            }
            if (stopwatch < duration) return;
            if (destroyObjectOnEnd && owner) UnityEngine.Object.Destroy(owner);
            Destroy();
        }

        public void Destroy()
        {
            if (removed) return;
            removed = true;
            if (inspectorCharacterModel) inspectorCharacterModel.temporaryOverlays.Remove(this);
            TemporaryOverlayManager.overlays.Remove(this);
        }
    }

    /// <summary>Overlays not started by their owner start on the next step, as a component's Start would.</summary>
    public static class TemporaryOverlayManager
    {
        internal static readonly List<TemporaryOverlayInstance> overlays = new List<TemporaryOverlayInstance>();

        public static TemporaryOverlayInstance AddOverlay(GameObject owner)
        {
            TemporaryOverlayInstance overlay = new TemporaryOverlayInstance { owner = owner };
            overlays.Add(overlay);
            return overlay;
        }

        internal static void Step(float dt)
        {
            foreach (TemporaryOverlayInstance overlay in overlays.ToArray())
            {
                overlay.Start();
                overlay.Tick(dt);
            }
        }
    }

    public class EffectDef
    {
        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public GameObject prefab;
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public VFXPriority vfxPriority;

        public enum VFXPriority
        {
            Low,
            Medium,
            Always
        }
    }

    public static class EffectManager
    {
        /// <summary>Every effect spawned: the prefab and its data.</summary>
        public static readonly List<KeyValuePair<GameObject, EffectData>> spawned = new List<KeyValuePair<GameObject, EffectData>>();

        /// <summary>
        /// Unlike the game, the transmit argument is ignored and the effect is neither sent to
        /// clients nor looked up in an effect catalog; the prefab is instantiated directly at the
        /// origin.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            spawned.Add(new KeyValuePair<GameObject, EffectData>(effectPrefab, effectData));
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, Quaternion.identity);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component && component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
            // This stub destroys the instance after two seconds unless the prefab has its own
            // DestroyOnTimer; the game leaves an effect's lifetime to the effect's own components.
            if (!effect.GetComponent<DestroyOnTimer>()) UnityEngine.Object.Destroy(effect, 2f);
        }
    }

    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkIdentity.Find(networkInstanceId);

        public static bool HasEffectiveAuthority(GameObject gameObject)
        {
            NetworkIdentity identity = gameObject ? gameObject.GetComponent<NetworkIdentity>() : null;
            return identity ? identity.hasAuthority : NetworkServer.active;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;

        /// <summary>The nearest hit along the ray that is not part of the body itself.</summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (RaycastHit hit in Physics.CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction))
            {
                HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                GameObject owner = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : hit.collider.transform.root.gameObject;
                if (bodyObject && owner == bodyObject) continue;
                hitInfo = hit;
                return true;
            }
            hitInfo = default;
            return false;
        }
    }

    public static class PauseManager
    {
        public static bool isPaused { get; set; }
    }

    public static class InstanceTracker
    {
        private static class Instances<T> where T : MonoBehaviour
        {
            public static readonly List<T> list = new List<T>();
        }

        public static void Add<T>(T instance) where T : MonoBehaviour => Instances<T>.list.Add(instance);

        public static void Remove<T>(T instance) where T : MonoBehaviour => Instances<T>.list.Remove(instance);

        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => Instances<T>.list;
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>
    /// Keeps a target: while attention lasts it keeps the one it has, otherwise it takes the nearest
    /// living enemy. It aims its body at the target and fires the primary skill.
    /// </summary>
    public class BaseAI : MonoBehaviour
    {
        public Target currentEnemy = new Target();
        public float enemyAttention;

        public CharacterBody body => GetComponent<CharacterMaster>() ? GetComponent<CharacterMaster>().GetBody() : null;

        public class Target
        {
            public GameObject gameObject;
        }

        private void OnEnable() => InstanceTracker.Add(this);

        private void OnDisable() => InstanceTracker.Remove(this);

        private void FixedUpdate()
        {
            CharacterBody self = body;
            if (!self || !self.healthComponent || !self.healthComponent.alive) return;
            enemyAttention -= Time.fixedDeltaTime;
            HealthComponent targetHealth = currentEnemy.gameObject ? currentEnemy.gameObject.GetComponent<HealthComponent>() : null;
            if (enemyAttention <= 0f || !targetHealth || !targetHealth.alive) currentEnemy.gameObject = FindNearestEnemy(self);
            InputBankTest input = self.inputBank;
            if (!input || !self.hasEffectiveAuthority) return;
            CharacterBody target = currentEnemy.gameObject ? currentEnemy.gameObject.GetComponent<CharacterBody>() : null;
            input.aimOrigin = self.corePosition;
            if (target) input.aimDirection = target.corePosition - self.corePosition;
            // Unlike the game, which picks a skill and movement from the master's AI skill
            // drivers, this stub only holds the primary skill down while a target is within 40
            // units and never moves the body.
            input.skill1.PushState(target && (target.corePosition - self.corePosition).magnitude < 40f);
        }

        private static GameObject FindNearestEnemy(CharacterBody self)
        {
            GameObject best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (CharacterMaster master in InstanceTracker.GetInstancesList<CharacterMaster>())
            {
                CharacterBody other = master.GetBody();
                if (!other || other == self || !other.healthComponent || !other.healthComponent.alive) continue;
                if (TeamComponent.GetObjectTeam(other.gameObject) == TeamComponent.GetObjectTeam(self.gameObject)) continue;
                float distance = (other.corePosition - self.corePosition).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = other.gameObject;
                }
            }
            return best;
        }
    }
}
