/*
 * Keeps the Sitting Duck effect applied to a character body while the component is active and, on
 * the server, periodically makes nearby enemy AIs switch their target to this body. SetActive
 * applies or removes the effect at once. FixedUpdate reapplies it each tick on the server or the
 * owning client and removes it when the component is inactive or the body is dead, and OnDisable
 * removes it as well. Radius, interval, attention and whether untargeted AIs are pulled are read
 * from DrogozConfig on every scan.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using static R2API.RecalculateStatsAPI;
using HG;
using EntityStates;
using DrogozSurvivor.Modules;
using On.RoR2.UI;

namespace DrogozSurvivor.Components
{
    public class DrogozSittingDuckComponent : MonoBehaviour
    {
        private CharacterBody body;
        private float nextCheck;
        public bool IsActive { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        internal void SetActive(bool active)
        {
            IsActive = active;
            if (active)
            {
                DrogozSittingDuck.Apply(body);
            }
            else
            {
                DrogozSittingDuck.Remove(body);
            }
        }

        private void FixedUpdate()
        {
            // Only the server and the client with authority over the body maintain the effect;
            // other clients skip it entirely.
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority))
            {
                return;
            }

            if (!IsActive || !body.healthComponent || !body.healthComponent.alive)
            {
                DrogozSittingDuck.Remove(body);
                return;
            }

            DrogozSittingDuck.Apply(body);

            if (!NetworkServer.active || Time.time < nextCheck)
            {
                return;
            }

            // The interval is floored at 0.05 s, so a config of 0 still scans at most twenty times
            // a second, and a config of 0.5 scans every half second.
            nextCheck = Time.time + Mathf.Max(0.05f, DrogozConfig.SittingDuckCheckInterval.Value);
            FocusEnemies();
        }

        private void FocusEnemies()
        {
            float radius = Mathf.Max(1f, DrogozConfig.SittingDuckRadius.Value);
            // Distances are compared squared to avoid a square root; a radius of 30 gives 900.
            float radiusSqr = radius * radius;
            float attention = Mathf.Max(0.1f, DrogozConfig.SittingDuckAttention.Value);
            bool affectUntargeted = DrogozConfig.SittingDuckAffectsUntargeted.Value;
            TeamIndex playerTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Neutral;
            IReadOnlyList<BaseAI> enemies = InstanceTracker.GetInstancesList<BaseAI>();

            for (int i = 0; i < enemies.Count; i++)
            {
                BaseAI enemy = enemies[i];
                if (!enemy || !enemy.body || !enemy.body.healthComponent || !enemy.body.healthComponent.alive)
                {
                    continue;
                }

                GameObject currentTarget = enemy.currentEnemy.gameObject;
                // AIs already targeting this body are skipped, and so are AIs with no target
                // unless the config allows pulling them too.
                if (currentTarget == body.gameObject || (!affectUntargeted && !currentTarget))
                {
                    continue;
                }

                // Only AIs on a team other than this body's, and not Neutral, are pulled.
                if (enemy.body.teamComponent && enemy.body.teamComponent.teamIndex != playerTeam && enemy.body.teamComponent.teamIndex != TeamIndex.Neutral)
                {
                    if ((enemy.body.corePosition - body.corePosition).sqrMagnitude > radiusSqr ||
                        !HasLineOfSight(enemy.body.corePosition, body.corePosition))
                    {
                        continue;
                    }
                    enemy.currentEnemy.gameObject = body.gameObject;
                    // Attention is only ever raised, to at least the configured value.
                    enemy.enemyAttention = Mathf.Max(enemy.enemyAttention, attention);
                }
            }
        }

        private void OnDisable()
        {
            IsActive = false;
            DrogozSittingDuck.Remove(body);
        }

        private static bool HasLineOfSight(Vector3 origin, Vector3 target)
        {
            Vector3 toTarget = target - origin;
            float distance = toTarget.magnitude;
            if (distance < 0.01f)
            {
                return true;
            }

            // The ray stops 0.25 units short of the target, so world geometry right at the target
            // does not count as a block; points closer than 0.01 count as visible.
            return !Physics.Raycast(origin, toTarget / distance, out _, distance - 0.25f, LayerIndex.world.mask);
        }
    }
}
