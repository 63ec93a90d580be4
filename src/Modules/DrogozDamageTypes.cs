/*
 * Reserves three modded damage types through R2API and keeps them in static fields so other code
 * can tag rocket hits and recognise them later.
 */
using R2API;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozDamageTypes
    {
        internal static DamageAPI.ModdedDamageType RocketSplash;
        internal static DamageAPI.ModdedDamageType SalvoRocket;
        internal static DamageAPI.ModdedDamageType SalvoLastRocket;

        internal static bool initialized;

        internal static void Init()
        {
            // A second call returns early, so the fields keep the types from the first
            // reservation.
            if (initialized)
            {
                return;
            }

            RocketSplash = DamageAPI.ReserveDamageType();
            SalvoRocket = DamageAPI.ReserveDamageType();
            SalvoLastRocket = DamageAPI.ReserveDamageType();
            initialized = true;
        }
    }
}
