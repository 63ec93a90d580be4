/*
 * Hooks stun, freeze, shock and damage handling so that a body carrying the Sitting Duck buff, or
 * whose dragon punch component reports it is flying, is spared crowd control. The three
 * SetStateOnHurt hooks skip the original call entirely, while the damage hook only strips the
 * Freeze2s flag before passing the hit on. Init installs the hooks on its first call only.
 */
using DrogozSurvivor.Components;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozDragonPunchHooks
    {
        private static bool hooked;

        internal static void Init()
        {
            if (hooked)
            {
                return;
            }

            On.RoR2.SetStateOnHurt.SetStun += OnSetStun;
            On.RoR2.SetStateOnHurt.SetFrozen += OnSetFrozen;
            On.RoR2.SetStateOnHurt.SetShock += OnSetShock;
            On.RoR2.HealthComponent.TakeDamage += OnTakeDamage;
            hooked = true;
        }

        /// <summary>
        /// Prefers the body on the state machine the hurt handler drives, falling back to the
        /// handler's own object; a missing handler or body lets crowd control proceed.
        /// </summary>
        private static bool ShouldIgnoreCrowdControl(SetStateOnHurt self)
        {
            if (!self)
            {
                return false;
            }

            CharacterBody body = self.targetStateMachine
                ? self.targetStateMachine.GetComponent<CharacterBody>()
                : self.GetComponent<CharacterBody>();

            if (!body)
            {
                return false;
            }

            // The buffDef check keeps this false if the Sitting Duck buff was never created.
            if (DrogozSittingDuck.buffDef && body.HasBuff(DrogozSittingDuck.buffDef))
            {
                return true;
            }

            DrogozDragonPunchComponent punch = body.GetComponent<DrogozDragonPunchComponent>();
            return punch && punch.IsFlying;
        }

        /// <summary>
        /// Same test as ShouldIgnoreCrowdControl, but it starts from a body for use by the damage
        /// hook.
        /// </summary>
        private static bool IsPunching(CharacterBody body)
        {
            if (!body)
            {
                return false;
            }

            if (DrogozSittingDuck.buffDef && body.HasBuff(DrogozSittingDuck.buffDef))
            {
                return true;
            }

            DrogozDragonPunchComponent punch = body.GetComponent<DrogozDragonPunchComponent>();
            return punch && punch.IsFlying;
        }

        /// <summary>
        /// Returning without calling orig drops the stun completely rather than shortening it.
        /// </summary>
        private static void OnSetStun(On.RoR2.SetStateOnHurt.orig_SetStun orig, SetStateOnHurt self, float duration)
        {
            if (ShouldIgnoreCrowdControl(self))
            {
                return;
            }

            orig(self, duration);
        }

        private static void OnSetFrozen(On.RoR2.SetStateOnHurt.orig_SetFrozen orig, SetStateOnHurt self, float duration)
        {
            if (ShouldIgnoreCrowdControl(self))
            {
                return;
            }

            orig(self, duration);
        }

        private static void OnSetShock(On.RoR2.SetStateOnHurt.orig_SetShock orig, SetStateOnHurt self, float duration)
        {
            if (ShouldIgnoreCrowdControl(self))
            {
                return;
            }

            orig(self, duration);
        }

        private static void OnTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (self && self.body && damageInfo != null && IsPunching(self.body))
            {
                // Only the Freeze2s bit is cleared; the damage amount and every other flag pass
                // through unchanged, so the hit still lands.
                damageInfo.damageType.damageType &= ~DamageType.Freeze2s;
            }

            orig(self, damageInfo);
        }
    }
}
