/*
 * Hooks damage taken so the server can change hits from Drogoz rockets before they are applied:
 * direct hits can be forced critical, salvo rockets deal more to targets that have shield or
 * barrier, and each such hit is reported to the card logic.
 */
using DrogozSurvivor.Components;
using R2API;
using RoR2;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozTalents
    {
        private static bool hooked;

        internal static void Init()
        {
            // The flag stops repeated Init calls from adding the hook twice.
            if (hooked) return;
            On.RoR2.HealthComponent.TakeDamage += HandleTakeDamage;
            hooked = true;
        }

        private static void HandleTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Only positive, non-DoT damage on the server counts, and it must come from a rocket
            // inflictor with an attacker body; self-hits are excluded.
            if (UnityEngine.Networking.NetworkServer.active && damageInfo.damage > 0f && damageInfo.attacker && damageInfo.inflictor && self.body && (damageInfo.damageType.damageType & DamageType.DoT) == 0)
            {
                var attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                DrogozRocketComponent rocket = damageInfo.inflictor.GetComponent<DrogozRocketComponent>();
                if (attackerBody && attackerBody != self.body && rocket)
                {
                    DrogozMiscComponent misc = attackerBody.GetComponent<DrogozMiscComponent>();
                    bool directHit = !DamageAPI.HasModdedDamageType(damageInfo, DrogozDamageTypes.RocketSplash);
                    if (directHit && misc && misc.HasFusillade) damageInfo.crit = true;

                    if (DamageAPI.HasModdedDamageType(damageInfo, DrogozDamageTypes.SalvoRocket) && (self.shield > 0f || self.barrier > 0f))
                        damageInfo.damage *= 1f + UnityEngine.Mathf.Max(0f, DrogozConfig.SalvoShieldBonus.Value);

                    DrogozCards.OnRocketHit(attackerBody, self, damageInfo.inflictor, DamageAPI.HasModdedDamageType(damageInfo, DrogozDamageTypes.SalvoRocket), directHit);
                }
            }
            // The original damage path always runs after any changes, including for hits that are
            // not rockets.
            orig(self, damageInfo);
        }
    }
}
