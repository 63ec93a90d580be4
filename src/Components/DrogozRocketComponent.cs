/*
 * Customizes a rocket projectile's explosion and what follows it. Awake hooks two events on the
 * ProjectileImpactExplosion. Before the blast, non-salvo radius is scaled and a per-hit callback
 * sets proc coefficients and splits direct hits from splash. After it come effects, sound,
 * fire-spit detonation, self knockback and optional self damage. OnProjectileImpact records the
 * directly struck health component and detonates any fire spit it touched, while FixedUpdate polls
 * for nearby fire spits. The handled flag makes the explosion handling run once, and salvo rockets
 * unregister from the owner's salvo mode exactly once.
 */
using RoR2;
using RoR2.Projectile;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    public class DrogozRocketComponent : MonoBehaviour, IProjectileImpactBehavior
    {
        public float selfKnockbackForce;
        public float selfKnockbackRadius;
        /// <summary>
        /// Scales the x and z parts of the self-knockback direction; 1 leaves the push unchanged.
        /// </summary>
        public float selfKnockbackHorizontal = 1f;
        public bool allowSelfDamage;
        /// <summary>
        /// Fraction of the projectile's damage dealt back to the owner when allowSelfDamage is set.
        /// </summary>
        public float selfDamageMultiplier = 0.25f;
        public bool salvo;
        public GameObject explosionEffect;
        public GameObject terrormorphExplosionEffect;
        public GameObject defaultExplosionEffect;

        private ProjectileImpactExplosion explosion;
        private ProjectileController controller;
        private ProjectileDamage damage;
        /// <summary>
        /// Health component of the hurtbox the rocket struck. Blast hits on it get direct proc,
        /// full projectile damage and no splash tag.
        /// </summary>
        private HealthComponent directTarget;
        private bool handled;
        private bool impactSoundPlayed;
        /// <summary>
        /// HandleExplosion and OnDestroy both call UnregisterSalvoRocket, so this flag keeps the
        /// salvo counter from dropping twice.
        /// </summary>
        private bool salvoRocketUnregistered;
        private float nextContactCheck;

        private void Awake()
        {
            explosion = GetComponent<ProjectileImpactExplosion>();
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            salvoRocketUnregistered = false;
            if (explosion)
            {
                explosion.OnModifyBlastAttack += ConfigureBlastDamage;
                explosion.OnProjectileExplosion += HandleExplosion;
            }
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (handled) return;
            // The impact sound plays before the server check, so any instance that sees the
            // collision hears it once.
            if (impactInfo.collider && !impactSoundPlayed)
            {
                impactSoundPlayed = true;
                DrogozSounds.PlayRocketImpact(impactInfo.estimatedPointOfImpact);
            }
            if (!NetworkServer.active || !impactInfo.collider || !controller) return;
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            DrogozFireSpitComponent fireSpit = impactInfo.collider.GetComponentInParent<DrogozFireSpitComponent>();
            // A fire-spit hit takes priority: the spit detonates, the rocket explodes, and no
            // direct target is recorded.
            if (fireSpit)
            {
                fireSpit.Detonate();
                ExplodeOnFireSpit();
                return;
            }
            // Hits on the owner's own hurtbox are not treated as direct hits.
            if (!hurtBox || !hurtBox.healthComponent ||
                hurtBox.healthComponent.gameObject == controller.owner) return;
            directTarget = hurtBox.healthComponent;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || handled || !controller || !controller.owner ||
                !controller.teamFilter || Time.time < nextContactCheck) return;
            // Throttles the fire-spit proximity check to every 0.05 s within a 0.75 radius.
            nextContactCheck = Time.time + 0.05f;
            DrogozFireSpitComponent.DetonateOnRocketContact(transform.position, 0.75f,
                controller.owner, controller.teamFilter.teamIndex, gameObject);
        }

        public void ExplodeOnFireSpit()
        {
            if (handled || !NetworkServer.active) return;
            if (explosion)
            {
                explosion.Detonate();
            }
            else
            {
                NetworkServer.Destroy(gameObject);
            }
            handled = true;
        }

        private void ConfigureBlastDamage(BlastAttack attack)
        {
            CharacterBody ownerBody = controller && controller.owner
                ? controller.owner.GetComponent<CharacterBody>()
                : null;
            // Salvo rockets keep their base blast radius.
            if (ownerBody && !salvo) attack.radius = DrogozCards.GetRocketRadius(ownerBody, attack.radius);
            // The earlier callback runs first, so this code adds the direct/splash marking on top
            // of any prior changes.
            BlastAttack.ModifyBlastInfoCallback previous = attack.modifyOutgoingBlastInfoCallback;
            attack.modifyOutgoingBlastInfoCallback = delegate (ref BlastAttack.BlastAttackDamageInfo blastInfo, BlastAttack.HitPoint hitPoint)
            {
                previous?.Invoke(ref blastInfo, hitPoint);
                MarkBlastHit(ref blastInfo, hitPoint);
            };
        }

        private void MarkBlastHit(ref BlastAttack.BlastAttackDamageInfo blastInfo,BlastAttack.HitPoint hitPoint)
        {
            bool isDirect = directTarget && blastInfo.hitHealthComponent == directTarget;
            // The proc coefficient comes from one of four config values and is clamped to 0..1.
            blastInfo.procCoefficient = Mathf.Clamp01(isDirect
                ? (salvo ? DrogozConfig.SalvoDirectProc.Value : DrogozConfig.RocketDirectProc.Value)
                : (salvo ? DrogozConfig.SalvoSplashProc.Value : DrogozConfig.RocketSplashProc.Value));
            if (isDirect)
            {
                DamageAPI.RemoveModdedDamageType(ref blastInfo.damageType, DrogozDamageTypes.RocketSplash);
                if (damage) blastInfo.damage = damage.damage;
                // Direct hits drop the BonusToLowHealth flag and use the projectile's own damage
                // instead of the blast value.
                blastInfo.damageType.damageType &= ~DamageType.BonusToLowHealth;
                return;
            }

            DamageAPI.AddModdedDamageType(ref blastInfo.damageType, DrogozDamageTypes.RocketSplash);
        }

        private void HandleExplosion(BlastAttack attack, BlastAttack.Result result)
        {
            if (handled) return;
            handled = true;
            UnregisterSalvoRocket();
            CharacterBody ownerBody = controller && controller.owner
                ? controller.owner.GetComponent<CharacterBody>()
                : null;
            float visualRadius = Mathf.Max(0.1f, attack.radius);
            // Skin index 1 picks the alternate explosion effect, drawn at 0.95 of the blast
            // radius.
            GameObject selectedExplosion = ownerBody && ownerBody.skinIndex == 1
                ? terrormorphExplosionEffect
                : defaultExplosionEffect;
            if (selectedExplosion)
                EffectManager.SpawnEffect(selectedExplosion,
                    new EffectData { origin = transform.position, scale = visualRadius * 0.95f }, true);
            if (explosionEffect)
                EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = visualRadius }, true);
            DrogozSounds.PlayRocketExplosion(transform.position);
            // Spit detonation, knockback and self damage happen only on the server.
            if (!NetworkServer.active || !controller || !controller.owner) return;
            DrogozFireSpitComponent.DetonateSpitsInRadius(
                transform.position,attack.radius,controller.owner,controller.teamFilter.teamIndex);
            if (!ownerBody || !ownerBody.healthComponent || !ownerBody.characterMotor) return;
            Vector3 ownerPosition = ownerBody.corePosition + Vector3.up * 0.5f;
            // Uses the larger of the two radii: with selfKnockbackRadius 5 and blast radius 8, an
            // owner 6 units away is still pushed.
            float effectiveKnockbackRadius = Mathf.Max(selfKnockbackRadius, attack.radius);
            if (effectiveKnockbackRadius <= 0f ||
                Vector3.Distance(ownerPosition, transform.position) > effectiveKnockbackRadius)
                return;
            CharacterMotor motor = ownerBody.characterMotor;
            Vector3 direction = ownerPosition - transform.position;
            // If the owner sits on the blast point, the push goes straight up.
            if (direction.sqrMagnitude < 0.001f) direction = Vector3.up;
            direction.Normalize();
            // A falling owner has downward velocity cleared and any downward push flattened, so
            // the push does not add to the fall.
            if (motor.velocity.y < 0f)
            {
                motor.velocity.y = 0f;
                if (direction.y < 0f) direction.y = 0f;
            }
            direction.x *= selfKnockbackHorizontal;
            direction.z *= selfKnockbackHorizontal;
            // Negative force counts as zero; only non-salvo rockets apply the card knockback
            // multiplier.
            float knockback = Mathf.Max(0f, selfKnockbackForce) *
                (salvo ? 1f : DrogozCards.GetRocketSelfKnockbackMultiplier(ownerBody));
            motor.ApplyForce(direction * knockback, true, false);
            if (allowSelfDamage && damage)
            {
                // Self damage carries no proc, no crit and no force, and is tagged as Primary
                // damage.
                DamageInfo selfDamage = new DamageInfo
                {
                    attacker = controller.owner,
                    inflictor = gameObject,
                    position = transform.position,
                    damage = damage.damage * Mathf.Max(0f, selfDamageMultiplier),
                    crit = false,
                    procCoefficient = 0f,
                    force = Vector3.zero,
                    damageType = DamageType.Generic
                };
                selfDamage.damageType.damageSource = DamageSource.Primary;
                ownerBody.healthComponent.TakeDamage(selfDamage);
            }
        }

        private void UnregisterSalvoRocket()
        {
            if (!salvo || salvoRocketUnregistered) return;
            salvoRocketUnregistered = true;
            if (!NetworkServer.active || !controller || !controller.owner) return;
            DrogozSalvoModeComponent salvoMode = controller.owner.GetComponent<DrogozSalvoModeComponent>();
            if (salvoMode) salvoMode.UnregisterRocket();
        }

        private void OnDestroy()
        {
            UnregisterSalvoRocket();
        }
    }
}
