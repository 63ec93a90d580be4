/*
 * On entry the state pauses the magazine reload for its own duration, reports the shot to the
 * magazine and picks a clip; spawning the rocket and leaving both happen only on the authority, in
 * FixedUpdate.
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
    /// Primary fire. It plays a shoot gesture, using the booster clip when airborne, and fires one
    /// rocket after 0.12 s, or at the end of a shorter state. It holds the state for the fire
    /// interval scaled by attack speed.
    /// </summary>
    public class RocketLauncher : BaseSkillState
    {
        private const float FireDelay = 0.12f;
        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // The interval is floored at 0.05 s before scaling; 0.5 s at 2.0 attack speed gives
            // 0.25 s.
            duration = Mathf.Max(0.05f, DrogozConfig.RocketFireInterval.Value) / Mathf.Max(0.01f, attackSpeedStat);
            var magazine = GetComponent<DrogozMagazineRechargeComponent>();
            if (magazine)
            {
                magazine.InterruptReload(duration);
                // Reported on entry, before the rocket actually fires.
                magazine.NotifyPrimaryShot();
            }

            var aimRay = GetAimRay();
            StartAimMode(aimRay, 1f, false);

            // A missing motor counts as grounded, so the standard Shoot clip plays.
            var airborne = characterMotor && !characterMotor.isGrounded;
            var clip = airborne ? "BoosterShoot" : "Shoot";
            Log.Debug("Animation", "Drogoz animation request: Gesture, Override -> " + clip);
            PlayCrossfade("Gesture, Override", clip, 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }

            // The fire check runs before the exit check, so a 0.08 s state still launches its
            // rocket on its final tick.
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
            // GetMuzzleAim turns the aim ray into the launch origin and direction, and the sound
            // plays at that origin.
            DrogozProjectileAim.GetMuzzleAim(gameObject, ray, out var origin, out var rotation);
            DrogozSounds.PlayRocketShoot(origin);

            // Damage is the damage stat times RocketDamage and force comes from RocketForce, both
            // floored at zero; hits are tagged as Primary-source damage.
            ProjectileManager.instance.FireProjectile(
                Projectiles.RocketPrefab,
                origin,
                Util.QuaternionSafeLookRotation(rotation),
                gameObject,
                damageStat * Mathf.Max(0f, DrogozConfig.RocketDamage.Value),
                Mathf.Max(0f, DrogozConfig.RocketForce.Value),
                RollCrit(),
                DamageColorIndex.Default,
                null,
                -1f,
                new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary));
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
