// Stand-in for the game (RoR2.Projectile): projectiles fly, sweep for what they touch, tell their
// impact behaviours, and explode.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileGhostController : MonoBehaviour
    {
    }

    /// <summary>
    /// This class is empty in this stub, so it gets no impacts and deals no damage. In the game it
    /// is an impact behaviour that damages the hurt box it hits and then destroys the projectile.
    /// </summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        private float age;

        private void Start()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (updateAfterFiring && body) body.velocity = transform.forward * desiredForwardSpeed;
            age += Time.fixedDeltaTime;
            if (age >= lifetime && NetworkServer.active) Destroy(gameObject);
        }
    }

    /// <summary>
    /// Moves the projectile by its rigid body's velocity and sweeps its collider along the way; each
    /// collider newly touched (other than its own and its owner's) is reported to every impact behaviour.
    /// </summary>
    [DefaultExecutionOrder(10)]
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public GameObject ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress;
        public bool allowPrediction = true;
        public string startSound;
        internal bool stopped;
        private readonly HashSet<Collider> touching = new HashSet<Collider>();

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        private void FixedUpdate()
        {
            if (stopped || !NetworkServer.active) return;
            Rigidbody body = GetComponent<Rigidbody>();
            if (!body) return;
            float dt = Time.fixedDeltaTime;
            if (body.useGravity) body.velocity += Physics.gravity * dt;
            Vector3 from = transform.position;
            Vector3 step = body.velocity * dt;
            SphereCollider sphere = GetComponent<SphereCollider>();
            float radius = sphere ? sphere.WorldRadius : 0.1f;
            HashSet<Collider> now = new HashSet<Collider>();
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            foreach (RaycastHit hit in Physics.CastAll(from, step, radius, step.magnitude, mask, QueryTriggerInteraction.Collide))
            {
                if (IsOwn(hit.collider)) continue;
                now.Add(hit.collider);
                if (touching.Contains(hit.collider)) continue;
                touching.Add(hit.collider);
                transform.position = from + step.normalized * hit.distance;
                Impact(new ProjectileImpactInfo { collider = hit.collider, estimatedPointOfImpact = hit.point, estimatedImpactNormal = hit.normal });
                if (stopped || destroyed) return;
            }
            touching.IntersectWith(now);
            transform.position = from + step;
        }

        private bool IsOwn(Collider collider)
        {
            Transform root = collider.transform.root;
            return root == transform.root || owner && root == owner.transform.root;
        }

        private void Impact(ProjectileImpactInfo info)
        {
            foreach (IProjectileImpactBehavior behaviour in GetComponents<IProjectileImpactBehavior>()) behaviour.OnProjectileImpact(info);
        }
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius = 1f;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public AttackerFiltering blastAttackerFiltering;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject explosionEffect;
        public bool fireChildren;
        public GameObject childrenProjectilePrefab;
        public int childrenCount;
        public float childrenDamageCoefficient;
        public bool applyDot;
        protected bool detonated;

        public event System.Action<BlastAttack> OnModifyBlastAttack;
        public event System.Action<BlastAttack, BlastAttack.Result> OnProjectileExplosion;

        /// <summary>One blast from the projectile's damage, then the projectile is gone.</summary>
        public void Detonate()
        {
            if (detonated || !NetworkServer.active) return;
            detonated = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            BlastAttack blast = new BlastAttack
            {
                position = transform.position,
                radius = blastRadius,
                baseDamage = damage ? damage.damage * blastDamageCoefficient : 0f,
                baseForce = damage ? damage.force : 0f,
                bonusForce = bonusBlastForce,
                crit = damage && damage.crit,
                damageType = damage ? damage.damageType : default,
                damageColorIndex = damage ? damage.damageColorIndex : DamageColorIndex.Default,
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                procCoefficient = (controller ? controller.procCoefficient : 1f) * blastProcCoefficient,
                procChainMask = controller ? controller.procChainMask : default,
                falloffModel = falloffModel,
                attackerFiltering = blastAttackerFiltering
            };
            OnModifyBlastAttack?.Invoke(blast);
            BlastAttack.Result result = blast.Fire();
            OnProjectileExplosion?.Invoke(blast, result);
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            if (controller) controller.stopped = true;
            Destroy(gameObject);
        }
    }

    /// <summary>Explodes on the step after it hits an enemy or the world, or when its lifetime runs out.</summary>
    public class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public float lifetime = 10f;
        /// <summary>
        /// This stub never reads lifetimeRandomOffset, lifetimeAfterImpact or timerAfterImpact. It
        /// detonates on the first fixed step after an impact, or when age reaches exactly lifetime.
        /// In the game, an impact with timerAfterImpact set waits lifetimeAfterImpact seconds
        /// before detonating, and the lifetime gets a random offset.
        /// </summary>
        public float lifetimeRandomOffset;
        public float lifetimeAfterImpact;
        public bool timerAfterImpact;
        public bool destroyOnEnemy = true;
        public bool detonateOnEnemy;
        public bool destroyOnWorld;
        public bool impactOnWorld = true;
        public GameObject impactEffect;
        public string lifetimeExpiredSound;
        private float age;
        private bool impacted;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (impacted || detonated) return;
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            bool explode = hurtBox ? destroyOnEnemy || detonateOnEnemy : destroyOnWorld || impactOnWorld;
            if (!explode) return;
            impacted = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            if (controller) controller.stopped = true;
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact }, true);
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (impacted || age >= lifetime) Detonate();
        }
    }

    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance { get; internal set; }

        /// <summary>Spawns the projectile for its owner's team with the given damage.</summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
        {
            // A client asks the server, which spawns it: it wakes in the server's view, and the
            // caller's view returns afterwards.
            bool server = NetworkServer.active;
            // This stub only instantiates the projectile locally and never spawns it on the
            // network, unlike the game, where the server spawns it for all clients. The target
            // argument is also ignored here, while the game hands it to the projectile as its
            // target.
            NetworkServer.active = true;
            GameObject projectile = Instantiate(prefab, position, rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = owner;
                TeamFilter filter = controller.teamFilter;
                if (filter) filter.teamIndex = TeamComponent.GetObjectTeam(owner);
            }
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = damage;
                projectileDamage.force = force;
                projectileDamage.crit = crit;
                projectileDamage.damageColorIndex = damageColorIndex;
                if (damageType.HasValue) projectileDamage.damageType = damageType.Value;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && speedOverride >= 0f) simple.desiredForwardSpeed = speedOverride;
            NetworkServer.active = server;
        }
    }
}
