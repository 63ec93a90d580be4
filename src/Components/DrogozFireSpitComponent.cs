/*
 * Drives a server-side fire-spit projectile. It falls under extra configurable gravity, expires
 * silently after a configured lifetime, and on impact either lands a single-target direct hit or
 * simply disappears. Every spit alive on the server is kept in a static list, so the static
 * DetonateSpitsInRadius and DetonateOnRocketContact can find spits of a given owner and team near
 * a point and call Detonate, which fires an area blast. Hits from both paths go through
 * ReportEnemy, which credits each enemy once per spit and grants mark, burn, heal and
 * cooldown-refund effects depending on whether the hit was direct or from the blast.
 */
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    public class DrogozFireSpitComponent : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Filled only on the server in OnEnable. Entries are removed on destroy and whenever a
        /// spit is consumed, expired or detonated, so the list holds only spits that can still be
        /// detonated.
        /// </summary>
        private static readonly List<DrogozFireSpitComponent> liveSpits =
            new List<DrogozFireSpitComponent>();
        /// <summary>
        /// One hitbox object is shared by all spits; it is moved to each impact point just before a
        /// direct-hit overlap attack fires.
        /// </summary>
        private static GameObject directHitBoxObject;
        private static HitBoxGroup directHitBoxGroup;

        public GameObject explosionEffect;
        public GameObject terrormorphExplosionEffect;
        public GameObject defaultExplosionEffect;
        public GameObject impactEffect;
        public GameObject vanillaExplosionEffect;
        private ProjectileController controller;
        private CharacterBody ownerBody;
        private ProjectileDamage damage;
        private Rigidbody rigidbody;
        private Collider[] colliders;
        private float age;
        /// <summary>
        /// The owner's damage stat, captured at Start; Detonate uses it only when the projectile's
        /// own damage is zero.
        /// </summary>
        private float shotBaseDamage;
        private bool detonated;
        /// <summary>
        /// Health components already credited by this spit; ReportEnemy does nothing for a repeat.
        /// </summary>
        private readonly HashSet<HealthComponent> reportedEnemies =
            new HashSet<HealthComponent>();
        /// <summary>
        /// Running totals across this spit's blast hits: healing is capped at 0.1 in total, and
        /// refunds at DrogozCards.ScentTrailRefundCap.
        /// </summary>
        private float sustainHealPercent;
        private float cooldownRefundUsed;
        /// <summary>
        /// Latches true once TryBeginScentTrailDetonation succeeds for this spit; until then it is
        /// retried for each new enemy.
        /// </summary>
        private bool scentTrailActive;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            rigidbody = GetComponent<Rigidbody>();
            colliders = GetComponentsInChildren<Collider>(true);
        }

        private void Start()
        {
            ownerBody = controller && controller.owner
                ? controller.owner.GetComponent<CharacterBody>() : null;
            if (ownerBody) shotBaseDamage = ownerBody.damage;
        }

        private void OnEnable()
        {
            if (NetworkServer.active && !liveSpits.Contains(this)) liveSpits.Add(this);
        }

        private void OnDestroy()
        {
            liveSpits.Remove(this);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || detonated) return;

            age += Time.fixedDeltaTime;
            // Lifetime is floored at 0.1 s, so a zero or negative setting cannot end the spit on
            // its first tick.
            if (age >= Mathf.Max(0.1f, DrogozConfig.FireSpitLifetime.Value))
            {
                Expire();
                return;
            }

            if (!rigidbody) return;
            // Extra downward acceleration scaled by config; a negative setting counts as 0.
            float scale = Mathf.Max(0f, DrogozConfig.FireSpitGravityScale.Value);
            rigidbody.AddForce(Physics.gravity * scale, ForceMode.Acceleration);
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Impacts are resolved only on the server, and at most once per spit.
            if (!NetworkServer.active || detonated || !impactInfo.collider || !controller)
                return;

            var hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox && hurtBox.healthComponent)
            {
                var health = hurtBox.healthComponent;
                // Touching the owner or a same-team hurtbox returns without consuming the spit, so
                // it keeps flying.
                if (health.gameObject == controller.owner) return;
                if (controller.teamFilter && hurtBox.teamIndex == controller.teamFilter.teamIndex)
                    return;

                if (damage)
                {
                    EnsureDirectHitBox();
                    directHitBoxObject.transform.position = impactInfo.estimatedPointOfImpact;
                    Vector3 hitPosition = impactInfo.estimatedPointOfImpact;
                    // Uses the projectile's damage and crit, and a proc coefficient scaled by
                    // FireSpitDirectProc and clamped to 0–1. The filter admits only the struck
                    // health component, so at most that one target is damaged, and every hit
                    // reports the impact point as its position.
                    var overlap = new OverlapAttack
                    {
                        attacker = controller.owner,
                        damage = damage.damage,
                        damageColorIndex = damage.damageColorIndex,
                        damageType = damage.damageType,
                        forceVector = Vector3.zero,
                        hitBoxGroup = directHitBoxGroup,
                        inflictor = gameObject,
                        isCrit = damage.crit,
                        procChainMask = controller.procChainMask,
                        procCoefficient = Mathf.Clamp01(
                            controller.procCoefficient * DrogozConfig.FireSpitDirectProc.Value),
                        teamIndex = controller.teamFilter.teamIndex,
                        attackOriginPreference = AttackOriginPreference.HitPosition,
                        attackerFiltering = AttackerFiltering.CanHitSelf,
                        filterCallback = attackStruct => attackStruct.healthComponent == health,
                        modifyOutgoingOverlapInfoCallback =
                            (List<OverlapAttack.OverlapInfo> hitList) =>
                            {
                            for (int i = 0; i < hitList.Count; i++)
                            {
                                var hit = hitList[i];
                                hit.hitPosition = hitPosition;
                                hitList[i] = hit;
                            }
                        }
                    };
                    // Fire returns true when the attack landed a hit, and only then is the target
                    // reported as a direct hit; a spit with no ProjectileDamage reports it anyway.
                    if (overlap.Fire()) ReportEnemy(health, true);
                }
                else ReportEnemy(health, true);
                // A direct hit, or any collider without a hurtbox, ends the spit through Consume
                // rather than Detonate, so an impact by itself never causes a blast.
                Consume(impactInfo.estimatedPointOfImpact);
            }
            else Consume(impactInfo.estimatedPointOfImpact);
        }

        private void Expire()
        {
            // Expiry removes the spit with no sound, effect or damage.
            if (detonated) return;
            detonated = true;
            liveSpits.Remove(this);
            NetworkServer.Destroy(gameObject);
        }

        private static void EnsureDirectHitBox()
        {
            // Rebuilt when either piece is missing; a leftover object without its group is
            // destroyed first.
            if (directHitBoxObject && directHitBoxGroup) return;
            if (directHitBoxObject) Object.DestroyImmediate(directHitBoxObject);

            directHitBoxObject = new GameObject(
                "DrogozFireSpitDirectHitBox",
                typeof(HitBox), typeof(HitBoxGroup));
            directHitBoxGroup = directHitBoxObject.GetComponent<HitBoxGroup>();
            directHitBoxGroup.hitBoxes = new[] { directHitBoxObject.GetComponent<HitBox>() };
        }

        private void ReportEnemy(HealthComponent health, bool directHit)
        {
            // HashSet.Add returns false for a health component already seen, which ends the call.
            if (!health || !reportedEnemies.Add(health)) return;
            var enemyBody = health.body;
            var owner = controller && controller.owner
                ? controller.owner.GetComponent<CharacterBody>() : null;

            if (directHit && enemyBody && owner)
            {
                // The direct-hit mark lasts 0.5 s per rank of the masterful card; rank 2 gives 1
                // s.
                float duration = 0.5f *
                    DrogozCards.GetRank(owner, "masterful");
                DrogozMark.Apply(enemyBody, owner.gameObject, duration);
            }

            if (!directHit && enemyBody && owner)
            {
                var misc = owner.GetComponent<DrogozMiscComponent>();
                if (misc && misc.HasCombustible) ApplyCombustible(enemyBody, owner);

                float sustainPerRank = 0.01f;
                float availableSustain = Mathf.Max(0f, 0.1f - sustainHealPercent);
                // Each enemy heals 0.01 per rank, up to whatever remains of the 0.1 allowed per
                // spit. At rank 3 the first three enemies give 0.03 each, the fourth gives only
                // 0.01, and later enemies give nothing.
                float sustain = Mathf.Min(
                    sustainPerRank * DrogozCards.GetRank(owner, "fire_spit_sustain"),
                    availableSustain);
                if (sustain > 0f)
                {
                    sustainHealPercent += sustain;
                    DrogozCards.HealFireSpitSustain(owner, sustain);
                }

                if (!scentTrailActive)
                    scentTrailActive = DrogozCards.TryBeginScentTrailDetonation(owner);
                if (scentTrailActive)
                {
                    float refundPerRank = 0.25f;
                    float availableRefund = Mathf.Max(
                        0f, DrogozCards.ScentTrailRefundCap - cooldownRefundUsed);
                    // Same capping pattern: 0.25 per scent_trail rank for each enemy, until this
                    // spit's total reaches ScentTrailRefundCap.
                    float refund = Mathf.Min(
                        refundPerRank * DrogozCards.GetRank(owner, "scent_trail"),
                        availableRefund);
                    if (refund > 0f)
                    {
                        cooldownRefundUsed += refund;
                        DrogozCards.RefundFireSpit(owner, refund);
                    }
                }
            }

            // Every enemy hit by the blast also refunds the Thrust cooldown by the configured
            // per-enemy amount, floored at 0.
            if (!directHit && owner && owner.skillLocator)
            {
                float refund = Mathf.Max(0f, DrogozConfig.ThrustRefundPerEnemy.Value);
                RefundThrust(owner, refund);
            }
        }

        private void ApplyCombustible(CharacterBody victim, CharacterBody owner)
        {
            // Knockback points from the spit toward the victim's core, falls back to straight up
            // when the two overlap, and is given at least 0.6 upward before normalizing; a flat
            // (1, 0, 0) becomes about (0.86, 0.51, 0).
            Vector3 outward = victim.corePosition - transform.position;
            if (outward.sqrMagnitude < 0.001f) outward = Vector3.up;
            outward.y = Mathf.Max(outward.y, 0.6f);
            outward.Normalize();
            if (victim.characterMotor)
            {
                // Grounded and airborne victims use separate force settings.
                float force = victim.characterMotor.isGrounded
                    ? DrogozConfig.CombustibleKnockbackForce.Value
                    : DrogozConfig.CombustibleAirKnockbackForce.Value;
                victim.characterMotor.ApplyForce(outward * Mathf.Max(0f, force),
                    alwaysApply: true, disableAirControlUntilCollision: false);
            }

            // Each of up to 20 stacks is a separate Burn DoT, and the owner's inventory may
            // upgrade each one before it is inflicted.
            int stacks = Mathf.Clamp(DrogozConfig.CombustibleBurnStacks.Value, 0, 20);
            float duration = Mathf.Max(0.1f, DrogozConfig.CombustibleBurnDuration.Value);
            float multiplier = Mathf.Max(0f, DrogozConfig.CombustibleBurnDamageMultiplier.Value);

            for (int i = 0; i < stacks; i++)
            {
                var dot = new InflictDotInfo
                {
                    victimObject = victim.gameObject,
                    attackerObject = owner.gameObject,
                    dotIndex = DotController.DotIndex.Burn,
                    duration = duration,
                    damageMultiplier = multiplier,
                    hitHurtBox = victim.mainHurtBox,
                    procChainMask = controller ? controller.procChainMask : default
                };
                if (owner.inventory) StrengthenBurnUtils.CheckDotForUpgrade(owner.inventory, ref dot);
                DotController.InflictDot(ref dot);
            }
        }

        private static void RefundThrust(CharacterBody owner, float seconds)
        {
            // Zero, negative, NaN and infinite refunds are dropped.
            if (seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds)) return;
            // With authority here, the cooldown is reduced directly. Otherwise a SyncThrustRefund
            // message goes to the owning client's connection, and nothing is sent if there is no
            // connection.
            if (owner.hasEffectiveAuthority)
            {
                SkillStates.Thrust.ReduceCooldown(owner, seconds);
            }
            else
            {
                var identity = owner.GetComponent<NetworkIdentity>();
                if (identity && identity.connectionToClient != null)
                {
                    new Networking.SyncThrustRefund(identity.netId, seconds)
                        .Send(identity.connectionToClient);
                }
            }
        }

        private void Consume(Vector3 position)
        {
            if (detonated) return;
            detonated = true;
            liveSpits.Remove(this);
            // The impact sound and effect play at the contact point before the networked object is
            // destroyed.
            DrogozSounds.PlayFireSpitImpact(position);
            if (impactEffect)
            {
                EffectManager.SpawnEffect(impactEffect, new EffectData
                {
                    origin = position,
                    scale = 1f
                }, true);
            }
            if (NetworkServer.active) NetworkServer.Destroy(gameObject);
        }

        public void Detonate()
        {
            // Server-only; the detonated check makes a second call, or a call after Consume or
            // Expire, do nothing.
            if (!NetworkServer.active || detonated) return;

            detonated = true;
            liveSpits.Remove(this);
            Vector3 position = transform.position;
            DrogozSounds.PlayFireSpitExplosion(position);

            var owner = controller && controller.owner
                ? controller.owner.GetComponent<CharacterBody>() : null;
            float radius = DrogozCards.GetFireSpitRadius(owner);
            // Effect scale is half the card-derived radius times the config scale (floored at
            // 0.1), with a minimum of 3; with scale 1, a radius of 8 gives 4 and a radius of 4
            // gives 3.
            float scale = Mathf.Max(3f, radius * 0.5f *
                Mathf.Max(0.1f, DrogozConfig.FireSpitExplosionScale.Value));

            // Skin index 1 selects the terrormorph effect and other skins use the default; either
            // is spawned at 95% of the scale.
            bool terrormorph = owner && owner.skinIndex == 1u;
            GameObject visualEffect = terrormorph
                ? terrormorphExplosionEffect
                : defaultExplosionEffect;
            if (visualEffect)
            {
                EffectManager.SpawnEffect(visualEffect, new EffectData
                {
                    origin = position,
                    scale = scale * 0.95f
                }, true);
            }

            GameObject effect = explosionEffect
                ? explosionEffect
                : vanillaExplosionEffect;
            if (effect)
            {
                EffectManager.SpawnEffect(effect, new EffectData
                {
                    origin = position,
                    scale = scale
                }, true);
                Log.Debug("Vfx", $"Drogoz Fire Spit detonation VFX spawned at {position}, effect={effect.name}, scale={scale:0.00}.");
            }

            if (damage && controller)
            {
                float directPerShot = Mathf.Max(0.01f, DrogozConfig.FireSpitDirectDamage.Value);
                // Recovers the shot's base damage by dividing the projectile's damage by the
                // direct coefficient (floored at 0.01): 30 damage with a coefficient of 1.5 gives
                // 20, and a detonation coefficient of 3 makes the blast 60. Zero projectile damage
                // falls back to the owner's damage from Start, and then to 1.
                float shotDamage = damage.damage > 0f ? damage.damage / directPerShot :
                    shotBaseDamage > 0f ? shotBaseDamage : 1f;
                float finalBaseDamage = shotDamage * Mathf.Max(0f, DrogozConfig.FireSpitDetonationDamage.Value);
                Log.Debug("Abilities",
                    $"Fire Spit detonation baseDamage={shotDamage:0.###} projectileDamage={damage.damage:0.###} shotBaseDamage={shotBaseDamage:0.###} directCoefficient={directPerShot:0.###} detonationCoefficient={DrogozConfig.FireSpitDetonationDamage.Value:0.###} finalBaseDamage={finalBaseDamage:0.###} falloff={(DrogozConfig.FireSpitUseFalloff.Value ? "HalfLinear" : "None")} crit={damage.crit}");
                var blast = new BlastAttack
                {
                    position = position,
                    radius = radius,
                    baseDamage = finalBaseDamage,
                    baseForce = damage.force,
                    attacker = controller.owner,
                    inflictor = gameObject,
                    teamIndex = controller.teamFilter.teamIndex,
                    crit = damage.crit,
                    procCoefficient = Mathf.Clamp01(
                        controller.procCoefficient * DrogozConfig.FireSpitDetonationProc.Value),
                    procChainMask = controller.procChainMask,
                    damageColorIndex = damage.damageColorIndex,
                    damageType = damage.damageType,
                    falloffModel = DrogozConfig.FireSpitUseFalloff.Value
                        ? BlastAttack.FalloffModel.HalfLinear
                        : BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                };
                // Every hurtbox in the result is reported as a blast hit; ReportEnemy drops
                // repeats for the same enemy.
                BlastAttack.Result result = blast.Fire();
                for (int i = 0; i < result.hitPoints.Length; i++)
                {
                    ReportEnemy(result.hitPoints[i].hurtBox
                        ? result.hitPoints[i].hurtBox.healthComponent : null, false);
                }
            }

            // The spit is destroyed even when a missing ProjectileDamage or controller meant no
            // blast damage was dealt.
            NetworkServer.Destroy(gameObject);
        }

        public static void DetonateSpitsInRadius(Vector3 position, float radius,
            GameObject owner, TeamIndex team)
        {
            if (!NetworkServer.active) return;

            // The search radius never drops below FireSpitRocketDetonationRadius.
            float effectiveRadius = Mathf.Max(radius,
                Mathf.Max(0f, DrogozConfig.FireSpitRocketDetonationRadius.Value));
            float radiusSqr = effectiveRadius * effectiveRadius;
            // Walks backwards because Detonate removes the spit from liveSpits during the loop.
            for (int i = liveSpits.Count - 1; i >= 0; i--)
            {
                var spit = liveSpits[i];
                if (!spit || spit.detonated || !spit.controller) continue;
                if (spit.controller.owner != owner) continue;
                if (!spit.controller.teamFilter || spit.controller.teamFilter.teamIndex != team) continue;
                if (spit.IsWithinRadius(position, radiusSqr)) spit.Detonate();
            }
        }

        public static bool DetonateOnRocketContact(Vector3 position, float radius,
            GameObject owner, TeamIndex team, GameObject rocket)
        {
            if (!NetworkServer.active) return false;

            // Unlike DetonateSpitsInRadius, no config minimum is applied here, and a negative
            // radius counts as 0.
            float radiusSqr = Mathf.Max(0f, radius) * Mathf.Max(0f, radius);
            for (int i = liveSpits.Count - 1; i >= 0; i--)
            {
                var spit = liveSpits[i];
                if (!spit || spit.detonated || !spit.controller) continue;
                if (spit.controller.owner != owner) continue;
                if (!spit.controller.teamFilter || spit.controller.teamFilter.teamIndex != team) continue;
                if (!spit.IsWithinRadius(position, radiusSqr)) continue;

                // Only the first matching spit, searching from the end of the list, detonates.
                // Then the rocket, if it has a DrogozRocketComponent, is told to explode, and true
                // is returned.
                spit.Detonate();
                var rocketComponent = rocket ? rocket.GetComponent<DrogozRocketComponent>() : null;
                if (rocketComponent) rocketComponent.ExplodeOnFireSpit();
                return true;
            }
            return false;
        }

        private bool IsWithinRadius(Vector3 position, float radiusSqr)
        {
            // Takes the smallest squared distance from the point to any enabled collider's closest
            // point or to the object's origin, and compares it with radiusSqr, so no square root
            // is needed.
            float closest = float.PositiveInfinity;
            for (int i = 0; i < colliders.Length; i++)
            {
                var collider = colliders[i];
                if (!collider || !collider.enabled) continue;
                Vector3 point = collider.ClosestPoint(position);
                closest = Mathf.Min(closest, (point - position).sqrMagnitude);
            }

            if (float.IsPositiveInfinity(closest))
                closest = (transform.position - position).sqrMagnitude;

            closest = Mathf.Min(closest, (transform.position - position).sqrMagnitude);
            return closest <= radiusSqr;
        }
    }
}
