// Stand-in for the game (RoR2): damage, teams, hurt boxes, health, blast and overlap attacks, damage
// over time and the on-hit events.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2
    }

    public struct TeamMask
    {
        private int mask;

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask result = new TeamMask();
            // Only Neutral, Player and Monster exist in this stub, so the enemy mask never covers
            // the game's Lunar and Void teams.
            foreach (TeamIndex team in new[] { TeamIndex.Neutral, TeamIndex.Player, TeamIndex.Monster })
            {
                if (team != teamIndex) result.mask |= 1 << (int)team;
            }
            return result;
        }

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (mask & (1 << (int)teamIndex)) != 0;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Freeze2s = 1 << 8,
        BonusToLowHealth = 1 << 11,
        DoT = 1 << 28
    }

    public enum DamageTypeExtended : ulong
    {
        Generic = 0
    }

    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    public enum DamageColorIndex : byte
    {
        Default
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        /// <summary>The modding library's reserved damage types, one bit each; copied with the struct.</summary>
        internal ulong moddedDamageTypes;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
            moddedDamageTypes = 0;
        }

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
    }

    public struct ProcChainMask
    {
        public uint mask;
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        CanHitSelf = 3
    }

    public enum AttackOriginPreference
    {
        Default,
        HitPosition
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;

        internal DamageInfo Copy() => (DamageInfo)MemberwiseClone();
    }

    public class HurtBox : MonoBehaviour
    {
        internal static readonly List<HurtBox> all = new List<HurtBox>();

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public short indexInGroup;

        public TeamIndex teamIndex => healthComponent && healthComponent.body ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;

        public Collider collider => GetComponent<Collider>();

        private void OnEnable() => all.Add(this);

        private void OnDisable() => all.Remove(this);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = Array.Empty<HurtBox>();
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public HitBox[] hitBoxes = Array.Empty<HitBox>();
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public float shield;
        public float barrier;

        public CharacterBody body => GetComponent<CharacterBody>();

        public bool alive => health > 0f;

        public float fullHealth => body ? body.maxHealth : 100f;

        public float fullShield => body ? body.maxShield : 0f;

        public float combinedHealth => health + shield + barrier;

        public float fullCombinedHealth => fullHealth + fullShield;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Run(this, damageInfo, (self, info) => self.TakeDamageBase(info));

        /// <summary>The game's own step: crits, then barrier, shield and health in turn, knockback, death.</summary>
        private void TakeDamageBase(DamageInfo damageInfo)
        {
            if (!NetworkServer.active || !alive || damageInfo == null) return;
            float damage = Mathf.Max(0f, damageInfo.damage);
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (damageInfo.crit) damage *= attackerBody ? attackerBody.critMultiplier : 2f;
            // No armor reduction happens before the damage is split across barrier, shield and
            // health. In the game, the victim's armor lowers the damage first.
            float total = damage;
            float fromBarrier = Mathf.Min(barrier, damage);
            barrier -= fromBarrier;
            damage -= fromBarrier;
            float fromShield = Mathf.Min(shield, damage);
            shield -= fromShield;
            damage -= fromShield;
            health -= damage;
            StandIn.Game.damageLog.Add(new StandIn.DamageRecord(this, damageInfo.Copy(), total));
            CharacterBody victim = body;
            if (alive && victim && victim.characterMotor && damageInfo.force.sqrMagnitude > 0f) victim.characterMotor.ApplyForce(damageInfo.force);
            if ((damageInfo.damageType.damageType & DamageType.Freeze2s) != 0)
            {
                SetStateOnHurt hurt = GetComponent<SetStateOnHurt>();
                if (hurt) hurt.SetFrozen(2f);
            }
            if (!alive)
            {
                health = 0f;
                CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!NetworkServer.active || !alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance { get; internal set; }

        /// <summary>The hits announced, with the object hit and whether it was an enemy hit.</summary>
        public readonly List<KeyValuePair<DamageInfo, GameObject>> enemyHits = new List<KeyValuePair<DamageInfo, GameObject>>();
        public readonly List<KeyValuePair<DamageInfo, GameObject>> allHits = new List<KeyValuePair<DamageInfo, GameObject>>();

        /// <summary>
        /// This only records the hit. In the game, this call is where on-hit item effects are
        /// applied to the victim.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => enemyHits.Add(new KeyValuePair<DamageInfo, GameObject>(damageInfo, victim));

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => allHits.Add(new KeyValuePair<DamageInfo, GameObject>(damageInfo, hitObject));
    }

    /// <summary>Rules both attacks share: who may be hit, and how the hit is dealt.</summary>
    internal static class Hits
    {
        internal static bool MayHit(HurtBox hurtBox, GameObject attacker, TeamIndex team, AttackerFiltering filtering)
        {
            if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive || !hurtBox.isActiveAndEnabled) return false;
            bool self = attacker && hurtBox.healthComponent.gameObject == attacker;
            if (self) return filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.CanHitSelf;
            return hurtBox.teamIndex != team || team == TeamIndex.None;
        }

        internal static void Deal(HealthComponent victim, DamageInfo info)
        {
            victim.TakeDamage(info);
            if (GlobalEventManager.instance)
            {
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
        }
    }

    public class BlastAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public ModifyBlastInfoCallback modifyOutgoingBlastInfoCallback;

        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot,
            HalfLinear
        }

        public delegate void ModifyBlastInfoCallback(ref BlastAttackDamageInfo blastInfo, HitPoint hitPoint);

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public struct BlastAttackDamageInfo
        {
            public GameObject attacker;
            public GameObject inflictor;
            public HealthComponent hitHealthComponent;
            public float damage;
            public bool crit;
            public Vector3 position;
            public Vector3 force;
            public float procCoefficient;
            public DamageTypeCombo damageType;
            public DamageColorIndex damageColorIndex;
            public ProcChainMask procChainMask;
        }

        private float Falloff(float distance)
        {
            float t = radius > 0f ? Mathf.Clamp01(distance / radius) : 0f;
            switch (falloffModel)
            {
                case FalloffModel.Linear: return 1f - t;
                case FalloffModel.HalfLinear: return 1f - 0.5f * t;
                case FalloffModel.SweetSpot: return t <= 0.25f ? 1f : 0.5f;
                default: return 1f;
            }
        }

        /// <summary>Hits each health component once, at its nearest hurt box inside the radius.</summary>
        public Result Fire()
        {
            Dictionary<HealthComponent, HitPoint> nearest = new Dictionary<HealthComponent, HitPoint>();
            foreach (HurtBox hurtBox in HurtBox.all.ToArray())
            {
                Collider collider = hurtBox ? hurtBox.collider : null;
                if (!collider || !Hits.MayHit(hurtBox, attacker, teamIndex, attackerFiltering)) continue;
                Vector3 point = collider.ClosestPoint(position);
                float distanceSqr = (point - position).sqrMagnitude;
                if (distanceSqr > radius * radius) continue;
                if (nearest.TryGetValue(hurtBox.healthComponent, out HitPoint known) && known.distanceSqr <= distanceSqr) continue;
                nearest[hurtBox.healthComponent] = new HitPoint { hurtBox = hurtBox, hitPosition = point, distanceSqr = distanceSqr };
            }
            HitPoint[] hitPoints = nearest.Values.OrderBy(h => h.distanceSqr).ToArray();
            foreach (HitPoint hit in hitPoints)
            {
                float falloff = Falloff(Mathf.Sqrt(hit.distanceSqr));
                Vector3 push = hit.hitPosition - position;
                BlastAttackDamageInfo info = new BlastAttackDamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    hitHealthComponent = hit.hurtBox.healthComponent,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = hit.hitPosition,
                    force = (push.sqrMagnitude > 1e-6f ? push.normalized : Vector3.up) * (baseForce * falloff) + bonusForce * falloff,
                    procCoefficient = procCoefficient * falloff,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procChainMask = procChainMask
                };
                modifyOutgoingBlastInfoCallback?.Invoke(ref info, hit);
                Hits.Deal(info.hitHealthComponent, new DamageInfo
                {
                    attacker = info.attacker,
                    inflictor = info.inflictor,
                    damage = info.damage,
                    crit = info.crit,
                    position = info.position,
                    force = info.force,
                    procCoefficient = info.procCoefficient,
                    damageType = info.damageType,
                    damageColorIndex = info.damageColorIndex,
                    procChainMask = info.procChainMask
                });
            }
            return new Result { hitCount = hitPoints.Length, hitPoints = hitPoints };
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public AttackOriginPreference attackOriginPreference;
        public HitBoxGroup hitBoxGroup;
        public float damage;
        public bool isCrit;
        public Vector3 forceVector;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public Func<HurtBox, bool> filterCallback;
        public Action<List<OverlapInfo>> modifyOutgoingOverlapInfoCallback;
        private readonly HashSet<HealthComponent> ignored = new HashSet<HealthComponent>();

        public struct OverlapInfo
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public Vector3 pushDirection;
        }

        /// <summary>Hits what overlaps any hit box, each health component once per attack; true when something was hit.</summary>
        public bool Fire()
        {
            List<OverlapInfo> hits = new List<OverlapInfo>();
            foreach (HitBox box in hitBoxGroup ? hitBoxGroup.hitBoxes : Array.Empty<HitBox>())
            {
                if (!box) continue;
                Transform t = box.transform;
                Vector3 half = t.lossyScale * 0.5f;
                foreach (HurtBox hurtBox in HurtBox.all.ToArray())
                {
                    Collider collider = hurtBox ? hurtBox.collider : null;
                    if (!collider || ignored.Contains(hurtBox.healthComponent) || !Hits.MayHit(hurtBox, attacker, teamIndex, attackerFiltering)) continue;
                    if (filterCallback != null && !filterCallback(hurtBox)) continue;
                    Vector3 point = collider.ClosestPoint(t.position);
                    Vector3 local = Quaternion.Inverse(t.rotation) * (point - t.position);
                    if (Mathf.Abs(local.x) > Mathf.Abs(half.x) || Mathf.Abs(local.y) > Mathf.Abs(half.y) || Mathf.Abs(local.z) > Mathf.Abs(half.z)) continue;
                    ignored.Add(hurtBox.healthComponent);
                    hits.Add(new OverlapInfo { hurtBox = hurtBox, hitPosition = point, pushDirection = (point - t.position).normalized });
                }
            }
            modifyOutgoingOverlapInfoCallback?.Invoke(hits);
            foreach (OverlapInfo hit in hits)
            {
                Hits.Deal(hit.hurtBox.healthComponent, new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = hit.hitPosition,
                    force = forceVector,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procChainMask = procChainMask
                });
            }
            return hits.Count > 0;
        }
    }

    public class BullseyeSearch
    {
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxAngleFilter = 180f;
        public float maxDistanceFilter = float.PositiveInfinity;
        public TeamMask teamMaskFilter;
        public bool filterByLoS = true;
        public SortMode sortMode;
        private List<HurtBox> candidates = new List<HurtBox>();

        public enum SortMode
        {
            None
        }

        /// <summary>The main hurt boxes of the chosen teams inside the distance and the cone, in sight when asked.</summary>
        public void RefreshCandidates()
        {
            candidates = HurtBox.all.Where(h =>
            {
                if (!h || !h.isBullseye || !h.healthComponent || !h.healthComponent.alive || !teamMaskFilter.HasTeam(h.teamIndex)) return false;
                Vector3 delta = h.transform.position - searchOrigin;
                if (delta.magnitude > maxDistanceFilter || Vector3.Angle(searchDirection, delta) > maxAngleFilter) return false;
                return !filterByLoS || !Physics.Raycast(searchOrigin, delta, out _, delta.magnitude, LayerIndex.world.mask);
            }).ToList();
        }

        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
        public HurtBox hitHurtBox;
        public ProcChainMask procChainMask;
    }

    /// <summary>Damage over time: each inflicted stack deals its share every 0.2 s until it runs out.</summary>
    public class DotController : MonoBehaviour
    {
        public const float TickInterval = 0.2f;

        public readonly List<DotStack> dotStackList = new List<DotStack>();
        private float stopwatch;

        public enum DotIndex
        {
            None = -1,
            Burn = 1,
            StrongerBurn = 2
        }

        public class DotStack
        {
            public DotIndex dotIndex;
            public GameObject attackerObject;
            public float timer;
            public float damage;
        }

        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            if (!NetworkServer.active || !inflictDotInfo.victimObject) return;
            HealthComponent health = inflictDotInfo.victimObject.GetComponent<HealthComponent>();
            if (!health || !health.alive) return;
            DotController controller = inflictDotInfo.victimObject.GetComponent<DotController>();
            if (!controller) controller = inflictDotInfo.victimObject.AddComponent<DotController>();
            CharacterBody attacker = inflictDotInfo.attackerObject ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>() : null;
            float damagePerSecond = (attacker ? attacker.damage : 0f) * inflictDotInfo.damageMultiplier * (inflictDotInfo.dotIndex == DotIndex.StrongerBurn ? 1.5f : 1f);
            controller.dotStackList.Add(new DotStack
            {
                dotIndex = inflictDotInfo.dotIndex,
                attackerObject = inflictDotInfo.attackerObject,
                timer = inflictDotInfo.duration,
                damage = damagePerSecond * TickInterval
            });
        }

        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch < TickInterval) return;
            stopwatch -= TickInterval;
            HealthComponent health = GetComponent<HealthComponent>();
            foreach (DotStack stack in dotStackList.ToArray())
            {
                stack.timer -= TickInterval;
                if (health && health.alive)
                {
                    health.TakeDamage(new DamageInfo
                    {
                        attacker = stack.attackerObject,
                        damage = stack.damage,
                        position = transform.position,
                        procCoefficient = 0f,
                        damageType = DamageType.DoT
                    });
                }
                if (stack.timer <= 0f) dotStackList.Remove(stack);
            }
        }
    }

    public static class StrengthenBurnUtils
    {
        /// <summary>An attacker holding the burn-strengthening item turns a burn into the stronger burn.</summary>
        public static void CheckDotForUpgrade(Inventory inventory, ref InflictDotInfo dotInfo)
        {
            int count = inventory && DLC1Content.Items.StrengthenBurn ? inventory.GetItemCountEffective(DLC1Content.Items.StrengthenBurn) : 0;
            if (count <= 0 || dotInfo.dotIndex != DotController.DotIndex.Burn) return;
            dotInfo.dotIndex = DotController.DotIndex.StrongerBurn;
            dotInfo.damageMultiplier *= 1f + 3f * count;
        }
    }
}
