/*
 * Fires the salvo's rockets one at a time. On entry it starts the special cooldown through the
 * salvo mode component and pauses the magazine reload for 1 s; on the authority it also begins the
 * card barrage. Each authority tick reads the available ammo, fires one rocket per interval,
 * spends primary stock before card ammo and registers the rocket with the mode. When ammo runs out
 * the state ends, unless the hot_swap card is ranked, in which case it first waits up to 4 s while
 * rockets are pending. OnExit tells the mode the barrage ended.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class SalvoBarrage : BaseSkillState
    {
        private const float FirstShotDelay = 0.12f;
        /// <summary>
        /// Seconds the state keeps waiting, after ammo first hits zero, for pending rockets.
        /// </summary>
        private const float AmmoRefundGrace = 4f;
        private DrogozSalvoModeComponent mode;
        private float nextShotTime;
        private int shotIndex;
        private bool waitingForRefund;
        private float refundDeadline;

        public override void OnEnter()
        {
            base.OnEnter();

            StartAimMode(GetAimRay(), 1f, false);
            PlayCrossfade("Gesture, Override", "Salvo", 0.1f);
            mode = GetComponent<DrogozSalvoModeComponent>();
            if (!mode)
            {
                mode = gameObject.AddComponent<DrogozSalvoModeComponent>();
            }
            mode.StartCooldown();
            var magazine = GetComponent<DrogozMagazineRechargeComponent>();
            if (magazine)
            {
                magazine.InterruptReload(1f);
            }

            if (isAuthority)
            {
                mode.BeginCardBarrage();
            }
            Log.Debug("Abilities", string.Format(
                "Salvo started body={0} primaryStock={1} hotSwapRank={2} spitfireRank={3} baskRank={4} hyperRank={5}",
                characterBody.name,
                skillLocator && skillLocator.primary ? skillLocator.primary.stock : 0,
                DrogozCards.GetRank(characterBody, "hot_swap"),
                DrogozCards.GetRank(characterBody, "salvo_recycling"),
                DrogozCards.GetRank(characterBody, "bask"),
                DrogozCards.GetRank(characterBody, "hyper_boost")));
            // The first shot comes 0.12 s after entry; later shots follow at SalvoShotInterval.
            nextShotTime = FirstShotDelay;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }

            // With no primary slot there is no ammo to track, so the barrage ends at once.
            if (!skillLocator || !skillLocator.primary)
            {
                outer.SetNextStateToMain();
                return;
            }

            // Ammo comes from the mode when there is one, otherwise from primary stock alone.
            var availableAmmo = mode ? mode.TotalAmmo(skillLocator.primary) : skillLocator.primary.stock;

            if (availableAmmo <= 0)
            {
                // Without a hot_swap rank, the barrage ends as soon as ammo is out.
                if (DrogozCards.GetRank(characterBody, "hot_swap") <= 0)
                {
                    outer.SetNextStateToMain();
                    return;
                }

                // The deadline is set once per empty spell; reaching zero at fixedAge 2.3 gives
                // 6.3.
                if (!waitingForRefund)
                {
                    waitingForRefund = true;
                    refundDeadline = fixedAge + AmmoRefundGrace;
                }

                // Keeps waiting only while rockets are pending and the deadline has not passed;
                // otherwise it logs and ends.
                if (mode && mode.HasPendingRockets && fixedAge < refundDeadline)
                {
                    return;
                }

                Log.Debug("Abilities", string.Format(
                    "Salvo ended body={0} primaryStock={1} bonusAmmo={2} pending={3} refundUsed={4:0.00}",
                    characterBody.name,
                    skillLocator.primary.stock,
                    mode ? mode.CardAmmo : 0,
                    mode ? mode.PendingRocketCount : 0,
                    mode ? mode.CardRefundUsed : 0f));
                outer.SetNextStateToMain();
                return;
            }

            // Ammo is back, so a later empty spell gets a fresh 4 s grace.
            waitingForRefund = false;

            // nextShotTime is not pushed back while waiting, so refunded ammo fires at once if its
            // slot time already passed.
            if (fixedAge < nextShotTime)
            {
                return;
            }

            Log.Debug("Abilities", string.Format(
                "Salvo fired body={0} shot={1} totalAmmo={2} primaryStock={3} bonusAmmo={4} pending={5}",
                characterBody.name,
                shotIndex + 1,
                availableAmmo,
                skillLocator.primary.stock,
                mode ? mode.CardAmmo : 0,
                mode ? mode.PendingRocketCount : 0));
            // availableAmmo is the count before this shot, so the shot taken at 1 is the last.
            FireRocket(availableAmmo);
            // Primary stock is spent first; card ammo is consumed only once the stock is 0.
            if (skillLocator.primary.stock > 0)
            {
                skillLocator.primary.stock--;
            }
            else if (mode)
            {
                mode.ConsumeCardAmmo();
            }

            // Floored at 0.02 s and not scaled by attack speed; with 0.1 s the shots land at about
            // 0.12, 0.22 and 0.32 s.
            nextShotTime = fixedAge + Mathf.Max(0.02f, DrogozConfig.SalvoShotInterval.Value);
        }

        private void FireRocket(int remaining)
        {
            var aimRay = GetAimRay();
            // The last rocket plays SalvoLast; the others alternate Salvo and SalvoAlt by
            // shotIndex before it increments, so shots 1, 2 and 3 play Salvo, SalvoAlt and Salvo.
            var clip = remaining <= 1 ? "SalvoLast" : (shotIndex % 2 == 0 ? "Salvo" : "SalvoAlt");
            PlayCrossfade("Gesture, Override", clip, 0.05f);
            shotIndex++;
            DrogozProjectileAim.GetMuzzleAim(gameObject, aimRay, out var origin, out var rotation);
            DrogozSounds.PlayRocketShoot(origin);

            var typeCombo = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
            // Every salvo rocket carries SalvoRocket, and the final one also carries
            // SalvoLastRocket; RocketLauncher's rockets carry neither.
            DamageAPI.AddModdedDamageType(ref typeCombo, DrogozDamageTypes.SalvoRocket);
            if (remaining <= 1)
            {
                DamageAPI.AddModdedDamageType(ref typeCombo, DrogozDamageTypes.SalvoLastRocket);
            }

            // Uses SalvoDamage as the coefficient but shares RocketForce with the normal primary.
            ProjectileManager.instance.FireProjectile(
                Projectiles.SalvoRocketPrefab,
                origin,
                Util.QuaternionSafeLookRotation(rotation),
                gameObject,
                damageStat * Mathf.Max(0f, DrogozConfig.SalvoDamage.Value),
                Mathf.Max(0f, DrogozConfig.RocketForce.Value),
                RollCrit(),
                DamageColorIndex.Default,
                null,
                -1f,
                typeCombo);

            if (mode)
            {
                // Each launched rocket is registered with the mode right after it is fired.
                mode.RegisterRocket();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // OnExit runs on every exit path, including interrupts, so the mode hears of the end
            // whenever it exists.
            if (mode)
            {
                mode.End();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
