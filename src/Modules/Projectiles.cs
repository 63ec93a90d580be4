/*
 * Builds the survivor's projectile prefabs once at load by cloning the game's Toolbot
 * grenade-launcher projectile and reconfiguring the clones. Init creates the primary rocket,
 * clones that finished rocket into the Salvo rocket, and then builds the Fire Spit projectiles
 * from the same Toolbot source. Fire Spit setup also loads the bundle's explosion effects and
 * writes them into the rocket prefabs, so it must run after both rockets exist. Most values come
 * from DrogozConfig and are clamped to a floor. Each prefab is kept in a static field and
 * registered through Content. Sounds are initialised last from the same asset bundle.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using BlastFalloffModel = RoR2.BlastAttack.FalloffModel;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Holds a child name, a material and two flags for a renderer; nothing in this file reads or
    /// writes it.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;

        public bool dontHotpoo;
        public bool ignoreOverlays;
    }

    internal static class Projectiles
    {
        /// <summary>
        /// All four prefabs stay null until Init builds them, and they are shared by every caller
        /// afterwards.
        /// </summary>
        internal static GameObject RocketPrefab;
        internal static GameObject SalvoRocketPrefab;
        internal static GameObject FireSpitPrefab;
        /// <summary>
        /// Stays null when the bundle has no matDrogozFireSpitDefault material, so callers must be
        /// ready for a missing default variant.
        /// </summary>
        internal static GameObject FireSpitPrefabDefault;

        /// <summary>
        /// Setup is synchronous: each Addressables load blocks on WaitForCompletion before its
        /// result is used.
        /// </summary>
        internal static void Init()
        {
            // RocketPrefab is only assigned once the Toolbot source has loaded, so a second call
            // returns here and no prefab is cloned or registered twice.
            if (RocketPrefab)
                return;

            GameObject toolbotRocket = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion();
            // If the source fails to load, nothing is built: all four prefab fields stay null and
            // the sound setup below is skipped too.
            if (!toolbotRocket)
            {
                Log.Error("Could not load the Toolbot rocket projectile.");
                return;
            }

            RocketPrefab = PrefabAPI.InstantiateClone(toolbotRocket, "DrogozRocketProjectile", true);

            ProjectileController projectileController = RocketPrefab.GetComponent<ProjectileController>();
            // Clearing the start sound stops the clone from playing the Toolbot launch sound when
            // it spawns.
            if (projectileController)
                projectileController.startSound = string.Empty;

            ProjectileDamage projectileDamage = RocketPrefab.GetComponent<ProjectileDamage>();
            projectileDamage.damageType = new DamageTypeCombo(RoR2.DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
            // The lower bound of 0 keeps a negative config value from pulling targets toward the
            // blast; 1 is the lower bound for speed, so a config of 0 still gives a rocket that
            // moves.
            projectileDamage.force = Mathf.Max(0f, DrogozConfig.RocketForce.Value);

            ProjectileSimple projectileSimple = RocketPrefab.GetComponent<ProjectileSimple>();
            projectileSimple.desiredForwardSpeed = Mathf.Max(1f, DrogozConfig.RocketSpeed.Value);
            projectileSimple.lifetime = 20f;
            projectileSimple.updateAfterFiring = false;

            // The explosion is reset field by field so nothing inherited from the Toolbot grenade
            // remains: there are no child projectiles or DoT, and a blast radius of at least 0.5
            // (a config of 0.2 becomes 0.5).
            ProjectileImpactExplosion explosion = RocketPrefab.GetComponent<ProjectileImpactExplosion>();
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.blastRadius = Mathf.Max(0.5f, DrogozConfig.RocketRadius.Value);
            explosion.bonusBlastForce = Vector3.zero;
            explosion.childrenCount = 0;
            explosion.childrenDamageCoefficient = 0f;
            explosion.childrenProjectilePrefab = null;
            explosion.fireChildren = false;
            explosion.applyDot = false;
            explosion.destroyOnEnemy = true;
            explosion.detonateOnEnemy = false;
            explosion.destroyOnWorld = true;
            explosion.impactOnWorld = true;
            explosion.lifetime = 12f;
            explosion.lifetimeRandomOffset = 0f;
            explosion.lifetimeAfterImpact = 0f;
            explosion.timerAfterImpact = false;
            explosion.lifetimeExpiredSound = null;

            GameObject vanillaOmni = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab").WaitForCompletion();
            // The component's own impact and explosion effects are cleared, and the Omni VFX
            // loaded above is handed to DrogozRocketComponent instead.
            explosion.impactEffect = null;
            explosion.explosionEffect = null;
            explosion.blastAttackerFiltering = AttackerFiltering.NeverHitSelf;
            // The RocketUseFalloff setting chooses Linear falloff when true and no falloff at all
            // when false.
            explosion.falloffModel = DrogozConfig.RocketUseFalloff.Value ? BlastFalloffModel.Linear : BlastFalloffModel.None;

            DrogozRocketComponent rocketComponent = RocketPrefab.AddComponent<DrogozRocketComponent>();
            rocketComponent.selfKnockbackForce = Mathf.Max(0f, DrogozConfig.RocketSelfKnockback.Value);
            rocketComponent.selfKnockbackHorizontal = Mathf.Max(0f, DrogozConfig.RocketSelfKnockbackHorizontal.Value);
            // Copied from the already clamped blast radius, so these two lines must stay after the
            // radius is set or the knockback radius would hold the Toolbot value.
            rocketComponent.selfKnockbackRadius = explosion.blastRadius;
            rocketComponent.allowSelfDamage = DrogozConfig.RocketSelfDamage.Value;
            rocketComponent.selfDamageMultiplier = Mathf.Max(0f, DrogozConfig.RocketSelfDamageMultiplier.Value);
            rocketComponent.explosionEffect = vanillaOmni;

            // The check keeps a second tracker from being added if the source already carries one.
            if (!RocketPrefab.GetComponent<DrogozSalvoCardTracker>())
                RocketPrefab.AddComponent<DrogozSalvoCardTracker>();

            Content.AddProjectilePrefab(RocketPrefab);
            Log.Message("Created the Drogoz rocket projectile.");

            // The Salvo rocket is cloned from the fully configured primary rocket, so it shares
            // every setting above except the fields overridden next.
            SalvoRocketPrefab = PrefabAPI.InstantiateClone(RocketPrefab, "DrogozSalvoRocketProjectile", true);

            ProjectileImpactExplosion salvoExplosion = SalvoRocketPrefab.GetComponent<ProjectileImpactExplosion>();
            salvoExplosion.blastRadius = Mathf.Max(0.5f, DrogozConfig.SalvoRadius.Value);
            // Salvo uses its own radius (also at least 0.5) and SweetSpot falloff whatever
            // RocketUseFalloff says.
            salvoExplosion.falloffModel = BlastFalloffModel.SweetSpot;

            DrogozRocketComponent salvoRocketComponent = SalvoRocketPrefab.GetComponent<DrogozRocketComponent>();
            if (salvoRocketComponent)
            {
                // The clone still holds the primary rocket's knockback radius, so it is synced
                // again to the Salvo blast radius.
                salvoRocketComponent.selfKnockbackRadius = salvoExplosion.blastRadius;
                salvoRocketComponent.salvo = true;
            }

            // The clone normally has the tracker already from the primary rocket, so this check
            // keeps it at one.
            if (!SalvoRocketPrefab.GetComponent<DrogozSalvoCardTracker>())
                SalvoRocketPrefab.AddComponent<DrogozSalvoCardTracker>();

            Content.AddProjectilePrefab(SalvoRocketPrefab);
            Log.Message("Created the Drogoz Salvo rocket projectile.");

            // This must come after both rockets are created, because Fire Spit setup writes its
            // explosion effects into their DrogozRocketComponent instances.
            CreateFireSpitPrefab(toolbotRocket);

            AssetBundle assetBundle = Asset.LoadAssetBundle("drogozassetbundle");
            DrogozSounds.Init(assetBundle);
        }

        /// <summary>
        /// Starts from the raw Toolbot projectile, not the rocket. It swaps in a bundle model,
        /// removes the inherited explosion behaviour and scales the hitbox. It then prepares three
        /// bundle effects, builds a ghost, and optionally makes a recoloured default variant.
        /// </summary>
        private static void CreateFireSpitPrefab(GameObject source)
        {
            FireSpitPrefab = PrefabAPI.InstantiateClone(source, "DrogozFireSpitProjectile", true);

            AssetBundle assetBundle = Asset.LoadAssetBundle("drogozassetbundle");
            GameObject blobModel = assetBundle ? assetBundle.LoadAsset<GameObject>("mdlDrogozFireSpit") : null;
            // When the model is found, every inherited renderer is hidden, including inactive
            // ones, and the blob is parented at the prefab root. Without the model, the Toolbot
            // visuals stay visible.
            if (blobModel)
            {
                Renderer[] existingVisuals = FireSpitPrefab.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < existingVisuals.Length; i++)
                    existingVisuals[i].enabled = false;

                GameObject blobVisual = Object.Instantiate(blobModel, FireSpitPrefab.transform, false);
                blobVisual.name = "DrogozFireSpitBlob";
                ConfigureFireSpitVisual(blobVisual);
            }
            else
            {
                Log.Warning("Drogoz Fire Spit blob model was not found in the asset bundle.");
            }

            // The `is` checks also match subclasses of the two types. DestroyImmediate removes
            // them at once instead of at the end of the frame, so later lookups and the clones
            // made below no longer carry them.
            MonoBehaviour[] rootComponents = FireSpitPrefab.GetComponents<MonoBehaviour>();
            for (int i = 0; i < rootComponents.Length; i++)
            {
                if (rootComponents[i] is ProjectileExplosion || rootComponents[i] is ProjectileSingleTargetImpact)
                    Object.DestroyImmediate(rootComponents[i]);
            }

            ProjectileDamage projectileDamage = FireSpitPrefab.GetComponent<ProjectileDamage>();
            // Damage is tagged as Secondary, unlike the rockets, which are tagged Primary.
            projectileDamage.damageType = new DamageTypeCombo(RoR2.DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
            projectileDamage.force = Mathf.Max(0f, DrogozConfig.FireSpitForce.Value);

            Rigidbody rigidbody = FireSpitPrefab.GetComponent<Rigidbody>();
            // With gravity off the spit keeps a straight path instead of the inherited grenade
            // arc.
            if (rigidbody)
                rigidbody.useGravity = false;

            // The scale is at least 1, so the hitbox can only grow: at a config of 2 a sphere of
            // radius 0.5 becomes 1, a capsule doubles both radius and height, and a box doubles on
            // every axis.
            float hitboxScale = Mathf.Max(1f, DrogozConfig.FireSpitHitboxScale.Value);
            Collider[] colliders = FireSpitPrefab.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider is SphereCollider sphere)
                {
                    sphere.radius *= hitboxScale;
                    continue;
                }
                if (collider is CapsuleCollider capsule)
                {
                    capsule.radius *= hitboxScale;
                    capsule.height *= hitboxScale;
                    continue;
                }
                if (collider is BoxCollider box)
                    box.size *= hitboxScale;
            }
            // The fallback is used only when the prefab has no collider at all; it is a trigger
            // sphere of 0.4 times the scale, so a scale of 1.5 gives a radius of 0.6.
            if (colliders.Length == 0)
            {
                SphereCollider sphereCollider = FireSpitPrefab.AddComponent<SphereCollider>();
                sphereCollider.radius = 0.4f * hitboxScale;
                sphereCollider.isTrigger = true;
            }

            ProjectileSimple projectileSimple = FireSpitPrefab.GetComponent<ProjectileSimple>();
            projectileSimple.desiredForwardSpeed = Mathf.Max(1f, DrogozConfig.FireSpitSpeed.Value);
            projectileSimple.lifetime = 20f;
            projectileSimple.updateAfterFiring = false;

            DrogozFireSpitComponent fireSpitComponent = FireSpitPrefab.AddComponent<DrogozFireSpitComponent>();
            // The same Omni VFX fills both fields; the bundle effects loaded below are assigned to
            // separate fields on the component.
            GameObject vanillaOmni = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab").WaitForCompletion();
            fireSpitComponent.vanillaExplosionEffect = vanillaOmni;
            fireSpitComponent.explosionEffect = vanillaOmni;

            // This and the other two effects below are changed on the bundle asset itself, not on
            // a clone, and each check before an AddComponent keeps repeated setup from stacking
            // duplicates.
            GameObject terrormorphExplosion = assetBundle ? assetBundle.LoadAsset<GameObject>("fxDrogozFireSpitExplosion") : null;
            if (terrormorphExplosion)
            {
                if (!terrormorphExplosion.GetComponent<DestroyOnTimer>())
                    terrormorphExplosion.AddComponent<DestroyOnTimer>().duration = 1.5f;

                EffectComponent effectComponent = terrormorphExplosion.GetComponent<EffectComponent>();
                if (!effectComponent)
                    effectComponent = terrormorphExplosion.AddComponent<EffectComponent>();
                // applyScale lets the scale in the effect's spawn data resize the effect.
                effectComponent.applyScale = true;

                if (!terrormorphExplosion.GetComponent<NetworkIdentity>())
                    terrormorphExplosion.AddComponent<NetworkIdentity>();
                if (!terrormorphExplosion.GetComponent<VFXAttributes>())
                    terrormorphExplosion.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;

                // When the option is on, particles auto-play at reduced size and spread. For
                // example, a constant start size of 2 becomes 0.7, a start speed of 8 becomes 2
                // and a shape radius of 1 becomes 0.2. When it is off, particles neither play on
                // awake nor render, and any live ones are cleared.
                bool terrormorphParticles = DrogozConfig.FireSpitTerrormorphParticles.Value;
                ParticleSystem[] particleSystems = terrormorphExplosion.GetComponentsInChildren<ParticleSystem>(true);
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    ParticleSystem.MainModule main = particleSystems[i].main;
                    main.playOnAwake = terrormorphParticles;
                    if (terrormorphParticles)
                    {
                        main.startSize = ScaleMinMaxCurve(main.startSize, 0.35f);
                        main.startSpeed = ScaleMinMaxCurve(main.startSpeed, 0.25f);
                        ParticleSystem.ShapeModule shape = particleSystems[i].shape;
                        shape.radius *= 0.2f;
                    }
                    else
                    {
                        particleSystems[i].Clear();
                    }
                }

                ParticleSystemRenderer[] particleRenderers = terrormorphExplosion.GetComponentsInChildren<ParticleSystemRenderer>(true);
                for (int i = 0; i < particleRenderers.Length; i++)
                    particleRenderers[i].enabled = terrormorphParticles;

                // Only a direct child named Flash is searched for; when it exists it gets a
                // DrogozExplosionFlash with a 0.15 second duration.
                Transform flash = terrormorphExplosion.transform.Find("Flash");
                if (flash)
                {
                    DrogozExplosionFlash flashComponent = flash.GetComponent<DrogozExplosionFlash>();
                    if (!flashComponent)
                        flashComponent = flash.gameObject.AddComponent<DrogozExplosionFlash>();
                    flashComponent.duration = 0.15f;
                }

                Content.CreateAndAddEffectDef(terrormorphExplosion);
                fireSpitComponent.terrormorphExplosionEffect = terrormorphExplosion;

                // The rockets receive the same effect reference as the Fire Spit, so all three
                // projectiles share one registered effect.
                DrogozRocketComponent rocketComponent = RocketPrefab.GetComponent<DrogozRocketComponent>();
                if (rocketComponent)
                    rocketComponent.terrormorphExplosionEffect = terrormorphExplosion;

                DrogozRocketComponent salvoRocketComponent = SalvoRocketPrefab.GetComponent<DrogozRocketComponent>();
                if (salvoRocketComponent)
                    salvoRocketComponent.terrormorphExplosionEffect = terrormorphExplosion;
            }

            // Set up like the effect above but with a shorter 0.6 second timer, and its particles
            // are always kept off whatever the config says.
            GameObject orangeExplosion = assetBundle ? assetBundle.LoadAsset<GameObject>("fxDrogozFireSpitOrangeExplosion") : null;
            if (orangeExplosion)
            {
                if (!orangeExplosion.GetComponent<DestroyOnTimer>())
                    orangeExplosion.AddComponent<DestroyOnTimer>().duration = 0.6f;

                EffectComponent effectComponent = orangeExplosion.GetComponent<EffectComponent>();
                if (!effectComponent)
                    effectComponent = orangeExplosion.AddComponent<EffectComponent>();
                effectComponent.applyScale = true;

                if (!orangeExplosion.GetComponent<NetworkIdentity>())
                    orangeExplosion.AddComponent<NetworkIdentity>();
                if (!orangeExplosion.GetComponent<VFXAttributes>())
                    orangeExplosion.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;

                ParticleSystem[] particleSystems = orangeExplosion.GetComponentsInChildren<ParticleSystem>(true);
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    ParticleSystem.MainModule main = particleSystems[i].main;
                    main.playOnAwake = false;
                    particleSystems[i].Clear();
                }

                ParticleSystemRenderer[] particleRenderers = orangeExplosion.GetComponentsInChildren<ParticleSystemRenderer>(true);
                for (int i = 0; i < particleRenderers.Length; i++)
                    particleRenderers[i].enabled = false;

                Transform flash = orangeExplosion.transform.Find("Flash");
                if (flash)
                {
                    DrogozExplosionFlash flashComponent = flash.GetComponent<DrogozExplosionFlash>();
                    if (!flashComponent)
                        flashComponent = flash.gameObject.AddComponent<DrogozExplosionFlash>();
                    flashComponent.duration = 0.15f;
                }

                Content.CreateAndAddEffectDef(orangeExplosion);
                fireSpitComponent.defaultExplosionEffect = orangeExplosion;

                DrogozRocketComponent rocketComponent = RocketPrefab.GetComponent<DrogozRocketComponent>();
                if (rocketComponent)
                    rocketComponent.defaultExplosionEffect = orangeExplosion;

                DrogozRocketComponent salvoRocketComponent = SalvoRocketPrefab.GetComponent<DrogozRocketComponent>();
                if (salvoRocketComponent)
                    salvoRocketComponent.defaultExplosionEffect = orangeExplosion;
            }

            // The impact effect gets only a 0.6 second timer, an EffectComponent and a
            // NetworkIdentity; unlike the two explosions, applyScale is not set on it.
            GameObject impactEffect = assetBundle ? assetBundle.LoadAsset<GameObject>("fxDrogozFireSpitImpact") : null;
            if (impactEffect)
            {
                if (!impactEffect.GetComponent<DestroyOnTimer>())
                    impactEffect.AddComponent<DestroyOnTimer>().duration = 0.6f;
                if (!impactEffect.GetComponent<EffectComponent>())
                    impactEffect.AddComponent<EffectComponent>();
                if (!impactEffect.GetComponent<NetworkIdentity>())
                    impactEffect.AddComponent<NetworkIdentity>();
                Content.CreateAndAddEffectDef(impactEffect);
                fireSpitComponent.impactEffect = impactEffect;
            }

            ProjectileController fireSpitController = FireSpitPrefab.GetComponent<ProjectileController>();
            if (fireSpitController)
            {
                // Client prediction is turned off for this projectile, and its inherited launch
                // sound is cleared as on the rockets.
                fireSpitController.allowPrediction = false;
                fireSpitController.startSound = string.Empty;

                // The ghost is a separate registered clone of the bundle model, so it is only
                // built when the model loaded. Otherwise the controller keeps the Toolbot ghost.
                GameObject fireGhostModel = blobModel ? PrefabAPI.InstantiateClone(blobModel, "DrogozFireSpitGhost", true) : null;
                if (fireGhostModel)
                {
                    if (!fireGhostModel.GetComponent<NetworkIdentity>())
                        fireGhostModel.AddComponent<NetworkIdentity>();
                    if (!fireGhostModel.GetComponent<ProjectileGhostController>())
                        fireGhostModel.AddComponent<ProjectileGhostController>();
                    ConfigureFireSpitVisual(fireGhostModel);
                    // The address field is overwritten before the direct ghostPrefab is assigned,
                    // so the Toolbot ghost address is not kept alongside the new prefab.
                    fireSpitController.ghostPrefabAddress = new AssetReferenceT<GameObject>("");
                    fireSpitController.ghostPrefab = fireGhostModel;
                }
            }

            Material defaultMaterial = assetBundle ? assetBundle.LoadAsset<Material>("matDrogozFireSpitDefault") : null;
            if (defaultMaterial)
            {
                // Cloned after every step above, so the default variant shares the hitbox,
                // components and effects and differs only in material and ghost.
                FireSpitPrefabDefault = PrefabAPI.InstantiateClone(FireSpitPrefab, "DrogozFireSpitDefaultProjectile", true);
                Renderer[] defaultRenderers = FireSpitPrefabDefault.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < defaultRenderers.Length; i++)
                {
                    // Only enabled renderers are recoloured, so the Toolbot renderers hidden
                    // earlier keep their old material and stay hidden.
                    if (!defaultRenderers[i].enabled)
                        continue;
                    defaultRenderers[i].sharedMaterial = defaultMaterial;
                }

                ProjectileController defaultController = FireSpitPrefabDefault.GetComponent<ProjectileController>();
                // A default ghost is only made when the base Fire Spit received a ghost prefab;
                // every renderer on it is recoloured, whether enabled or not.
                if (defaultController && fireSpitController && fireSpitController.ghostPrefab)
                {
                    GameObject defaultGhost = PrefabAPI.InstantiateClone(fireSpitController.ghostPrefab, "DrogozFireSpitDefaultGhost", true);
                    Renderer[] ghostRenderers = defaultGhost.GetComponentsInChildren<Renderer>(true);
                    for (int i = 0; i < ghostRenderers.Length; i++)
                        ghostRenderers[i].sharedMaterial = defaultMaterial;
                    defaultController.ghostPrefabAddress = new AssetReferenceT<GameObject>("");
                    defaultController.ghostPrefab = defaultGhost;
                }

                // The default variant is registered before the base Fire Spit; neither one depends
                // on the other being registered first.
                Content.AddProjectilePrefab(FireSpitPrefabDefault);
            }

            Content.AddProjectilePrefab(FireSpitPrefab);
            Log.Message("Created the Drogoz Fire Spit projectiles.");
        }

        /// <summary>
        /// For the two curve modes the source's curve multiplier is multiplied by the scale.
        /// Constant modes are multiplied directly, so a constant start speed of 4 at scale 0.25
        /// becomes 1. Any other mode comes back unchanged.
        /// </summary>
        private static ParticleSystem.MinMaxCurve ScaleMinMaxCurve(ParticleSystem.MinMaxCurve source, float scale)
        {
            switch (source.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return new ParticleSystem.MinMaxCurve(source.constant * scale);
                case ParticleSystemCurveMode.TwoConstants:
                    return new ParticleSystem.MinMaxCurve(source.constantMin * scale, source.constantMax * scale);
                case ParticleSystemCurveMode.Curve:
                    return new ParticleSystem.MinMaxCurve(source.curveMultiplier * scale, source.curve);
                case ParticleSystemCurveMode.TwoCurves:
                    return new ParticleSystem.MinMaxCurve(source.curveMultiplier * scale, source.curveMin, source.curveMax);
            }
            return source;
        }

        /// <summary>
        /// Used for both the blob attached to the projectile and its ghost, so the two share
        /// placement, scale and shadow settings.
        /// </summary>
        private static void ConfigureFireSpitVisual(GameObject visual)
        {
            // Resetting the local transform centres the visual on its parent regardless of how the
            // model was saved.
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            // The scale has a floor of 0.1, so a config of 0 still leaves the blob visible at one
            // tenth size.
            visual.transform.localScale = Vector3.one * Mathf.Max(0.1f, DrogozConfig.FireSpitVisualScale.Value);

            // Shadows are turned off only on MeshRenderers; other renderer types under the visual
            // keep their settings.
            MeshRenderer[] meshRenderers = visual.GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                meshRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderers[i].receiveShadows = false;
            }

            // The check keeps a single DrogozFireSpitVisual even if the model already carries one.
            if (!visual.GetComponent<DrogozFireSpitVisual>())
                visual.AddComponent<DrogozFireSpitVisual>();
        }

    }
}
