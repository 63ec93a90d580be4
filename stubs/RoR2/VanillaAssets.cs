// Stand-in for the game's own assets (RoR2): the vanilla prefabs and definitions the plug-in loads or
// clones, built with the components the plug-in reads. Placeholder geometry, no art.
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    internal static class VanillaAssets
    {
        internal static readonly Dictionary<string, UnityEngine.Object> resources = new Dictionary<string, UnityEngine.Object>();
        private static bool built;
        private static ItemDef feather;
        private static ItemDef rechargeableJump;
        private static ItemDef magazineVoid;
        private static ItemDef strengthenBurn;
        private static BuffDef armorBoost;
        private static BuffDef malignantAttraction;
        private static GameObject commandoBody;
        private static GameObject commandoMaster;

        /// <summary>Placed under its parent before its components are added, so none of them wakes.</summary>
        private static GameObject Make(string name, Transform parent, Type[] components)
        {
            GameObject go = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform)) go.AddComponent(type);
            }
            return go;
        }

        private static GameObject Asset(string name, params Type[] components) => Make(name, Engine.PrefabRoot, components);

        private static GameObject Child(GameObject parent, string name, params Type[] components) => Make(name, parent.transform, components);

        private static T Def<T>(string name) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            return def;
        }

        private static Sprite Icon(string name)
        {
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name };
            return Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f);
        }

        internal static void Ensure()
        {
            if (built) return;
            built = true;
            Material shield = new Material(Shader.Find("Hopoo Games/FX/Cloud Remap")) { name = "matEnergyShield" };
            CharacterModel.energyShieldMaterial = shield;
            resources["Materials/matShatteredGlass"] = new Material(Shader.Find("Hopoo Games/FX/Cloud Remap")) { name = "matShatteredGlass" };
            resources["Textures/MiscIcons/texEditIcon"] = Icon("texEditIcon");
            resources["Prefabs/Crosshair/StandardCrosshair"] = Asset("StandardCrosshair", typeof(RectTransform));
            resources["Prefabs/NetworkedObjects/SurvivorPod"] = Asset("SurvivorPod", typeof(NetworkIdentity));
            commandoBody = CommandoBody();
            resources["Prefabs/CharacterBodies/CommandoBody"] = commandoBody;
            commandoMaster = Asset("CommandoMonsterMaster", typeof(NetworkIdentity), typeof(CharacterMaster), typeof(Inventory), typeof(BaseAI));
            commandoMaster.GetComponent<CharacterMaster>().bodyPrefab = commandoBody;
            resources["Prefabs/CharacterMasters/CommandoMonsterMaster"] = commandoMaster;
            resources["Prefabs/UI/Loadout/Row"] = Row();
            resources["Prefabs/UI/Loadout/LoadoutButton"] = Button("LoadoutButton", typeof(HGButton), false);
            Addressables.catalog["RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab"] = ToolbotProjectile();
            Addressables.catalog["RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"] = Asset("OmniExplosionVFXQuick", typeof(EffectComponent), typeof(DestroyOnTimer), typeof(VFXAttributes));
            ((GameObject)Addressables.catalog["RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"]).GetComponent<EffectComponent>().applyScale = true;
            Addressables.catalog["RoR2/Base/Commando/CommandoDisplay.prefab"] = CommandoDisplay();
            Addressables.catalog[RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_UI.NakedButton_prefab] = Button("NakedButton", typeof(MPButton), true);
            Addressables.catalog[RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_UI.texUIPopupRect_png_texUIPopupRect_] = Icon("texUIPopupRect");
            feather = Def<ItemDef>("Feather");
            rechargeableJump = Def<ItemDef>("RechargeableJump");
            magazineVoid = Def<ItemDef>("EquipmentMagazineVoid");
            strengthenBurn = Def<ItemDef>("StrengthenBurn");
            armorBoost = Def<BuffDef>("bdArmorBoost");
            armorBoost.buffColor = new Color(0.8f, 0.7f, 0.4f);
            armorBoost.iconSprite = Icon("texBuffGenericShield");
            malignantAttraction = Def<BuffDef>("bdMalignantAttraction");
            malignantAttraction.buffColor = new Color(0.6f, 0.2f, 0.8f);
        }

        /// <summary>The game's own content, collected before any mod's.</summary>
        internal static ContentPack ContentPack()
        {
            Ensure();
            // The pack holds only one body, one master, four items, two buffs and four entity
            // state types. The game's base content lists every survivor, monster, item and buff it
            // ships with.
            ContentPack pack = new ContentPack { identifier = "RoR2.BaseContent" };
            pack.bodyPrefabs.Add(new[] { commandoBody });
            pack.masterPrefabs.Add(new[] { commandoMaster });
            pack.itemDefs.Add(new[] { feather, rechargeableJump, magazineVoid, strengthenBurn });
            pack.buffDefs.Add(new[] { armorBoost, malignantAttraction });
            pack.entityStateTypes.Add(new[] { typeof(GenericCharacterMain), typeof(GenericCharacterDeath), typeof(SpawnTeleporterState), typeof(Idle) });
            return pack;
        }

        /// <summary>Once the catalogs are built, the content statics point at the game's definitions.</summary>
        internal static void Publish()
        {
            // These six content fields are the only ones this method assigns. The game assigns
            // every field of RoR2Content, DLC1Content and DLC4Content once its catalogs are ready.
            RoR2Content.Items.Feather = feather;
            RoR2Content.Buffs.ArmorBoost = armorBoost;
            DLC1Content.Items.EquipmentMagazineVoid = magazineVoid;
            DLC1Content.Items.StrengthenBurn = strengthenBurn;
            DLC4Content.Items.RechargeableJump = rechargeableJump;
            DLC4Content.Buffs.MalignantAttraction = malignantAttraction;
        }

        private static RuntimeAnimatorController Controller() => new RuntimeAnimatorController
        {
            name = "animCommando",
            layerNames = new[] { "Body", "Gesture, Override", "FullBody, Override" },
            defaultStates = new[] { "Idle", "BufferEmpty", "BufferEmpty" }
        };

        /// <summary>A body whose root is the centre of its 1.82 m capsule, with its model and hurt box below.</summary>
        private static GameObject CommandoBody()
        {
            GameObject body = Asset("CommandoBody", typeof(NetworkIdentity), typeof(CharacterBody), typeof(CharacterMotor), typeof(KinematicCharacterMotor),
                typeof(CapsuleCollider), typeof(InputBankTest), typeof(CharacterDirection), typeof(ModelLocator), typeof(HealthComponent), typeof(TeamComponent),
                typeof(SkillLocator), typeof(NetworkStateMachine), typeof(CharacterDeathBehavior), typeof(SetStateOnHurt), typeof(CameraTargetParams), typeof(EquipmentSlot));
            CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
            capsule.height = 1.82f;
            capsule.radius = 0.5f;
            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.portraitIcon = Icon("texCommandoIcon").texture;

            GameObject modelBase = Child(body, "ModelBase");
            modelBase.transform.localPosition = new Vector3(0f, -0.91f, 0f);
            GameObject model = Child(modelBase, "mdlCommandoDualies", typeof(CharacterModel), typeof(Animator), typeof(ChildLocator), typeof(HurtBoxGroup));
            model.GetComponent<Animator>().runtimeAnimatorController = Controller();
            GameObject mesh = Child(model, "CommandoMesh", typeof(SkinnedMeshRenderer));
            SkinnedMeshRenderer renderer = mesh.GetComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = "meshCommando", bounds = new Bounds(new Vector3(0f, 0.91f, 0f), new Vector3(0.8f, 1.82f, 0.6f)) };
            renderer.sharedMaterial = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matCommando" };
            GameObject hurtBoxObject = Child(model, "HurtBox", typeof(CapsuleCollider), typeof(HurtBox));
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBoxObject.transform.localPosition = new Vector3(0f, 0.91f, 0f);
            CapsuleCollider hurtCapsule = hurtBoxObject.GetComponent<CapsuleCollider>();
            hurtCapsule.height = 1.82f;
            hurtCapsule.radius = 0.5f;
            HurtBox hurtBox = hurtBoxObject.GetComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            hurtBox.hurtBoxGroup = group;
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial } };

            ModelLocator locator = body.GetComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;
            body.GetComponent<CharacterDirection>().targetTransform = modelBase.transform;

            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            body.GetComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = body.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = body.GetComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };

            SkillLocator skills = body.GetComponent<SkillLocator>();
            GenericSkill[] slots = new GenericSkill[4];
            string[] names = { "Primary", "Secondary", "Utility", "Special" };
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = body.AddComponent<GenericSkill>();
                slots[i].skillName = names[i];
                // Each family is a freshly created SkillFamily with nothing assigned. The game's
                // Commando families list that survivor's skills.
                slots[i]._skillFamily = Def<SkillFamily>("Commando" + names[i] + "Family");
            }
            skills.primary = slots[0];
            skills.secondary = slots[1];
            skills.utility = slots[2];
            skills.special = slots[3];
            return body;
        }

        private static GameObject CommandoDisplay()
        {
            GameObject display = Asset("CommandoDisplay", typeof(CharacterSelectSurvivorPreviewDisplayController));
            GameObject model = Child(display, "mdlCommandoDualies", typeof(CharacterModel), typeof(Animator));
            model.GetComponent<Animator>().runtimeAnimatorController = Controller();
            GameObject mesh = Child(model, "CommandoMesh", typeof(SkinnedMeshRenderer));
            mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "meshCommando" };
            return display;
        }

        private static GameObject ToolbotProjectile()
        {
            GameObject projectile = Asset("ToolbotGrenadeLauncherProjectile", typeof(NetworkIdentity), typeof(TeamFilter), typeof(ProjectileController),
                typeof(ProjectileDamage), typeof(ProjectileSimple), typeof(ProjectileImpactExplosion), typeof(Rigidbody), typeof(SphereCollider));
            projectile.layer = LayerIndex.projectile.intVal;
            projectile.GetComponent<Rigidbody>().useGravity = false;
            projectile.GetComponent<SphereCollider>().radius = 0.3f;
            projectile.GetComponent<ProjectileController>().ghostPrefab = Asset("ToolbotGrenadeGhost", typeof(ProjectileGhostController));
            ProjectileImpactExplosion explosion = projectile.GetComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 4f;
            explosion.explosionEffect = null;
            return projectile;
        }

        private static GameObject Row()
        {
            GameObject row = Asset("Row", typeof(RectTransform));
            GameObject label = Child(row, "SlotLabel", typeof(RectTransform), typeof(HGTextMeshProUGUI), typeof(LanguageTextMeshController), typeof(ContentSizeFitter));
            label.GetComponent<LanguageTextMeshController>().token = "LOADOUT_SKILL_PRIMARY";
            GameObject container = Child(row, "ButtonContainer", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            Child(container, "LoadoutButton", typeof(RectTransform), typeof(Image), typeof(HGButton));
            GameObject highlight = Child(row, "ButtonSelectionHighlight, Checkbox", typeof(RectTransform));
            Child(highlight, "Highlight", typeof(RectTransform), typeof(Image)).GetComponent<Image>().sprite = Icon("texUIHighlightBoxOutline");
            return row;
        }

        private static GameObject Button(string name, Type buttonType, bool withText)
        {
            GameObject button = Asset(name, typeof(RectTransform), typeof(Image), buttonType, typeof(LayoutElement));
            ((Selectable)button.GetComponent(buttonType)).targetGraphic = button.GetComponent<Image>();
            if (withText)
            {
                GameObject text = Child(button, "ButtonText", typeof(RectTransform), typeof(HGTextMeshProUGUI), typeof(LanguageTextMeshController));
                text.GetComponent<LanguageTextMeshController>().token = "OPTION_BUTTON";
            }
            return button;
        }
    }
}
