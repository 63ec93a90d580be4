/*
 * Runs the fire spit secondary. OnEnter sets the cast length from config and attack speed and
 * pauses the magazine reload for that long; FixedUpdate fires and exits only on the authority. The
 * static ReduceCooldown lets other code move this skill's recharge forward, but only while it sits
 * in the body's secondary slot.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    /// <summary>
    /// Secondary that spits one fire projectile from the head after a fixed 0.15 s delay, or at
    /// the end of a shorter cast, then returns to main when the cast duration ends.
    /// </summary>
    public class FireSpit : BaseSkillState
    {
        private const float FireDelay = 0.15f;
        private float duration = 0.35f;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // The cast is at least 0.1 s before scaling; 0.35 s at 1.4 attack speed gives 0.25 s.
            duration = Mathf.Max(0.1f, DrogozConfig.FireSpitCastDuration.Value) / Mathf.Max(0.01f, attackSpeedStat);
            var magazine = GetComponent<DrogozMagazineRechargeComponent>();
            if (magazine)
            {
                magazine.InterruptReload(duration);
            }

            StartAimMode(GetAimRay(), 1f, false);
            PlayCrossfade("Gesture, Override", "FireSpit", 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }

            // The fire check runs before the exit check, so a cast shorter than 0.15 s still
            // fires, on its last tick.
            if (!fired && fixedAge >= Mathf.Min(FireDelay, duration))
            {
                fired = true;
                Fire();
            }

            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            var ray = GetAimRay();
            DrogozProjectileAim.GetHeadAim(gameObject, ray, out var origin, out var rotation);
            DrogozSounds.PlayFireSpitShoot(origin);

            // Skin index 1 uses FireSpitPrefab and every other skin uses the default prefab; if
            // the chosen prefab is unset, it falls back to FireSpitPrefab.
            var prefab = characterBody && characterBody.skinIndex == 1
                ? Projectiles.FireSpitPrefab
                : Projectiles.FireSpitPrefabDefault;
            if (!prefab)
            {
                prefab = Projectiles.FireSpitPrefab;
            }

            // Damage is the damage stat times the configured coefficient, with a negative
            // coefficient or force becoming 0; hits are tagged as Secondary-source damage.
            ProjectileManager.instance.FireProjectile(
                prefab,
                origin,
                Util.QuaternionSafeLookRotation(rotation),
                gameObject,
                damageStat * Mathf.Max(0f, DrogozConfig.FireSpitDirectDamage.Value),
                Mathf.Max(0f, DrogozConfig.FireSpitForce.Value),
                RollCrit(),
                DamageColorIndex.Default,
                null,
                -1f,
                new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary));
        }

        public static bool ReduceCooldown(CharacterBody body, float seconds)
        {
            // Returns true only when the remaining cooldown actually got shorter. A missing body
            // or skill locator, or seconds at or below zero, changes nothing.
            if (!body || seconds <= 0f || !body.skillLocator)
            {
                return false;
            }

            var secondary = body.skillLocator.secondary;
            // Matched by skill name, so another secondary in the slot is left alone.
            if (!secondary || !secondary.skillDef || secondary.skillDef.skillName != "DrogozFireSpit")
            {
                return false;
            }

            // Full stock, no recharge amount or no running cooldown leaves nothing to reduce.
            if (secondary.stock >= secondary.maxStock || secondary.rechargeStock <= 0 || secondary.cooldownRemaining <= 0f)
            {
                return false;
            }

            var before = secondary.cooldownRemaining;
            var finalInterval = secondary.GetFinalRechargeInterval();
            // Capped at the final interval, so one call can at most finish the current recharge;
            // for example, an interval of 6 s with the stopwatch at 2 s plus 3 s moves it to 5 s.
            secondary.rechargeStopwatch = Mathf.Min(finalInterval, secondary.rechargeStopwatch + Mathf.Max(0f, seconds));
            // The small tolerance keeps float noise from counting as a reduction.
            return secondary.cooldownRemaining < before - 0.0001f;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
