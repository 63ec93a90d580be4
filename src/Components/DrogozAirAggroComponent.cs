/*
 * Marks an airborne, living, player-controlled body as an easy target and, on the server, now and
 * then turns one nearby hostile AI away from its current enemy onto that body. FixedUpdate runs on
 * the server or on the client with authority over the body. Each tick it works out the airborne
 * state and calls DrogozEasyTarget.Apply or Remove to match. An active DrogozSittingDuckComponent
 * overrides this and forces Remove. Only the server goes on to FocusEnemy, throttled by nextCheck,
 * and OnDisable calls Remove.
 */
using System.Collections.Generic;
using RoR2;
using DrogozSurvivor.Modules;
using Networking = UnityEngine.Networking;
using UnityEngine;
namespace DrogozSurvivor.Components
{
    public class DrogozAirAggroComponent : MonoBehaviour
    {
        private CharacterBody body;
        private float nextCheck;
        /// <summary>
        /// Holds the last logged state, so a change of state is logged at once instead of waiting
        /// for nextStateLog.
        /// </summary>
        private bool lastEasyTarget;
        private float nextStateLog;
        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }
        private void FixedUpdate()
        {
            // Remote copies of a body on other clients stop here, so only the server and the
            // owning client touch the easy-target state.
            if (!body || (!UnityEngine.Networking.NetworkServer.active && !body.hasEffectiveAuthority))
            {
                return;
            }
            DrogozSittingDuckComponent sittingDuck = body.GetComponent<DrogozSittingDuckComponent>();
            // Sitting duck takes priority: the easy-target marker is cleared and no retargeting
            // happens while it is active.
            if (sittingDuck && sittingDuck.IsActive)
            {
                DrogozEasyTarget.Remove(body);
                return;
            }
            // Any missing health component or motor makes this false, as does the config toggle
            // being off, so those cases fall through to Remove.
            bool easyTarget = DrogozConfig.AirAggroEnabled.Value
                && body.isPlayerControlled
                && body.healthComponent
                && body.healthComponent.alive
                && body.characterMotor
                && !body.characterMotor.isGrounded;
            // A state change is logged immediately; an unchanged state is logged at most once
            // every 2 seconds.
            if (easyTarget != lastEasyTarget || Time.time >= nextStateLog)
            {
                Log.Debug("Buffs", "Easy Target state body=" + body.name
                    + " airborne=" + easyTarget
                    + " server=" + UnityEngine.Networking.NetworkServer.active
                    + " authority=" + body.hasEffectiveAuthority
                    + " player=" + body.isPlayerControlled
                    + " alive=" + (body.healthComponent && body.healthComponent.alive)
                    + " grounded=" + (body.characterMotor && body.characterMotor.isGrounded)
                    + " enabled=" + DrogozConfig.AirAggroEnabled.Value
                    + " buffCount=" + (DrogozEasyTarget.buffDef
                        ? body.GetBuffCount(DrogozEasyTarget.buffDef.buffIndex)
                        : -1));
                lastEasyTarget = easyTarget;
                nextStateLog = Time.time + 2f;
            }
            if (!easyTarget)
            {
                DrogozEasyTarget.Remove(body);
                return;
            }
            DrogozEasyTarget.Apply(body);
            // Apply also runs on the authoritative client, but AI retargeting below is left to the
            // server.
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                return;
            }
            if (Time.time < nextCheck)
            {
                return;
            }
            // The interval is floored at 0.1 s, so a config value of 0 still gives at most ten
            // checks per second.
            nextCheck = Time.time + Mathf.Max(0.1f, DrogozConfig.AirAggroCheckInterval.Value);
            FocusEnemy();
        }
        private void FocusEnemy()
        {
            // Config values are clamped here: radius at least 1, chance within 0 to 1, distance
            // ratio at least 1 and attention at least 0.1 s.
            float radius = Mathf.Max(1f, DrogozConfig.AirAggroRadius.Value);
            float radiusSqr = radius * radius;
            float chance = Mathf.Clamp01(DrogozConfig.AirAggroChance.Value);
            float maxDistanceRatio = Mathf.Max(1f, DrogozConfig.AirAggroMaxDistanceRatio.Value);
            float attention = Mathf.Max(0.1f, DrogozConfig.AirAggroAttentionDuration.Value);
            // With no team component the body counts as Neutral, and Neutral AIs are skipped
            // below.
            TeamIndex drogozTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Neutral;
            List<RoR2.CharacterAI.BaseAI> instances = InstanceTracker.GetInstancesList<RoR2.CharacterAI.BaseAI>();
            for (int i = 0; i < instances.Count; i++)
            {
                RoR2.CharacterAI.BaseAI ai = instances[i];
                if (!ai || !ai.body || !ai.body.healthComponent || !ai.body.healthComponent.alive)
                {
                    continue;
                }
                // AIs with no current enemy are skipped, as are AIs already targeting this body.
                GameObject currentEnemy = ai.currentEnemy.gameObject;
                if (!currentEnemy || currentEnemy == body.gameObject)
                {
                    continue;
                }
                TeamComponent enemyTeam = ai.body.teamComponent;
                if (!enemyTeam || enemyTeam.teamIndex == drogozTeam || enemyTeam.teamIndex == TeamIndex.Neutral)
                {
                    continue;
                }
                // The distance is squared here only to compare against radiusSqr.
                float drogozDistance = Vector3.Distance(ai.body.corePosition, body.corePosition);
                if (drogozDistance * drogozDistance > radiusSqr)
                {
                    continue;
                }
                if (!HasLineOfSight(ai.body.corePosition, body.corePosition))
                {
                    continue;
                }
                CharacterBody enemyBody = currentEnemy.GetComponent<CharacterBody>();
                Vector3 targetPosition = enemyBody ? enemyBody.corePosition : currentEnemy.transform.position;
                float targetDistance = Vector3.Distance(ai.body.corePosition, targetPosition);
                // The ratio compares how far the AI is from this body with how far it is from its
                // current target; a target within 0.01 units counts as ratio 1.
                float distanceRatio = targetDistance > 0.01f ? drogozDistance / targetDistance : 1f;
                if (distanceRatio > maxDistanceRatio)
                {
                    continue;
                }
                // The chance falls linearly from full at ratio 1 to zero at maxDistanceRatio. For
                // example, with max 3 and ratio 2, the scale is 0.5, so a chance of 0.4 becomes
                // 0.2. With max 1, Unity's InverseLerp returns 0, so the scale stays 1.
                float ratioScale = 1f - Mathf.InverseLerp(1f, maxDistanceRatio, Mathf.Clamp(distanceRatio, 1f, maxDistanceRatio));
                float effectiveChance = chance * ratioScale;
                if (Random.value > effectiveChance)
                {
                    continue;
                }
                ai.currentEnemy.gameObject = body.gameObject;
                // Attention is only raised, never shortened, if the AI already had a longer one.
                ai.enemyAttention = Mathf.Max(ai.enemyAttention, attention);
                Log.Debug("Buffs", "Easy Target retarget enemy=" + ai.body.name
                    + " drogozDistance=" + drogozDistance.ToString("0.0")
                    + " targetDistance=" + targetDistance.ToString("0.0")
                    + " ratio=" + distanceRatio.ToString("0.00")
                    + " chance=" + effectiveChance.ToString("0.000"));
                // Stopping after the first success means each check moves at most one AI onto this
                // body.
                return;
            }
        }
        private void OnDisable()
        {
            DrogozEasyTarget.Remove(body);
        }
        /// <summary>
        /// Casts only against the world layer, so characters never block sight. The ray stops 0.25
        /// units short of the target, so geometry right at the target point is ignored. Points
        /// closer than 0.01 units count as visible.
        /// </summary>
        private static bool HasLineOfSight(Vector3 origin, Vector3 target)
        {
            Vector3 delta = target - origin;
            float distance = delta.magnitude;
            if (distance < 0.01f)
            {
                return true;
            }
            return !Physics.Raycast(origin, delta / distance, out _, distance - 0.25f, LayerIndex.world.mask);
        }
    }
}
