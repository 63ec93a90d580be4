/*
 * Builds and registers a Risk of Rain 2 survivor. Initialize registers language text and entity
 * states, then loads an asset bundle. It then builds the body prefab either from the bundle model
 * or as a Commando clone, attaches gameplay components and sets up state machines and skills.
 * After that it links the Rocket Launcher to the Salvo barrage override, builds the
 * character-select display and a monster master, and finally registers a SurvivorDef. The steps
 * share instance fields (bodyPrefab, prefabCharacterModel, assetBundle, modelPrefab and the
 * SkillDef fields) that early steps write and later steps read, so the call order in Initialize
 * matters. Skins for body and display are built by the same helpers, which match
 * SkinnedMeshRenderers by GameObject name. Missing optional assets fall back to Commando assets or
 * to one skin, while a model lacking the needed renderers throws.
 */
using BepInEx.Configuration;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using EntityStates;
using DrogozSurvivor.Modules;
using DrogozSurvivor.Modules.Characters;
using DrogozSurvivor.SkillStates;
using DrogozSurvivor.Components;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Language = DrogozSurvivor.Modules.Language;

namespace DrogozSurvivor.Survivors.Drogoz
{
    /// <summary>
    /// Holds one survivor's prefabs and definitions; Initialize fills the fields below in a fixed
    /// order, and most of them are null until the step that writes them has run.
    /// </summary>
    public class DrogozSurvivor
    {
        /// <summary>
        /// Multiplier applied to the model transform's local scale in CreateModelBody before
        /// grounding and hurtbox sizing, so both of those work from the enlarged model.
        /// </summary>
        public const float ModelScale = 2.0f;

        /// <summary>
        /// Used both as the body prefab's name and as the GameObject name of the main body
        /// SkinnedMeshRenderer that FindRenderer and SetupModelAttachments look for.
        /// </summary>
        public const string BodyName = "DrogozBody";
        /// <summary>
        /// Asset name looked up in the bundle for a ready-made display, and also the name given to
        /// a display that is built or cloned instead.
        /// </summary>
        public const string DisplayName = "DrogozDisplay";
        public const string TokenPrefix = "PERSONAL_DROGOZ_";

        /// <summary>
        /// Assigned at the very start of Initialize, so it stays null until then; afterwards it
        /// points at the object whose SkillDef fields are being filled.
        /// </summary>
        public static DrogozSurvivor instance;

        /// <summary>
        /// Written by CreateModelBody or CreatePlaceholderBody; every later step in Initialize adds
        /// to or reads from this prefab.
        /// </summary>
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public SurvivorDef survivorDef;
        public CharacterBody prefabCharacterBody;
        public CharacterModel prefabCharacterModel;

        /// <summary>
        /// May be null when loading fails; every asset lookup below tests it first and falls back
        /// to a null result.
        /// </summary>
        public AssetBundle assetBundle;
        public GameObject modelPrefab;
        /// <summary>
        /// Child of displayPrefab that SetupDisplayModel scales, skins and grounds; when it is null
        /// SetupDisplayModel works on displayPrefab itself.
        /// </summary>
        private GameObject displayModelRoot;
        /// <summary>
        /// These SkillDef fields are filled by InitializeSkills; SetupSkillTransformation reads
        /// RocketLauncherDef and SalvoBarrageDef, so it must run afterwards.
        /// </summary>
        public SkillDef RocketLauncherDef;
        public SkillDef FireSpitDef;
        public SkillDef ThrustDef;
        public SkillDef SalvoDef;
        public SkillDef SalvoBarrageDef;
        public SkillDef DragonPunchDef;
        public SkillDef DragonPunchCancelDef;
        public SkillDef CombustibleDef;
        public SkillDef FusilladeDef;
        public SkillDef WyrmJetsDef;
        public SkillDef ReignOfTerrorDef;

        /// <summary>
        /// Runs the whole build once in dependency order. Text and states come first, then the
        /// body, whose prefab every later step writes into. Components and skills must exist before
        /// SetupSkillTransformation links RocketLauncherDef to SalvoBarrageDef. CreateDisplay reads
        /// the body's skins, and RegisterSurvivor needs both finished prefabs. If the bundle or its
        /// mdlDrogoz asset cannot be loaded, a Commando clone stands in for the body.
        /// </summary>
        public void Initialize()
        {
            instance = this;
            RegisterLanguage();
            RegisterStates();
            assetBundle = Asset.LoadAssetBundle("drogozassetbundle");
            // The conditional keeps a null bundle from being dereferenced; modelPrefab then
            // decides which body path runs and is read again by CreateDisplay.
            modelPrefab = assetBundle ? assetBundle.LoadAsset<GameObject>("mdlDrogoz") : null;
            if (modelPrefab)
            {
                CreateModelBody();
            }
            else
            {
                CreatePlaceholderBody();
            }

            SetupBooster();
            InitializeEntityStateMachines();
            InitializeSkills();
            SetupSkillTransformation();
            CreateDisplay();
            InitializeCharacterMaster();
            RegisterSurvivor();
        }

        /// <summary>
        /// Builds every display string once from DrogozConfig values as they are at this moment, so
        /// a config change later is not reflected until these strings are built again. Config
        /// fractions go through Percent and plain values through Number, so they show as short
        /// readable text.
        /// </summary>
        private void RegisterLanguage()
        {
            Language.Add("PERSONAL_DROGOZ_NAME", "Drogoz");
            Language.Add("PERSONAL_DROGOZ_SUBTITLE", "Dragon Rocketman");

            Language.Add("PERSONAL_DROGOZ_DESCRIPTION",
                "Drogoz is an agile survivor capable of flying and dealing high damage. " +
                "He excels at fighting large groups of enemies due to his abundance of area-of-effect attacks, although his aerial playstyle leaves him more exposed and vulnerable to incoming damage, making him an easier target for enemies to track and hit." +
                "<style=cSub>\r\n\r\n" +
                "< ! > Booster is a pair of crystal-fueled mechanical wings that allow Drogoz to fly and maneuver through the air while retaining his momentum.\r\n\r\n" +
                "< ! > Rocket Launcher fires high-damage explosive projectiles that can also be used to propel yourself through the air using their blast. " +
                "It is more ammo-limited in the sense that it only reloads after emptying the entire magazine.\r\n\r\n" +
                "< ! > Fire Spit launches a glob of draconic mucus that debuffs enemies hit, causing them to take increased damage. Alternatively, it can be detonated by shooting it with an explosive projectile, dealing damage in a large area.\r\n\r\n" +
                "< ! > Thrust activates a set of jets that propel Drogoz upwards and forwards, providing a powerful burst of vertical and horizontal momentum.\r\n\r\n" +
                "< ! > Salvo loads your entire magazine into a single payload of rockets that are rapidly fired, dealing high burst damage over an area. " +
                "Salvo deals additional damage to barriers and shields and, just like Rocket Launcher, can be used to propel yourself using its explosions, allowing you to achieve exceptionally high speeds.");

            Language.Add("PERSONAL_DROGOZ_OUTRO_FLAVOR", "The dragon takes flight.");
            Language.Add("PERSONAL_DROGOZ_OUTRO_FAILURE", "The dragon falls.");
            Language.Add("PERSONAL_DROGOZ_SKIN_DEFAULT", "Default");
            Language.Add("PERSONAL_DROGOZ_SKIN_TERRORMORPH", "Terrormorph");
            Language.Add("PERSONAL_DROGOZ_PASSIVE_NAME", "Booster");
            Language.Add("PERSONAL_DROGOZ_EASY_TARGET", "Easy Target");
            Language.Add("PERSONAL_DROGOZ_SITTING_DUCK", "Sitting Duck");
            const string easyTargetDefinition =
                "<style=cKeywordName>Easy Target</style><style=cSub>While airborne, enemies are more likely to target you.</style>";
            Language.Add("PERSONAL_DROGOZ_KEYWORD_EASY_TARGET",
                easyTargetDefinition);
            Language.Add("PERSONAL_DROGOZ_KEYWORD_SITTING_DUCK",
                "<style=cKeywordName>Sitting Duck</style><style=cSub>Enemies strongly prefer to attack you while you channel Dragon Punch.</style>");
            Language.Add("PERSONAL_DROGOZ_KEYWORD_IRONCLAD",
                "<style=cKeywordName>Ironclad</style><style=cSub>Immune to crowd control effects.</style>");
            // The refill delay goes through Number, so a value of 3 reads "3 seconds" and 1.5
            // reads "1.5 seconds".
            Language.Add("PERSONAL_DROGOZ_PASSIVE_DESCRIPTION",
                "<style=cIsDamage>Easy Target</style>. Hold jump in the air to fly. Booster uses fuel. Fuel refills after " +
                Number(DrogozConfig.BoosterFuelRefillDelay.Value) + " seconds from the last use.");

            Language.Add("PERSONAL_DROGOZ_PRIMARY_NAME", "Rocket Launcher");
            // RocketDamage is a fraction, so 2.5 shows as "250% damage"; RocketMaxStock is an int
            // and is concatenated as is, without Number.
            Language.Add("PERSONAL_DROGOZ_PRIMARY_DESCRIPTION",
                "<style=cIsUtility>Agile</style>. Fire a rocket for <style=cIsDamage>" + Percent(DrogozConfig.RocketDamage.Value) +
                " damage</style>. Attack speed improves fire rate and reload speed. Hold up to " +
                DrogozConfig.RocketMaxStock.Value + ".");

            Language.Add("PERSONAL_DROGOZ_SECONDARY_NAME", "Fire Spit");
            Language.Add("PERSONAL_DROGOZ_SECONDARY_DESCRIPTION",
                "<style=cIsUtility>Agile</style>. Spit a flammable orb for <style=cIsDamage>" +
                Percent(DrogozConfig.FireSpitDirectDamage.Value) + " damage</style>. Direct hits apply <style=cIsHealth>Draconic Brand</style> for " +
                Number(DrogozConfig.MarkDuration.Value) + " seconds, causing enemies to take <style=cIsDamage>" +
                Percent(DrogozConfig.MarkDamageBonus.Value) + " more damage</style> from all sources. Shoot the orb to detonate it for <style=cIsDamage>" +
                Percent(DrogozConfig.FireSpitDetonationDamage.Value) + " damage</style>.");
            Language.Add("PERSONAL_DROGOZ_DRACONIC_BRAND", "Draconic Brand");
            Language.Add("PERSONAL_DROGOZ_KEYWORD_DRACONIC_BRAND",
                "<style=cKeywordName>Draconic Brand</style><style=cSub>Enemies hit by Fire Spit take <style=cIsDamage>" +
                Percent(DrogozConfig.MarkDamageBonus.Value) + " more damage</style> from all sources for <style=cIsUtility>" +
                Number(DrogozConfig.MarkDuration.Value) + " seconds</style>.</style>");

            Language.Add("PERSONAL_DROGOZ_AFTERBURNER", "Afterburner");
            Language.Add("PERSONAL_DROGOZ_THRUST_PLATING", "Thrust Plating");
            Language.Add("PERSONAL_DROGOZ_IRONCLAD", "Ironclad");
            Language.Add("PERSONAL_DROGOZ_KEYWORD_AFTERBURNER",
                "<style=cKeywordName>Afterburner</style><style=cSub>Move <style=cIsUtility>" +
                Percent(DrogozConfig.ThrustMoveSpeedBonus.Value) + " faster</style> and use <style=cIsUtility>" +
                Percent(DrogozConfig.ThrustFuelEfficiencyReduction.Value) + " less Booster fuel</style> for <style=cIsUtility>" +
                Number(DrogozConfig.ThrustFuelEfficiencyDuration.Value) + " seconds</style>.</style>");
            Language.Add("PERSONAL_DROGOZ_UTILITY_NAME", "Thrust");
            Language.Add("PERSONAL_DROGOZ_UTILITY_DESCRIPTION",
                "<style=cIsUtility>Agile</style>. Launch into the air, granting <style=cIsUtility>Afterburner</style>. Hitting enemies with Fire Spit detonation reduces its cooldown by " +
                Number(DrogozConfig.ThrustRefundPerEnemy.Value) + "s each.");

            Language.Add("PERSONAL_DROGOZ_SPECIAL_NAME", "Salvo");
            // The per-hit refund and its cap are read from DrogozCards rather than from
            // DrogozConfig entries; the same two values appear again in the barrage description
            // below.
            Language.Add("PERSONAL_DROGOZ_SPECIAL_DESCRIPTION",
                "Arm all loaded rockets over 1 second. Press Primary to fire them in a rapid barrage for <style=cIsDamage>" +
                Percent(DrogozConfig.SalvoDamage.Value) + " damage</style> each. " +
                "Salvo deals " + Percent(DrogozConfig.SalvoShieldBonus.Value) + " extra damage to shields and barriers. " +
                "Every Salvo hit reduces cooldown by " + Number(DrogozCards.SalvoBaseRefundPerHit) + "s, capped at " + Number(DrogozCards.SalvoBaseRefundCap) + "s per barrage.");
            Language.Add("PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_NAME", "Dragon Punch");
            Language.Add("PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_DESCRIPTION",
                "Channel for " + Number(DrogozConfig.DragonPunchChannel.Value) +
                " seconds, then jet through the air and hunt an enemy for <style=cIsDamage>" +
                Percent(DrogozConfig.DragonPunchDamage.Value) + " base damage</style>. " +
                "<style=cIsDamage>Executes</style> enemies below <style=cIsHealth>" +
                Percent(DrogozConfig.DragonPunchExecuteThreshold.Value) +
                " health</style>. Grants <style=cIsUtility>Ironclad</style>. After channeling, you can cancel. Cancel or timeout refunds <style=cIsUtility>" +
                Percent(DrogozConfig.DragonPunchRefund.Value) + " cooldown</style>.");
            Language.Add("PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_CANCEL_DESCRIPTION",
                "Cancel Dragon Punch, maintain momentum, and refund <style=cIsUtility>" +
                Percent(DrogozConfig.DragonPunchRefund.Value) + " cooldown</style>.");
            Language.Add("PERSONAL_DROGOZ_TALENT", "Talent");
            Language.Add("PERSONAL_DROGOZ_TALENT_2", "Talent 2");
            Language.Add("PERSONAL_DROGOZ_TALENT_COMBUSTIBLE_NAME", "Combustible");
            Language.Add("PERSONAL_DROGOZ_TALENT_COMBUSTIBLE_DESCRIPTION",
                "Fire Spit detonations apply knockback and <style=cIsDamage>Ignites enemies</style> hit.");
            Language.Add("PERSONAL_DROGOZ_TALENT_FUSILLADE_NAME", "Fusillade");
            Language.Add("PERSONAL_DROGOZ_TALENT_FUSILLADE_DESCRIPTION",
                "Direct hits with Rocket Launcher and Salvo are critical hits.");
            Language.Add("PERSONAL_DROGOZ_SALVO_BARRAGE_DESCRIPTION",
                "<style=cIsUtility>Agile</style>. Fire the armed Salvo barrage for <style=cIsDamage>" +
                Percent(DrogozConfig.SalvoDamage.Value) + " damage</style> each. Every hit reduces Salvo cooldown by " +
                Number(DrogozCards.SalvoBaseRefundPerHit) + "s, capped at " +
                Number(DrogozCards.SalvoBaseRefundCap) +
                "s. Reload starts after the barrage.");
            Language.Add("PERSONAL_DROGOZ_KEYWORD_HEAT_SHIELDING",
                "<style=cKeywordName>Heat Shielding</style><style=cSub>Gain " +
                Percent(DrogozConfig.WyrmJetsAirDamageReduction.Value) + " damage reduction from to your booster plumes</style>");
            Language.Add("PERSONAL_DROGOZ_MISC_WYRM_JETS_NAME", "Wyrm Jets");
            Language.Add("PERSONAL_DROGOZ_MISC_WYRM_JETS_DESCRIPTION",
                "Booster overall speed and thrust is increased. Provides <style=cIsHealing>Heat Shielding</style> while airborne.");
            Language.Add("PERSONAL_DROGOZ_MISC_REIGN_OF_TERROR_NAME", "Reign of Terror");
            Language.Add("PERSONAL_DROGOZ_MISC_REIGN_OF_TERROR_DESCRIPTION",
                "Improves your Special. Grants <style=cIsUtility>Enhanced Salvo</style> or <style=cIsUtility>Enhanced Dragon Punch</style>.");
            // ReignOfTerrorAmmo is appended as is, while the cooldown reduction is formatted
            // through Number.
            Language.Add("PERSONAL_DROGOZ_KEYWORD_ENHANCED_SALVO",
                "<style=cKeywordName>Enhanced Salvo</style><style=cSub>Salvo activates instantly, refills " + DrogozConfig.ReignOfTerrorAmmo.Value + " rockets, turns Primary into a barrage, and reduces Salvo cooldown by " +
                Number(DrogozConfig.ReignOfTerrorCooldownReduction.Value) + " seconds. Reload starts after the barrage.</style>");
            Language.Add("PERSONAL_DROGOZ_KEYWORD_ENHANCED_DRAGON_PUNCH",
                "<style=cKeywordName>Enhanced Dragon Punch</style><style=cSub>Dragon Punch becomes a ram that does not end on hit. It deals <style=cIsDamage>" +
                Percent(DrogozConfig.DragonPunchReignDamage.Value) + " base damage</style>, grows stronger and larger with each hit, and each kill extends its duration and reduces its cooldown by " +
                Number(DrogozConfig.DragonPunchReignCooldownReductionPerKill.Value) + " seconds.</style>");
        }

        /// <summary>
        /// Scales a fraction by 100 before formatting, so 0.25 becomes 25 and gives "25%", and 1.5
        /// gives "150%".
        /// </summary>
        private static string Percent(float value)
        {
            return Number(value * 100f) + "%";
        }

        /// <summary>
        /// Formats with at most one decimal and no trailing zero under the invariant culture, so 3
        /// gives "3" and 1.5 gives "1.5", always with a decimal point whatever the player's locale.
        /// </summary>
        private static string Number(float value)
        {
            return value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Registers the ten state types used as the body's main state, its death state and the
        /// activation states of the skills built in InitializeSkills.
        /// </summary>
        private void RegisterStates()
        {
            Content.AddEntityState(typeof(DrogozMainState));
            Content.AddEntityState(typeof(RocketLauncher));
            Content.AddEntityState(typeof(FireSpit));
            Content.AddEntityState(typeof(Thrust));
            Content.AddEntityState(typeof(Salvo));
            Content.AddEntityState(typeof(SalvoBarrage));
            Content.AddEntityState(typeof(DragonPunch));
            Content.AddEntityState(typeof(DragonPunchCancel));
            Content.AddEntityState(typeof(TalentState));
            Content.AddEntityState(typeof(DrogozDeathState));
        }

        /// <summary>
        /// Loads the Commando body only to borrow its portrait when the bundle has no
        /// drogoz_loadout_portrait texture. The returned info carries the stats and tokens that
        /// CreateModelBody passes to Prefabs.CreateBodyPrefab; the placeholder path does not call
        /// this.
        /// </summary>
        private BodyInfo CreateBodyInfo()
        {
            CharacterBody commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody")
                .GetComponent<CharacterBody>();

            var info = new BodyInfo
            {
                bodyName = BodyName,
                bodyNameToken = "PERSONAL_DROGOZ_NAME",
                subtitleNameToken = "PERSONAL_DROGOZ_SUBTITLE",
                characterPortrait = LoadBundleSprite("drogoz_loadout_portrait")?.texture ?? commandoBody.portraitIcon,
                bodyColor = new Color(1f, 0.45f, 0.1f),
                sortPosition = 100f,
                crosshair = Asset.LoadCrosshair("Standard"),
                podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),
                maxHealth = 110f,
                healthRegen = 1f,
                armor = 0f,
                damage = 12f,
                attackSpeed = 1f,
                crit = 1f,
                moveSpeed = 7f,
                acceleration = 80f,
                jumpPower = 15f,
                jumpCount = 1,
                cameraParamsDepth = -11f
            };

            return info;
        }

        /// <summary>
        /// The order of steps matters. The model is scaled before GroundScaledModel and
        /// SetupModelAttachments read renderer bounds, so grounding and hurtbox size use the
        /// enlarged model. Attachments are set up before SetupCharacterModel, and SetupBodySkin
        /// needs the prefabCharacterModel that call returns. ForceCoreTransform runs last, after
        /// SetupModelAttachments has made the hurtbox the override core transform, and the log line
        /// then reports the resulting core transform and hurtbox.
        /// </summary>
        private void CreateModelBody()
        {
            bodyPrefab = Prefabs.CreateBodyPrefab(modelPrefab, CreateBodyInfo());
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            Transform modelTransform = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            // Multiplies rather than assigns, so any scale already present on the bundle model is
            // kept and enlarged by ModelScale.
            modelTransform.localScale *= ModelScale;
            GroundScaledModel(modelTransform);
            SetupModelAttachments();

            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, CreateRendererInfos());
            // Each renderer's default material gets the same specular and normal settings through
            // the Materials helpers; renderers without a material are skipped, and each shader
            // name is logged.
            for (int i = 0; i < prefabCharacterModel.baseRendererInfos.Length; i++)
            {
                Material material = prefabCharacterModel.baseRendererInfos[i].defaultMaterial;
                if (material)
                {
                    Materials.SetSpecular(material, 0.08f, 12f);
                    Materials.SetNormal(material, 0.55f);
                    Log.Message("Drogoz material shader: " + material.shader.name);
                }
            }

            SetupBodySkin();
            ForceCoreTransform(prefabCharacterBody, modelTransform);
            Log.Message("Drogoz core transform=" + prefabCharacterBody.coreTransform.name +
                ", model=" + modelTransform.name +
                ", hurtbox=" + (prefabCharacterBody.mainHurtBox ? prefabCharacterBody.mainHurtBox.name : "none") + ".");
            Log.Message("Created the Drogoz body from the asset bundle.");
        }

        /// <summary>
        /// Shifts the model so the lowest point of all its skinned renderers sits at the base
        /// transform's height and the bounds' centre lies over the base horizontally. World-space
        /// differences are divided by the base's lossy scale to become local offsets. Returns
        /// without changing anything when there is no base transform or no skinned renderer.
        /// </summary>
        private void GroundScaledModel(Transform modelTransform)
        {
            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            // Prefers the ModelLocator's model base and falls back to the model's own parent.
            Transform baseTransform = locator ? locator.modelBaseTransform : modelTransform.parent;
            if (!baseTransform)
            {
                return;
            }

            SkinnedMeshRenderer[] renderers = modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (renderers.Length == 0)
            {
                return;
            }

            Physics.SyncTransforms();
            // Starts from the first renderer's bounds and grows them to enclose the rest; starting
            // from a default Bounds would also enclose the world origin.
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            Vector3 localPosition = modelTransform.localPosition;
            // Example: base at y = 0, lowest point at y = -0.6 and base lossy y scale 2: the model
            // rises by 0.6 / 2 = 0.3 local units. The 0.01 floor keeps a zero scale from causing a
            // division by zero.
            localPosition.y += (baseTransform.position.y - bounds.min.y) / Mathf.Max(0.01f, baseTransform.lossyScale.y);

            // Only x and z of the centre offset are applied. The offset is first turned into the
            // base's local axes, so a rotated base still centres correctly. Example at scale 1: a
            // bounds centre 0.4 units to one side of the base moves the model 0.4 units back under
            // it.
            Vector3 deltaWorld = baseTransform.position - bounds.center;
            Vector3 deltaLocal = baseTransform.InverseTransformDirection(deltaWorld);
            Vector3 scale = baseTransform.lossyScale;
            localPosition.x += deltaLocal.x / Mathf.Max(0.0001f, Mathf.Abs(scale.x));
            localPosition.z += deltaLocal.z / Mathf.Max(0.0001f, Mathf.Abs(scale.z));

            modelTransform.localPosition = localPosition;
            Physics.SyncTransforms();
            Log.Message(string.Format("Grounded and centered Drogoz model at scale {0:0.###}, center offset={1}.",
                modelTransform.localScale.y, modelTransform.localPosition));
        }

        /// <summary>
        /// Makes one entry per skinned renderer, inactive ones included, named after its
        /// GameObject; these are the names SetupModelAttachments has already added to the model's
        /// ChildLocator.
        /// </summary>
        private CustomRendererInfo[] CreateRendererInfos()
        {
            SkinnedMeshRenderer[] renderers = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            CustomRendererInfo[] infos = new CustomRendererInfo[renderers.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                infos[i] = new CustomRendererInfo
                {
                    childName = renderers[i].gameObject.name,
                    ignoreOverlays = false
                };
            }

            return infos;
        }

        /// <summary>
        /// Gives the body model a skin controller with a default skin. When the bundle holds
        /// mdlDrogozTerrormorph and building that skin succeeds, a Terrormorph skin is added
        /// second. Index order matters, because SetupDisplayModel copies skin 0 for the display
        /// default and builds a display Terrormorph only when index 1 exists.
        /// </summary>
        private void SetupBodySkin()
        {
            Animator animator = prefabCharacterModel.GetComponentInChildren<Animator>();
            ModelSkinController skinController =
                prefabCharacterModel.GetComponent<ModelSkinController>();
            if (!skinController)
            {
                skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            }

            Sprite standardIcon = Skins.CreatePaletteIcon(
                new Color(0.85f, 0.08f, 0.06f),
                new Color(1f, 0.42f, 0.05f),
                new Color(0.12f, 0.55f, 0.16f),
                new Color(1f, 0.78f, 0.12f));

            SkinDef defaultSkin = Skins.CreateSkinDef(
                "DrogozDefault",
                standardIcon,
                prefabCharacterModel.baseRendererInfos,
                prefabCharacterModel.gameObject);
            defaultSkin.nameToken = "PERSONAL_DROGOZ_SKIN_DEFAULT";
            // The default skin lists every skinned renderer with its current mesh and switches the
            // glass object on, covering the meshes and the object that the Terrormorph skin
            // changes.
            SetMeshReplacementsToCurrent(
                defaultSkin,
                bodyPrefab.GetComponent<ModelLocator>().modelTransform);
            SetGameObjectActivation(
                defaultSkin,
                bodyPrefab.GetComponent<ModelLocator>().modelTransform,
                "7_MICGlass_1_0_0",
                true);
            SkinDef[] skins = new SkinDef[] { defaultSkin };

            GameObject terrormorphPrefab = assetBundle
                ? assetBundle.LoadAsset<GameObject>("mdlDrogozTerrormorph")
                : null;
            if (terrormorphPrefab)
            {
                Sprite terrormorphIcon = Skins.CreatePaletteIcon(
                    new Color(0.80f, 0.05f, 0.05f),
                    new Color(0.35f, 0.02f, 0.03f),
                    new Color(0.45f, 0.45f, 0.45f),
                    new Color(0.12f, 0.12f, 0.12f));

                SkinDef terrormorphSkin = BuildTerrormorphSkin(
                    terrormorphIcon,
                    terrormorphPrefab,
                    bodyPrefab.GetComponent<ModelLocator>().modelTransform,
                    prefabCharacterModel.baseRendererInfos,
                    prefabCharacterModel.gameObject);
                if (terrormorphSkin)
                {
                    skins = new SkinDef[] { defaultSkin, terrormorphSkin };
                }
            }

            skinController.skins = skins;

            // When no Animator is found, the controller keeps whatever animator and avatar
            // references it already had.
            if (animator)
            {
                skinController.animatorControllerRef.directRef = animator.runtimeAnimatorController;
                skinController.avatarRef.directRef = animator.avatar;
            }
        }

        /// <summary>
        /// Builds a skin that swaps the body, head and maw meshes for those in sourcePrefab, gives
        /// those three renderers materials based on the source renderers, and hides the glass
        /// object. Renderers are matched by GameObject name in both hierarchies, and the source maw
        /// is found under a different name. Returns null after logging if any of the seven
        /// renderers or three source meshes is missing. Brightness and emission default to 1, which
        /// leaves source materials unchanged; the display passes lower values.
        /// </summary>
        private SkinDef BuildTerrormorphSkin(Sprite icon, GameObject sourcePrefab, Transform targetRoot,
            CharacterModel.RendererInfo[] baseRendererInfos, GameObject rootObject,
            float materialBrightness = 1f, float emissionScale = 1f)
        {
            SkinnedMeshRenderer targetBody = FindRenderer(targetRoot, BodyName);
            SkinnedMeshRenderer targetHead = FindRenderer(targetRoot, "DrogozHead");
            SkinnedMeshRenderer targetMaw = FindRenderer(targetRoot, "40_MICWEPDrogozV2_1_0_0");
            SkinnedMeshRenderer targetGlass = FindRenderer(targetRoot, "7_MICGlass_1_0_0");

            SkinnedMeshRenderer sourceBody = FindRenderer(sourcePrefab.transform, BodyName);
            SkinnedMeshRenderer sourceHead = FindRenderer(sourcePrefab.transform, "DrogozHead");
            SkinnedMeshRenderer sourceMaw = FindRenderer(
                sourcePrefab.transform,
                "Drogoz_TerrormorphMaw");
            if (!targetBody || !targetHead || !targetMaw || !targetGlass ||
                !sourceBody || !sourceHead || !sourceMaw ||
                !sourceBody.sharedMesh || !sourceHead.sharedMesh || !sourceMaw.sharedMesh)
            {
                Log.Error("Terrormorph skin setup failed: a body, head, Maw, or base renderer is missing.");
                return null;
            }

            SkinDef skin = Skins.CreateSkinDef(
                "DrogozTerrormorph",
                icon,
                baseRendererInfos,
                rootObject);
            skin.nameToken = "PERSONAL_DROGOZ_SKIN_TERRORMORPH";
            skin.unlockableDef = null;

            // Edits a clone of the renderer infos and stores it back; renderers other than the
            // three matched ones keep their existing entries.
            CharacterModel.RendererInfo[] rendererInfos =
                (CharacterModel.RendererInfo[])skin.skinDefParams.rendererInfos.Clone();
            for (int i = 0; i < rendererInfos.Length; i++)
            {
                SkinnedMeshRenderer source = null;
                if (rendererInfos[i].renderer == targetBody)
                {
                    source = sourceBody;
                }
                else if (rendererInfos[i].renderer == targetHead)
                {
                    source = sourceHead;
                }
                else if (rendererInfos[i].renderer == targetMaw)
                {
                    source = sourceMaw;
                }

                if (source)
                {
                    rendererInfos[i].defaultMaterial = CreateSkinMaterial(
                        source.sharedMaterial,
                        materialBrightness,
                        emissionScale);
                }
            }
            skin.skinDefParams.rendererInfos = rendererInfos;

            // Replaces the whole mesh replacement list with exactly these three entries.
            skin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[]
            {
                new SkinDefParams.MeshReplacement { renderer = targetBody, mesh = sourceBody.sharedMesh },
                new SkinDefParams.MeshReplacement { renderer = targetHead, mesh = sourceHead.sharedMesh },
                new SkinDefParams.MeshReplacement { renderer = targetMaw, mesh = sourceMaw.sharedMesh }
            };
            // A single activation entry that turns the glass object off, the opposite of the entry
            // in the default skin.
            skin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation
                {
                    gameObject = targetGlass.gameObject,
                    shouldActivate = false
                }
            };

            return skin;
        }

        /// <summary>
        /// Returns the source itself when it is null or when both factors are about 1, so the body
        /// skin shares the bundle's materials. Otherwise it scales a copy: the RGB of _Color by
        /// brightness and the RGB of _EmissionColor by emissionScale, leaving alpha alone. Example:
        /// _Color (1, 0.8, 0.6, 1) at brightness 0.55 becomes (0.55, 0.44, 0.33, 1). A scale of 0
        /// or less also disables the emission keyword and clears the emission map, not just the
        /// colour.
        /// </summary>
        private static Material CreateSkinMaterial(Material source, float brightness, float emissionScale)
        {
            if (!source || (Mathf.Approximately(brightness, 1f) && Mathf.Approximately(emissionScale, 1f)))
            {
                return source;
            }

            Material material = new Material(source);
            if (material.HasProperty("_Color"))
            {
                Color color = material.GetColor("_Color");
                color.r *= brightness;
                color.g *= brightness;
                color.b *= brightness;
                material.SetColor("_Color", color);
            }
            if (material.HasProperty("_EmissionColor"))
            {
                Color emission = material.GetColor("_EmissionColor");
                emission.r *= emissionScale;
                emission.g *= emissionScale;
                emission.b *= emissionScale;
                material.SetColor("_EmissionColor", emission);
            }
            if (emissionScale <= 0f)
            {
                material.DisableKeyword("_EMISSION");
                material.SetTexture("_EmissionMap", null);
            }

            return material;
        }

        /// <summary>
        /// Overwrites the skin's mesh replacements with one entry per skinned renderer under root,
        /// inactive ones included, each paired with its current shared mesh; a hierarchy without
        /// skinned renderers yields an empty list.
        /// </summary>
        private static void SetMeshReplacementsToCurrent(SkinDef skin, Transform root)
        {
            SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            SkinDefParams.MeshReplacement[] replacements =
                new SkinDefParams.MeshReplacement[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                replacements[i] = new SkinDefParams.MeshReplacement
                {
                    renderer = renderers[i],
                    mesh = renderers[i].sharedMesh
                };
            }
            skin.skinDefParams.meshReplacements = replacements;
        }

        /// <summary>
        /// Replaces any existing activation list with one entry for the named renderer's
        /// GameObject; if no renderer has that name, the skin is left untouched.
        /// </summary>
        private static void SetGameObjectActivation(
            SkinDef skin,
            Transform root,
            string name,
            bool active)
        {
            SkinnedMeshRenderer renderer = FindRenderer(root, name);
            if (!renderer)
            {
                return;
            }

            skin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation
                {
                    gameObject = renderer.gameObject,
                    shouldActivate = active
                }
            };
        }

        /// <summary>
        /// Searches the skinned renderers under root, inactive ones included, and returns the first
        /// whose GameObject name matches exactly, or null; with duplicate names only the first in
        /// hierarchy order is found.
        /// </summary>
        private static SkinnedMeshRenderer FindRenderer(Transform root, string name)
        {
            SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].gameObject.name == name)
                {
                    return renderers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Adds each gameplay component only if the body does not have it yet, so a body that
        /// already carries one keeps that instance. The booster audio gets its sound lists every
        /// time this runs. The thruster VFX component is created or updated only when the bundle
        /// holds fxDrogozThrust.
        /// </summary>
        private void SetupBooster()
        {
            if (!bodyPrefab.GetComponent<DrogozBooster>())
            {
                bodyPrefab.AddComponent<DrogozBooster>();
            }

            if (!bodyPrefab.GetComponent<DrogozCameraFacing>())
            {
                bodyPrefab.AddComponent<DrogozCameraFacing>();
            }

            DrogozBoosterAudio boosterAudio = bodyPrefab.GetComponent<DrogozBoosterAudio>();
            if (!boosterAudio)
            {
                boosterAudio = bodyPrefab.AddComponent<DrogozBoosterAudio>();
            }
            boosterAudio.clips = DrogozSounds.BoosterLoopEvents;
            boosterAudio.unityClips = DrogozSounds.BoosterLoop;

            if (!bodyPrefab.GetComponent<DrogozMiscComponent>())
            {
                bodyPrefab.AddComponent<DrogozMiscComponent>();
            }

            if (!bodyPrefab.GetComponent<DrogozWyrmJetsComponent>())
            {
                bodyPrefab.AddComponent<DrogozWyrmJetsComponent>();
            }
            if (!bodyPrefab.GetComponent<DrogozCardLoadoutComponent>())
            {
                bodyPrefab.AddComponent<DrogozCardLoadoutComponent>();
            }

            if (!bodyPrefab.GetComponent<DrogozAirAggroComponent>())
            {
                bodyPrefab.AddComponent<DrogozAirAggroComponent>();
            }

            if (!bodyPrefab.GetComponent<DrogozSittingDuckComponent>())
            {
                bodyPrefab.AddComponent<DrogozSittingDuckComponent>();
            }

            if (!bodyPrefab.GetComponent<DrogozDragonPunchComponent>())
            {
                bodyPrefab.AddComponent<DrogozDragonPunchComponent>();
            }

            GameObject thrusterEffect = assetBundle
                ? assetBundle.LoadAsset<GameObject>("fxDrogozThrust")
                : null;
            if (thrusterEffect)
            {
                DrogozThrusterVFX thrusterVFX = bodyPrefab.GetComponent<DrogozThrusterVFX>();
                if (!thrusterVFX)
                {
                    thrusterVFX = bodyPrefab.AddComponent<DrogozThrusterVFX>();
                }
                thrusterVFX.effectPrefab = thrusterEffect;
            }
        }
        /// <summary>
        /// Registers every skinned renderer in the model's ChildLocator, builds a trigger capsule
        /// hurtbox around the body and head renderers, and makes it the body's override core
        /// transform. It then registers each of the six wing effect bones that exist. Throws if the
        /// model has no skinned renderer, or none named for the body or head, because the hurtbox
        /// would then have no size.
        /// </summary>
        private void SetupModelAttachments()
        {
            GameObject modelObject = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            Physics.SyncTransforms();
            ChildLocator locator = modelObject.GetComponent<ChildLocator>();
            if (!locator)
            {
                locator = modelObject.AddComponent<ChildLocator>();
            }

            SkinnedMeshRenderer[] renderers = modelObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (renderers.Length == 0)
            {
                throw new System.InvalidOperationException("Drogoz model has no SkinnedMeshRenderer.");
            }

            // gotBounds records whether a matching renderer has seeded the bounds yet, so the
            // default Bounds at the origin is never merged in.
            Bounds bounds = new Bounds();
            bool gotBounds = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                locator.AddChild(renderers[i].gameObject.name, renderers[i].transform);
                // Only the body and head renderers shape the hurtbox; every renderer has still
                // been added to the locator just above.
                if (renderers[i].gameObject.name != BodyName &&
                    renderers[i].gameObject.name != "DrogozHead")
                {
                    continue;
                }

                if (!gotBounds)
                {
                    bounds = renderers[i].bounds;
                    gotBounds = true;
                }
                else
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
            }
            if (!gotBounds)
            {
                throw new System.InvalidOperationException("Drogoz body bounds are missing.");
            }

            // The hurtbox sits under the body root rather than the model, at the bounds centre
            // expressed in the root's local space.
            GameObject hurtboxObject = new GameObject("MainHurtbox");
            Transform root = bodyPrefab.transform;
            hurtboxObject.transform.SetParent(root, false);
            Vector3 localCenter = root.InverseTransformPoint(bounds.center);
            hurtboxObject.transform.localPosition = localCenter;
            hurtboxObject.transform.localRotation = Quaternion.identity;
            hurtboxObject.transform.localScale = Vector3.one;

            CapsuleCollider hurtbox = hurtboxObject.AddComponent<CapsuleCollider>();
            Vector3 scale = root.lossyScale;
            float horizontalScale = Mathf.Max(0.0001f, Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z)));
            float verticalScale = Mathf.Max(0.0001f, Mathf.Abs(scale.y));
            // Sizes convert world-space bounds back into the root's local units. Example at root
            // scale 1: bounds 3.6 tall, 2.0 wide and 1.5 deep give height 3.6 and radius 0.3 × 1.5
            // = 0.45. The floors of 0.2 and 0.1 keep a tiny model from getting a degenerate
            // capsule. Direction 1 stands the capsule along the Y axis.
            hurtbox.height = Mathf.Max(0.2f, bounds.size.y / verticalScale);
            hurtbox.radius = Mathf.Max(0.1f, Mathf.Min(bounds.size.x, bounds.size.z) * 0.3f / horizontalScale);
            hurtbox.direction = 1;
            hurtbox.center = Vector3.zero;
            hurtbox.isTrigger = true;

            ChildLocator bodyLocator = bodyPrefab.GetComponent<ChildLocator>();
            if (!bodyLocator)
            {
                bodyLocator = bodyPrefab.AddComponent<ChildLocator>();
            }
            bodyLocator.AddChild("MainHurtbox", hurtboxObject.transform);

            // The hurtbox transform becomes the body's override core transform; CreateModelBody
            // later calls ForceCoreTransform and logs which core transform the body ended up with.
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            if (body)
            {
                body.overrideCoreTransform = hurtboxObject.transform;
            }

            // Wing effect bones are found by exact name with a depth-first search, and any missing
            // bone is skipped rather than raising an error.
            string[] thrusters = new string[]
            {
                "l_wingfx_01_bn", "l_wingfx_02_bn", "l_wingfx_03_bn",
                "r_wingfx_01_bn", "r_wingfx_02_bn", "r_wingfx_03_bn"
            };
            for (int i = 0; i < thrusters.Length; i++)
            {
                Transform thruster = FindTransform(modelObject.transform, thrusters[i]);
                if (thruster)
                {
                    locator.AddChild(thrusters[i], thruster);
                }
            }
        }

        /// <summary>
        /// Calls CharacterBody's non-public OnModelChanged through reflection, passing the model
        /// transform. If the method cannot be found nothing happens, and if the call throws only a
        /// warning is logged, so body creation continues either way.
        /// </summary>
        private static void ForceCoreTransform(CharacterBody body, Transform modelTransform)
        {
            if (!body)
            {
                return;
            }

            MethodInfo modelChanged = typeof(CharacterBody)
                .GetMethod("OnModelChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            if (modelChanged == null)
            {
                return;
            }

            try
            {
                modelChanged.Invoke(body, new object[] { modelTransform });
            }
            catch (System.Exception exception)
            {
                Log.Warning("Failed to refresh Drogoz core transform: " + exception.Message);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that includes root itself; returns the first transform
        /// with exactly that name, or null.
        /// </summary>
        private static Transform FindTransform(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform result = FindTransform(root.GetChild(i), name);
                if (result)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Fallback used when the bundle model is unavailable. It clones the Commando body under
        /// BodyName, gives it this survivor's tokens and colour, takes its existing CharacterModel,
        /// and registers the body through Content. Throws if Commando's body cannot be loaded,
        /// since every later step needs bodyPrefab.
        /// </summary>
        private void CreatePlaceholderBody()
        {
            GameObject commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            if (!commandoBody)
            {
                throw new System.InvalidOperationException("Could not load the Commando body.");
            }

            bodyPrefab = PrefabAPI.InstantiateClone(commandoBody, BodyName);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterBody.baseNameToken = "PERSONAL_DROGOZ_NAME";
            prefabCharacterBody.subtitleNameToken = "PERSONAL_DROGOZ_SUBTITLE";
            prefabCharacterBody.bodyColor = new Color(1f, 0.45f, 0.1f);
            prefabCharacterModel = bodyPrefab.GetComponentInChildren<CharacterModel>();
            Content.AddCharacterBodyPrefab(bodyPrefab);
            Log.Message("Created the Drogoz Commando placeholder body.");
        }

        /// <summary>
        /// Removes the body's existing state machines and adds a Body machine built with
        /// DrogozMainState and SpawnTeleporterState. It also adds a Weapon machine, which every
        /// SkillDef below names as its activation machine. The death state override applies only
        /// when the body has a CharacterDeathBehavior.
        /// </summary>
        private void InitializeEntityStateMachines()
        {
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            Prefabs.AddMainEntityStateMachine(
                bodyPrefab,
                "Body",
                typeof(DrogozMainState),
                typeof(SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death)
            {
                death.deathState = new SerializableEntityStateType(typeof(DrogozDeathState));
            }
        }

        /// <summary>
        /// Clears the generic skills and creates the talent slot or slots, then the four standard
        /// slots. It builds every SkillDef, fills the families, adds the magazine recharge
        /// component and sets the passive. A second talent slot exists only when AllowTwoTalents is
        /// on. In that case the four talents are split two and two; otherwise all four share the
        /// first family.
        /// </summary>
        private void InitializeSkills()
        {
            Skills.ClearGenericSkills(bodyPrefab);
            GenericSkill talent = Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab,
                "Talent",
                false);
            talent.loadoutTitleToken = "PERSONAL_DROGOZ_TALENT";
            GenericSkill talentTwo = null;
            if (DrogozConfig.AllowTwoTalents.Value)
            {
                talentTwo = Skills.CreateGenericSkillWithSkillFamily(
                    bodyPrefab,
                    "Talent2",
                    false);
                talentTwo.loadoutTitleToken = "PERSONAL_DROGOZ_TALENT_2";
            }
            Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab,
                SkillSlot.Primary,
                false);
            Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab,
                SkillSlot.Secondary,
                false);
            Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab,
                SkillSlot.Utility,
                false);
            Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab,
                SkillSlot.Special,
                false);

            // A RocketMaxStock below 1 is raised to 1, so a config of 0 still gives a one-rocket
            // magazine; lysateReloadScaling makes CreateSkill build a
            // DrogozRocketLauncherSkillDef.
            RocketLauncherDef = CreateSkill(
                "DrogozRocketLauncher",
                "PERSONAL_DROGOZ_PRIMARY_NAME",
                "PERSONAL_DROGOZ_PRIMARY_DESCRIPTION",
                typeof(RocketLauncher),
                Mathf.Max(1, DrogozConfig.RocketMaxStock.Value),
                DrogozConfig.RocketReloadDuration.Value,
                requiredStock: 1,
                stockToConsume: 1,
                combatSkill: true,
                lysateReloadScaling: true);

            FireSpitDef = CreateSkill(
                "DrogozFireSpit",
                "PERSONAL_DROGOZ_SECONDARY_NAME",
                "PERSONAL_DROGOZ_SECONDARY_DESCRIPTION",
                typeof(FireSpit),
                1,
                DrogozConfig.FireSpitCooldown.Value,
                requiredStock: 1,
                stockToConsume: 1,
                combatSkill: true);
            // CreateSkill sets dontAllowPastMaxStocks to true; it is turned off again here for
            // Fire Spit and below for Salvo.
            FireSpitDef.dontAllowPastMaxStocks = false;
            FireSpitDef.keywordTokens = new[] { "KEYWORD_AGILE", "PERSONAL_DROGOZ_KEYWORD_DRACONIC_BRAND" };

            ThrustDef = CreateSkill(
                "DrogozThrust",
                "PERSONAL_DROGOZ_UTILITY_NAME",
                "PERSONAL_DROGOZ_UTILITY_DESCRIPTION",
                typeof(Thrust),
                1,
                DrogozConfig.ThrustCooldown.Value,
                requiredStock: 1,
                stockToConsume: 1,
                combatSkill: false);

            // requirePrimaryStock makes CreateSkill build a SalvoSkillDef instead of a plain
            // SkillDef.
            SalvoDef = CreateSkill(
                "DrogozSalvo",
                "PERSONAL_DROGOZ_SPECIAL_NAME",
                "PERSONAL_DROGOZ_SPECIAL_DESCRIPTION",
                typeof(Salvo),
                1,
                DrogozConfig.SalvoCooldown.Value,
                requiredStock: 1,
                stockToConsume: 1,
                combatSkill: true,
                requirePrimaryStock: true);
            SalvoDef.dontAllowPastMaxStocks = false;

            // The barrage shares the Special name token but has its own description. Its stock is
            // max(1, ReignOfTerrorAmmo), so a config of 0 gives 1, its cooldown is 0, and
            // salvoBarrage selects SalvoBarrageSkillDef.
            SalvoBarrageDef = CreateSkill(
                "DrogozSalvoBarrage",
                "PERSONAL_DROGOZ_SPECIAL_NAME",
                "PERSONAL_DROGOZ_SALVO_BARRAGE_DESCRIPTION",
                typeof(SalvoBarrage),
                Mathf.Max(1, DrogozConfig.ReignOfTerrorAmmo.Value),
                0f,
                requiredStock: 0,
                stockToConsume: 0,
                combatSkill: true,
                salvoBarrage: true);
            // CreateSkill sets rechargeStock to 1; with 0 here a recharge adds no stock to the
            // barrage.
            SalvoBarrageDef.rechargeStock = 0;
            // Stored in a static field on the Salvo state, so it is shared by every Salvo state
            // instance.
            Salvo.barrageSkillDef = SalvoBarrageDef;

            // Built directly rather than through CreateSkill so it can use DragonPunchSkillDef
            // with its own flags. The cooldown has a 0.5 second floor, so a config of 0.2 gives
            // 0.5. beginSkillCooldownOnSkillEnd starts the cooldown when the state ends rather
            // than when it begins.
            DragonPunchDef = Skills.CreateSkillDef<DragonPunchSkillDef>(new SkillDefInfo
            {
                skillName = "DrogozDragonPunch",
                skillNameToken = "PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_NAME",
                skillDescriptionToken = "PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(DragonPunch)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseMaxStock = 1,
                baseRechargeInterval = Mathf.Max(0.5f, DrogozConfig.DragonPunchCooldown.Value),
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = true,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
                keywordTokens = new[] { "PERSONAL_DROGOZ_KEYWORD_SITTING_DUCK", "PERSONAL_DROGOZ_KEYWORD_IRONCLAD" }
            });

            // The cancel skill needs one stock to activate but consumes none, has no recharge
            // (interval and recharge stock are both 0), and needs a fresh key press, so holding
            // the button does not trigger it again and again.
            DragonPunchCancelDef = Skills.CreateSkillDef<DragonPunchCancelSkillDef>(new SkillDefInfo
            {
                skillName = "DrogozDragonPunchCancel",
                skillNameToken = "PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_NAME",
                skillDescriptionToken = "PERSONAL_DROGOZ_SPECIAL_DRAGON_PUNCH_CANCEL_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(DragonPunchCancel)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseMaxStock = 1,
                baseRechargeInterval = 0f,
                rechargeStock = 0,
                requiredStock = 1,
                stockToConsume = 0,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            // CreateSkill defaults cancelSprintingOnActivation to true. These lines turn it off
            // for Rocket Launcher, Fire Spit, Thrust and the barrage, leaving Salvo and the talent
            // entries with the default. Attack speed also scales Rocket Launcher's restock speed
            // at a 1:1 multiplier.
            RocketLauncherDef.cancelSprintingOnActivation = false;
            RocketLauncherDef.attackSpeedBuffsRestockSpeed = true;
            RocketLauncherDef.attackSpeedBuffsRestockSpeed_Multiplier = 1f;
            RocketLauncherDef.keywordTokens = new[] { "KEYWORD_AGILE" };
            FireSpitDef.cancelSprintingOnActivation = false;
            ThrustDef.cancelSprintingOnActivation = false;
            ThrustDef.keywordTokens = new[] { "KEYWORD_AGILE", "PERSONAL_DROGOZ_KEYWORD_AFTERBURNER" };
            SalvoBarrageDef.cancelSprintingOnActivation = false;
            SalvoBarrageDef.keywordTokens = new[] { "KEYWORD_AGILE" };

            RocketLauncherDef.icon = LoadBundleSprite("skill_rocketlauncher");
            FireSpitDef.icon = LoadBundleSprite("skill_firespit");
            ThrustDef.icon = LoadBundleSprite("skill_thrust");
            SalvoDef.icon = LoadBundleSprite("skill_salvo");
            SalvoBarrageDef.icon = LoadBundleSprite("skill_salvo");
            // Dragon Punch tries an embedded icon first and then two bundle textures; the cancel
            // skill reuses whichever was found, which may be null.
            DragonPunchDef.icon = DrogozIcons.LoadEmbeddedSprite("dragonpunch.png")
                ?? LoadBundleSprite("skill_dragonpunch")
                ?? LoadBundleSprite("skill_salvo");
            DragonPunchCancelDef.icon = DragonPunchDef.icon;

            // Overrides CreateSkill's default of 1, so each completed recharge grants the full
            // magazine at once, for example 4 rockets when RocketMaxStock is 4.
            RocketLauncherDef.rechargeStock = Mathf.Max(1, DrogozConfig.RocketMaxStock.Value);

            // The barrage and the cancel skill are not added to any family here; the barrage is
            // reached through the Salvo override set up in SetupSkillTransformation.
            Skills.AddPrimarySkills(bodyPrefab, RocketLauncherDef);
            Skills.AddSecondarySkills(bodyPrefab, FireSpitDef);
            Skills.AddUtilitySkills(bodyPrefab, ThrustDef);
            Skills.AddSpecialSkills(bodyPrefab, SalvoDef, DragonPunchDef);
            // Talents are loadout choices with stock and cooldown 0 and TalentState as their
            // activation state.
            CombustibleDef = CreateSkill(
                "DrogozCombustible",
                "PERSONAL_DROGOZ_TALENT_COMBUSTIBLE_NAME",
                "PERSONAL_DROGOZ_TALENT_COMBUSTIBLE_DESCRIPTION",
                typeof(TalentState),
                0,
                0f,
                0,
                0,
                false);
            FusilladeDef = CreateSkill(
                "DrogozFusillade",
                "PERSONAL_DROGOZ_TALENT_FUSILLADE_NAME",
                "PERSONAL_DROGOZ_TALENT_FUSILLADE_DESCRIPTION",
                typeof(TalentState),
                0,
                0f,
                0,
                0,
                false);
            CombustibleDef.icon = LoadBundleSprite("talent_combustible");
            CombustibleDef.keywordTokens = new[] { "KEYWORD_IGNITE" };
            FusilladeDef.icon = LoadBundleSprite("talent_fusillade");
            WyrmJetsDef = CreateSkill(
                "DrogozWyrmJets",
                "PERSONAL_DROGOZ_MISC_WYRM_JETS_NAME",
                "PERSONAL_DROGOZ_MISC_WYRM_JETS_DESCRIPTION",
                typeof(TalentState),
                0,
                0f,
                0,
                0,
                false);
            ReignOfTerrorDef = CreateSkill(
                "DrogozReignOfTerror",
                "PERSONAL_DROGOZ_MISC_REIGN_OF_TERROR_NAME",
                "PERSONAL_DROGOZ_MISC_REIGN_OF_TERROR_DESCRIPTION",
                typeof(TalentState),
                0,
                0f,
                0,
                0,
                false);
            WyrmJetsDef.keywordTokens = new[] { "PERSONAL_DROGOZ_KEYWORD_HEAT_SHIELDING" };
            ReignOfTerrorDef.keywordTokens = new[]
            {
                "PERSONAL_DROGOZ_KEYWORD_ENHANCED_SALVO",
                "PERSONAL_DROGOZ_KEYWORD_ENHANCED_DRAGON_PUNCH"
            };
            WyrmJetsDef.icon = LoadBundleSprite("talent_wyrmjets");
            ReignOfTerrorDef.icon = LoadBundleSprite("talent_reign_of_terror");
            // Also checks that talentTwo exists, so the two-and-two split happens only when the
            // second slot was actually created.
            if (DrogozConfig.AllowTwoTalents.Value && talentTwo)
            {
                Skills.AddSkillsToFamily(
                    talent.skillFamily,
                    CombustibleDef,
                    FusilladeDef);
                Skills.AddSkillsToFamily(
                    talentTwo.skillFamily,
                    WyrmJetsDef,
                    ReignOfTerrorDef);
            }
            else
            {
                Skills.AddSkillsToFamily(
                    talent.skillFamily,
                    CombustibleDef,
                    FusilladeDef,
                    WyrmJetsDef,
                    ReignOfTerrorDef);
            }

            if (!bodyPrefab.GetComponent<DrogozMagazineRechargeComponent>())
            {
                bodyPrefab.AddComponent<DrogozMagazineRechargeComponent>();
            }

            // The passive reuses the Thrust bundle icon and names the Easy Target keyword.
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "PERSONAL_DROGOZ_PASSIVE_NAME",
                skillDescriptionToken = "PERSONAL_DROGOZ_PASSIVE_DESCRIPTION",
                keywordToken = "PERSONAL_DROGOZ_KEYWORD_EASY_TARGET",
                icon = LoadBundleSprite("skill_thrust")
            };
        }

        /// <summary>
        /// Wraps a bundle texture in a sprite covering the whole texture, with a centred pivot and
        /// 100 pixels per unit. Returns null when the bundle or the texture is missing, and callers
        /// chain that with ??.
        /// </summary>
        private Sprite LoadBundleSprite(string textureName)
        {
            Texture2D texture = assetBundle
                ? assetBundle.LoadAsset<Texture2D>(textureName)
                : null;
            if (!texture)
            {
                return null;
            }

            return Sprite.Create(
                texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
        }

        /// <summary>
        /// Shared defaults for the simpler skills: Weapon machine, Skill interrupt priority,
        /// rechargeStock 1, full restock on assign, no stocking past max and sprint cancel on
        /// activation; callers adjust fields afterwards. The flags pick the SkillDef subclass, with
        /// the first true one winning in the order requirePrimaryStock, salvoBarrage,
        /// lysateReloadScaling; with none set, a plain SkillDef is made.
        /// </summary>
        private SkillDef CreateSkill(string name, string nameToken, string descriptionToken,
            System.Type stateType, int maxStock, float cooldown, int requiredStock,
            int stockToConsume, bool combatSkill, bool requirePrimaryStock = false,
            bool salvoBarrage = false, bool lysateReloadScaling = false)
        {
            SkillDefInfo info = new SkillDefInfo
            {
                skillName = name,
                skillNameToken = nameToken,
                skillDescriptionToken = descriptionToken,
                activationState = new SerializableEntityStateType(stateType),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseMaxStock = maxStock,
                baseRechargeInterval = cooldown,
                rechargeStock = 1,
                requiredStock = requiredStock,
                stockToConsume = stockToConsume,
                resetCooldownTimerOnUse = true,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = true,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = combatSkill,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false
            };

            if (requirePrimaryStock)
            {
                return Skills.CreateSkillDef<SalvoSkillDef>(info);
            }

            if (salvoBarrage)
            {
                return Skills.CreateSkillDef<SalvoBarrageSkillDef>(info);
            }

            if (lysateReloadScaling)
            {
                return Skills.CreateSkillDef<DrogozRocketLauncherSkillDef>(info);
            }

            return Skills.CreateSkillDef(info);
        }

        /// <summary>
        /// Makes sure a SkillTransformationController named Salvo exists with a list, and gives
        /// DrogozSalvoModeComponent the barrage as its primary override. It then maps
        /// RocketLauncherDef to SalvoBarrageDef at Replacement priority. If the list already has a
        /// relationship for the launcher, that entry is updated in place and the method returns, so
        /// running setup again does not add a duplicate. Must run after InitializeSkills has
        /// created both defs.
        /// </summary>
        private void SetupSkillTransformation()
        {
            SkillTransformationController transformationController;
            // A found controller that tests as destroyed is treated like a missing one, and a new
            // one is added.
            if (!SkillTransformationController.TryFindByCustomName(bodyPrefab, "Salvo", out transformationController)
                || !transformationController)
            {
                transformationController = bodyPrefab.AddComponent<SkillTransformationController>();
            }

            transformationController.customName = "Salvo";
            if (transformationController.transformationSkillDefs == null)
            {
                transformationController.transformationSkillDefs =
                    new System.Collections.Generic.List<
                        SkillTransformationController.SkillDefRelationship>();
            }

            DrogozSalvoModeComponent salvoModeComponent =
                bodyPrefab.GetComponent<DrogozSalvoModeComponent>();
            if (!salvoModeComponent)
            {
                salvoModeComponent = bodyPrefab.AddComponent<DrogozSalvoModeComponent>();
            }
            salvoModeComponent.primarySkillOverride = SalvoBarrageDef;

            foreach (SkillTransformationController.SkillDefRelationship relationship in
                     transformationController.transformationSkillDefs)
            {
                if (relationship.skillDef == RocketLauncherDef)
                {
                    relationship.overrideSkillDef = SalvoBarrageDef;
                    relationship.priority = GenericSkill.SkillOverridePriority.Replacement;
                    return;
                }
            }

            transformationController.transformationSkillDefs.Add(
                new SkillTransformationController.SkillDefRelationship
                {
                    skillDef = RocketLauncherDef,
                    overrideSkillDef = SalvoBarrageDef,
                    priority = GenericSkill.SkillOverridePriority.Replacement
                });
        }

        /// <summary>
        /// Picks the character-select display in three tiers: a ready prefab from the bundle, a new
        /// root wrapping a clone of the body model, or a clone of Commando's display. The first two
        /// go through SetupDisplayModel, while the Commando clone is only pointed at the body. The
        /// bundled prefab is used as loaded, not cloned.
        /// </summary>
        private void CreateDisplay()
        {
            GameObject bundledDisplay = assetBundle
                ? assetBundle.LoadAsset<GameObject>(DisplayName)
                : null;
            if (bundledDisplay)
            {
                displayPrefab = bundledDisplay;
                // Transform.Find checks only for a direct child named DrogozDisplayModel; without
                // one, SetupDisplayModel works on the whole display prefab.
                Transform displayModel = displayPrefab.transform.Find("DrogozDisplayModel");
                displayModelRoot = displayModel ? displayModel.gameObject : null;
                CharacterSelectSurvivorPreviewDisplayController bundledPreview =
                    displayPrefab.GetComponent<CharacterSelectSurvivorPreviewDisplayController>();
                if (!bundledPreview)
                {
                    bundledPreview = displayPrefab.AddComponent<CharacterSelectSurvivorPreviewDisplayController>();
                }
                bundledPreview.bodyPrefab = bodyPrefab;

                SetupDisplayModel();
                return;
            }

            if (modelPrefab)
            {
                displayPrefab = new GameObject(DisplayName);
                // Built path: a fresh root holding a clone of the body model, kept across stage
                // loads like the cloned prefabs.
                UnityEngine.Object.DontDestroyOnLoad(displayPrefab);
                // The false argument asks R2API's InstantiateClone not to register the clone for
                // networking.
                displayModelRoot = PrefabAPI.InstantiateClone(modelPrefab, "DrogozDisplayModel", false);
                displayModelRoot.transform.SetParent(displayPrefab.transform, false);
                CharacterSelectSurvivorPreviewDisplayController preview =
                    displayPrefab.AddComponent<CharacterSelectSurvivorPreviewDisplayController>();
                preview.bodyPrefab = bodyPrefab;

                SetupDisplayModel();
                // The built root is left inactive once setup is done.
                displayPrefab.SetActive(false);
                return;
            }

            // WaitForCompletion makes the Addressables load synchronous; a failed load throws
            // because the survivor cannot be registered without a display.
            GameObject commandoDisplay = Addressables
                .LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoDisplay.prefab")
                .WaitForCompletion();
            if (!commandoDisplay)
            {
                throw new System.InvalidOperationException("Could not load the Commando display.");
            }

            displayPrefab = PrefabAPI.InstantiateClone(commandoDisplay, DisplayName, false);
            CharacterSelectSurvivorPreviewDisplayController commandoPreview =
                displayPrefab.GetComponent<CharacterSelectSurvivorPreviewDisplayController>();
            if (commandoPreview)
            {
                commandoPreview.bodyPrefab = bodyPrefab;
            }
        }

        /// <summary>
        /// Turns the display model into a standalone CharacterModel with no body and one renderer
        /// info per skinned renderer. It adds a default skin that copies the body's default name
        /// and icon, and a dimmer Terrormorph variant without emission when the body has a second
        /// skin and the bundle holds that model. The animator is posed at the start of Idle with
        /// Aim layers off, then disabled so the pose holds. Finally the model is lifted so its
        /// lowest point meets the parent's origin height. Throws if there is no skinned renderer.
        /// </summary>
        private void SetupDisplayModel()
        {
            GameObject displayModelObject = displayModelRoot ? displayModelRoot : displayPrefab;
            // Multiplied, so the display ends up 1.2 times whatever scale it already had.
            displayModelObject.transform.localScale *= 1.2f;

            CharacterModel characterModel = displayModelObject.GetComponentInChildren<CharacterModel>();
            if (!characterModel)
            {
                characterModel = displayModelObject.AddComponent<CharacterModel>();
            }

            // The display has no CharacterBody, so body is cleared, visibility is forced to
            // visible and temporary overlays are removed.
            characterModel.body = null;
            characterModel.visibility = VisibilityLevel.Visible;
            characterModel.temporaryOverlays.Clear();

            SkinnedMeshRenderer[] renderers =
                displayModelObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (renderers.Length == 0)
            {
                throw new System.InvalidOperationException("Drogoz display has no SkinnedMeshRenderer.");
            }

            CharacterModel.RendererInfo[] infos = new CharacterModel.RendererInfo[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                infos[i] = new CharacterModel.RendererInfo
                {
                    renderer = renderers[i],
                    defaultMaterial = renderers[i].sharedMaterial,
                    ignoreOverlays = false
                };
            }
            characterModel.baseRendererInfos = infos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.baseLightInfos = System.Array.Empty<CharacterModel.LightInfo>();

            if (!displayModelObject.GetComponent<DrogozDisplayAnimation>())
            {
                displayModelObject.AddComponent<DrogozDisplayAnimation>();
            }

            Animator animator = displayPrefab.GetComponentInChildren<Animator>();
            ModelSkinController skinController =
                characterModel.GetComponent<ModelSkinController>();
            if (!skinController)
            {
                skinController = characterModel.gameObject.AddComponent<ModelSkinController>();
            }

            ModelSkinController bodySkinController =
                prefabCharacterModel.GetComponent<ModelSkinController>();
            // When the body has no skin controller, bodySkins is null and the display default
            // keeps a null icon and no name token from the body.
            SkinDef[] bodySkins = bodySkinController ? bodySkinController.skins : null;
            SkinDef displaySkin = Skins.CreateSkinDef(
                "DrogozDefault",
                null,
                characterModel.baseRendererInfos,
                characterModel.gameObject);
            if (bodySkins != null && bodySkins.Length > 0 && bodySkins[0])
            {
                displaySkin.icon = bodySkins[0].icon;
                displaySkin.nameToken = bodySkins[0].nameToken;
            }
            SetMeshReplacementsToCurrent(displaySkin, displayModelObject.transform);
            SetGameObjectActivation(
                displaySkin,
                displayModelObject.transform,
                "7_MICGlass_1_0_0",
                true);
            SkinDef[] displaySkins = new SkinDef[] { displaySkin };

            // Built against the display's own renderers, reusing the body skin's icon, with
            // brightness 0.55 and emission scale 0, so CreateSkinMaterial makes darker copies with
            // emission turned off.
            if (bodySkins != null && bodySkins.Length > 1 && bodySkins[1])
            {
                GameObject terrormorphPrefab = assetBundle
                    ? assetBundle.LoadAsset<GameObject>("mdlDrogozTerrormorph")
                    : null;
                if (terrormorphPrefab)
                {
                    SkinDef displayTerrormorph = BuildTerrormorphSkin(
                        bodySkins[1].icon,
                        terrormorphPrefab,
                        displayModelObject.transform,
                        characterModel.baseRendererInfos,
                        characterModel.gameObject,
                        materialBrightness: 0.55f,
                        emissionScale: 0f);
                    if (displayTerrormorph)
                    {
                        displaySkins = new SkinDef[] { displaySkin, displayTerrormorph };
                    }
                }
            }

            skinController.skins = displaySkins;

            if (animator)
            {
                skinController.animatorControllerRef.directRef = animator.runtimeAnimatorController;
                skinController.avatarRef.directRef = animator.avatar;
                // Rebind, playing Idle from time 0 and Update(0) evaluate the first Idle frame at
                // once. Disabling the animator afterwards freezes that pose, and the Aim layers at
                // weight 0 contribute nothing to it.
                animator.Rebind();
                for (int i = 0; i < animator.layerCount; i++)
                {
                    if (animator.GetLayerName(i) == "Aim")
                    {
                        animator.SetLayerWeight(i, 0f);
                    }
                }
                animator.Play("Idle", 0, 0f);
                animator.Update(0f);
                animator.enabled = false;
            }

            // Bounds are measured after posing, so the grounding below matches the frozen Idle
            // pose.
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            // The shift is in the parent's space; a model without a parent moves in world space.
            Vector3 localPosition = displayModelObject.transform.localPosition;
            Transform modelParent = displayModelObject.transform.parent;
            // Example: a lowest point at world y = -0.4 with parent scale 1 lifts the model by
            // 0.4, and with parent scale 2 by 0.2; the 0.01 floor guards against a zero scale.
            localPosition.y -= bounds.min.y / Mathf.Max(0.01f, modelParent ? modelParent.lossyScale.y : 1f);
            displayModelObject.transform.localPosition = localPosition;
        }

        /// <summary>
        /// Creates a master named DrogozMonsterMaster for this body, cloned from Commando's.
        /// </summary>
        private void InitializeCharacterMaster()
        {
            Prefabs.CloneDopplegangerMaster(bodyPrefab, "DrogozMonsterMaster", "Commando");
        }

        /// <summary>
        /// Public entry point that passes straight to Thrust.ReduceCooldown and returns its result
        /// unchanged.
        /// </summary>
        public bool ReduceThrustCooldown(CharacterBody body, float seconds)
        {
            return Thrust.ReduceCooldown(body, seconds);
        }

        /// <summary>
        /// Final step of Initialize; it needs both prefabs to be set. The sort position and primary
        /// colour match the values in CreateBodyInfo, and no unlockable is attached.
        /// </summary>
        private void RegisterSurvivor()
        {
            survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = new Color(1f, 0.45f, 0.1f);
            survivorDef.cachedName = "Drogoz";
            survivorDef.displayNameToken = "PERSONAL_DROGOZ_NAME";
            survivorDef.descriptionToken = "PERSONAL_DROGOZ_DESCRIPTION";
            survivorDef.outroFlavorToken = "PERSONAL_DROGOZ_OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = "PERSONAL_DROGOZ_OUTRO_FAILURE";
            survivorDef.desiredSortPosition = 100f;
            survivorDef.unlockableDef = null;

            Content.AddSurvivorDef(survivorDef);
            Log.Message("Registered the Drogoz survivor and skill loadout.");
        }
    }
}
