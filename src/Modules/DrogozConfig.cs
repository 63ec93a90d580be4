/*
 * Declares the character's tunable settings as static BepInEx ConfigEntry fields and binds them in
 * Init. Each field gets a section, a key, a default value and a description through
 * Config.BindAndOptions. The fields stay null until Init runs, so Init must finish before anything
 * reads an entry's Value, including IsDebugTagEnabled. IsDebugTagEnabled puts a master debug
 * switch above ten category switches, so logging can be gated by a short tag string.
 */
using BepInEx.Configuration;
using UnityEngine;
using RoR2;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// A static holder with no instance state. Every member is internal, so only this assembly can
    /// reach these settings.
    /// </summary>
    internal static class DrogozConfig
    {
        /// <summary>
        /// Bound to General/UseRoR2Facing with default false. AimFacingYawOffset only describes the
        /// crosshair-facing mode that this switch turns off.
        /// </summary>
        internal static ConfigEntry<bool> UseRoR2Facing;
        /// <summary>
        /// Default -20 degrees. Its description says only the model turns, so a maintainer should
        /// not expect the crosshair or projectile direction to move with it.
        /// </summary>
        internal static ConfigEntry<float> AimFacingYawOffset;
        /// <summary>
        /// Gate for every category below. IsDebugTagEnabled returns false while this is off,
        /// whatever the category entries hold.
        /// </summary>
        internal static ConfigEntry<bool> DebugEnabled;
        /// <summary>
        /// Besides its own category, this entry answers for any tag that IsDebugTagEnabled does not
        /// match. That includes misspelled tags, tags with different casing, and null.
        /// </summary>
        internal static ConfigEntry<bool> DebugGeneral;
        /// <summary>
        /// The nine entries from here to DebugVfx each pair with exactly one tag string in
        /// IsDebugTagEnabled. A new category needs both a field here and a new arm in that switch.
        /// </summary>
        internal static ConfigEntry<bool> DebugAbilities;
        internal static ConfigEntry<bool> DebugBuffs;
        internal static ConfigEntry<bool> DebugLoadouts;
        internal static ConfigEntry<bool> DebugNetworking;
        internal static ConfigEntry<bool> DebugAnimation;
        internal static ConfigEntry<bool> DebugTalents;
        internal static ConfigEntry<bool> DebugBooster;
        internal static ConfigEntry<bool> DebugAudio;
        internal static ConfigEntry<bool> DebugVfx;

        /// <summary>
        /// This entry and LoadoutCardsEnabled are the only two bound with a trailing true argument.
        /// They are also the only two whose descriptions say a restart is required.
        /// </summary>
        internal static ConfigEntry<bool> AllowTwoTalents;
        internal static ConfigEntry<bool> LoadoutCardsEnabled;
        /// <summary>
        /// Default 1, which its description calls the authored level. It is a plain float with no
        /// range applied in this class.
        /// </summary>
        internal static ConfigEntry<float> AudioVolumeScale;
        /// <summary>
        /// The six ProcCoefficients entries share one section. Defaults: direct hits 1 for rockets
        /// and Fire Spit, 0.65 for Salvo; splash 0.5 for all three.
        /// </summary>
        internal static ConfigEntry<float> RocketDirectProc;
        internal static ConfigEntry<float> RocketSplashProc;
        internal static ConfigEntry<float> SalvoDirectProc;
        internal static ConfigEntry<float> SalvoSplashProc;
        internal static ConfigEntry<float> FireSpitDirectProc;
        internal static ConfigEntry<float> FireSpitDetonationProc;

        // Rocket Launcher
        internal static ConfigEntry<float> RocketDamage;
        /// <summary>
        /// Default 6 meters. Salvo's own radius default of 9.5 is bound separately, so changing
        /// this one leaves Salvo rockets as they are.
        /// </summary>
        internal static ConfigEntry<float> RocketRadius;
        internal static ConfigEntry<float> RocketSpeed;
        internal static ConfigEntry<float> RocketForce;
        /// <summary>
        /// Default 0.85 seconds. Its description marks it as the value before attack speed is
        /// applied; the scaling itself is outside this class.
        /// </summary>
        internal static ConfigEntry<float> RocketFireInterval;
        internal static ConfigEntry<float> RocketReloadDuration;
        internal static ConfigEntry<float> RocketAutoReloadDelay;
        /// <summary>
        /// One of the few int entries. The int literal passed in Init is what makes BindAndOptions
        /// produce a ConfigEntry&lt;int&gt;.
        /// </summary>
        internal static ConfigEntry<int>   RocketMaxStock;
        /// <summary>
        /// The self-knockback force (default 720) and its horizontal multiplier (default 1.15) are
        /// stored as two separate floats.
        /// </summary>
        internal static ConfigEntry<float> RocketSelfKnockback;
        internal static ConfigEntry<float> RocketSelfKnockbackHorizontal;
        internal static ConfigEntry<bool>  RocketSelfDamage;
        /// <summary>
        /// Paired with the RocketSelfDamage switch above it. Read as its description frames it, the
        /// defaults combine to 4.8 × 0.15 = 0.72, so a self-hit would be worth 72% of base damage.
        /// </summary>
        internal static ConfigEntry<float> RocketSelfDamageMultiplier;
        /// <summary>
        /// When true, its description names HalfLinear falloff for splash; FireSpitUseFalloff is
        /// the matching switch for Fire Spit.
        /// </summary>
        internal static ConfigEntry<bool>  RocketUseFalloff;

        // Thrust
        internal static ConfigEntry<float> ThrustCooldown;
        /// <summary>
        /// Refund per enemy hit by a Fire Spit detonation. With the 11-second default cooldown, a
        /// detonation hitting three enemies would remove 3 × 1.5 = 4.5 seconds.
        /// </summary>
        internal static ConfigEntry<float> ThrustRefundPerEnemy;
        /// <summary>
        /// The upward value is described as a minimum speed, the forward value as a speed. Both are
        /// in meters per second.
        /// </summary>
        internal static ConfigEntry<float> ThrustUpwardVelocity;
        internal static ConfigEntry<float> ThrustForwardVelocity;
        /// <summary>
        /// Its description applies it to all Thrust impulse and velocity. Taken that way, the
        /// defaults give 22 × 1.3 = 28.6 upward and 6 × 1.3 = 7.8 forward.
        /// </summary>
        internal static ConfigEntry<float> ThrustForceMultiplier;
        internal static ConfigEntry<float> ThrustMomentumOverride;
        internal static ConfigEntry<float> ThrustRedirectMaxTurnAngle;
        /// <summary>
        /// A fraction of maximum fuel. With BoosterFuelCapacity at its default of 100, each
        /// activation would restore 25 fuel.
        /// </summary>
        internal static ConfigEntry<float> ThrustBoosterRefillPercent;
        internal static ConfigEntry<float> ThrustDuration;
        internal static ConfigEntry<float> ThrustMoveSpeedBonus;
        /// <summary>
        /// A fraction of drain removed. At the default drain of 31.25 per second, 0.2 leaves 25 per
        /// second, so a 100-fuel tank would last 4 seconds instead of 3.2.
        /// </summary>
        internal static ConfigEntry<float> ThrustFuelEfficiencyReduction;
        internal static ConfigEntry<float> ThrustFuelEfficiencyDuration;

        // Fire Spit
        internal static ConfigEntry<float> FireSpitCooldown;
        internal static ConfigEntry<float> FireSpitDirectDamage;
        /// <summary>
        /// The detonation coefficient of 15 is 12.5 times the direct-hit default of 1.2.
        /// </summary>
        internal static ConfigEntry<float> FireSpitDetonationDamage;
        internal static ConfigEntry<float> FireSpitDetonationRadius;
        /// <summary>
        /// Separate from FireSpitDetonationRadius above, even though both default to 15. Its
        /// description says it may exceed the damage radius, so the two can be tuned apart.
        /// </summary>
        internal static ConfigEntry<float> FireSpitRocketDetonationRadius;
        internal static ConfigEntry<bool>  FireSpitUseFalloff;
        internal static ConfigEntry<float> FireSpitSpeed;
        /// <summary>
        /// Default 0, described as keeping the projectile straight. Any positive value would curve
        /// it under gravity.
        /// </summary>
        internal static ConfigEntry<float> FireSpitGravityScale;
        /// <summary>
        /// Collider and model sizes are separate multipliers, defaulting to 1 and 1.75. The visible
        /// blob is larger than what collides.
        /// </summary>
        internal static ConfigEntry<float> FireSpitHitboxScale;
        internal static ConfigEntry<float> FireSpitVisualScale;
        internal static ConfigEntry<float> FireSpitExplosionScale;
        internal static ConfigEntry<bool>  FireSpitTerrormorphParticles;
        /// <summary>
        /// Seconds before an untouched spit expires. Per its description it does not detonate when
        /// it times out.
        /// </summary>
        internal static ConfigEntry<float> FireSpitLifetime;
        internal static ConfigEntry<float> FireSpitForce;
        internal static ConfigEntry<float> FireSpitCastDuration;
        /// <summary>
        /// Stored under the FireSpit section although it boosts damage from all sources. A default
        /// of 0.3 adds 30% while the mark lasts, and MarkDuration sets that time at 4 seconds.
        /// </summary>
        internal static ConfigEntry<float> MarkDamageBonus;
        internal static ConfigEntry<float> MarkDuration;

        // Salvo
        internal static ConfigEntry<float> SalvoCooldown;
        /// <summary>
        /// Default 3.5 per rocket. With ShieldBonus at 1, described as 100% extra, a shielded
        /// target would take the equivalent of 7.0.
        /// </summary>
        internal static ConfigEntry<float> SalvoDamage;
        internal static ConfigEntry<float> SalvoRadius;
        /// <summary>
        /// The gap between Salvo rockets (0.08 s by default) is far shorter than the Rocket
        /// Launcher's 0.85-second FireInterval.
        /// </summary>
        internal static ConfigEntry<float> SalvoShotInterval;
        internal static ConfigEntry<float> SalvoReloadDelay;
        /// <summary>
        /// Setting it to 0 is the documented way to turn the shield bonus off.
        /// </summary>
        internal static ConfigEntry<float> SalvoShieldBonus;

        // Combustible
        internal static ConfigEntry<int>   CombustibleBurnStacks;
        /// <summary>
        /// Burn stacks are an int while duration and damage multiplier are floats. The defaults are
        /// 8 stacks of 4 seconds at 0.25 each.
        /// </summary>
        internal static ConfigEntry<float> CombustibleBurnDuration;
        internal static ConfigEntry<float> CombustibleBurnDamageMultiplier;
        /// <summary>
        /// Two upward knockback forces chosen by whether the target is grounded (1800) or airborne
        /// (1200).
        /// </summary>
        internal static ConfigEntry<float> CombustibleKnockbackForce;
        internal static ConfigEntry<float> CombustibleAirKnockbackForce;

        // Wyrm Jets
        internal static ConfigEntry<float> WyrmJetsVerticalSpeedMultiplier;
        /// <summary>
        /// The two vertical multipliers are described per Wyrm Jets stack. The horizontal speed and
        /// steering multipliers below are not.
        /// </summary>
        internal static ConfigEntry<float> WyrmJetsVerticalAccelerationMultiplier;
        internal static ConfigEntry<float> WyrmJetsHorizontalSpeedMultiplier;
        internal static ConfigEntry<float> WyrmJetsSteeringMultiplier;
        /// <summary>
        /// A fraction of incoming damage, default 0.15. Its description limits it to when the
        /// character is airborne.
        /// </summary>
        internal static ConfigEntry<float> WyrmJetsAirDamageReduction;

        // Reign of Terror
        internal static ConfigEntry<int> ReignOfTerrorAmmo;
        /// <summary>
        /// Seconds per stack taken off Salvo's cooldown. One stack would bring the default 20
        /// seconds down to 15.
        /// </summary>
        internal static ConfigEntry<float> ReignOfTerrorCooldownReduction;

        // Dragon Punch
        internal static ConfigEntry<float> DragonPunchCooldown;
        /// <summary>
        /// Keys in this section repeat the section name, so the saved settings read as
        /// DragonPunch/DragonPunchCooldown and so on. A renamed key string would not pick up an
        /// already saved value.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchDamage;
        internal static ConfigEntry<float> DragonPunchProc;
        internal static ConfigEntry<float> DragonPunchChannel;
        internal static ConfigEntry<float> DragonPunchFlightTime;
        internal static ConfigEntry<float> DragonPunchSpeed;
        internal static ConfigEntry<float> DragonPunchRadius;
        /// <summary>
        /// A health fraction. At 0.35, a target with 1000 max health qualifies below 350.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchExecuteThreshold;
        /// <summary>
        /// Fraction of cooldown refunded on timeout or cancel. Against the 30-second default
        /// cooldown that would be 9 seconds.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchRefund;
        /// <summary>
        /// Its description counts this lockout from the end of channeling; canceling during the
        /// channel itself is not allowed.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchCancelLockout;
        internal static ConfigEntry<float> DragonPunchKillRadius;
        internal static ConfigEntry<float> DragonPunchKillDamage;
        /// <summary>
        /// The Sitting Duck entries live in the DragonPunch section. They give a radius of 80, a
        /// sweep every 0.15 seconds and 10 seconds of attention.
        /// </summary>
        internal static ConfigEntry<float> SittingDuckRadius;
        internal static ConfigEntry<float> SittingDuckCheckInterval;
        internal static ConfigEntry<float> SittingDuckAttention;
        /// <summary>
        /// When false, its description limits Sitting Duck to enemies that already have a target.
        /// </summary>
        internal static ConfigEntry<bool>  SittingDuckAffectsUntargeted;
        internal static ConfigEntry<float> DragonPunchReignDamage;
        /// <summary>
        /// The angle is the full cone (80 degrees by default, so 40 degrees on each side of the
        /// axis) and the radius is the cone's length.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignConeAngle;
        internal static ConfigEntry<float> DragonPunchReignConeRadius;
        internal static ConfigEntry<float> DragonPunchReignProc;
        /// <summary>
        /// Seconds off Dragon Punch's cooldown per kill. Three kills by the ram would remove 9 of
        /// the 30 default seconds.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignCooldownReductionPerKill;
        internal static ConfigEntry<float> DragonPunchReignFlightTime;
        /// <summary>
        /// Per-enemy repeat delay. At 0.5 seconds, a 6-second ram could hit the same enemy at most
        /// about 12 times.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignHitCooldown;
        internal static ConfigEntry<float> DragonPunchReignDamageGrowthPerHit;
        /// <summary>
        /// A ceiling for the per-hit growth on the line above. At 3, the ram's damage multiplier is
        /// described as capped at three times its start.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignMaxDamageMultiplier;
        /// <summary>
        /// Read as the descriptions state, the first kill adds 1 second and each later bonus is
        /// scaled by 0.5. So kills add 1, then 0.5, then 0.25, for a total that stays under 2
        /// seconds.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignKillDurationBonus;
        internal static ConfigEntry<float> DragonPunchReignKillDurationFalloff;
        internal static ConfigEntry<float> DragonPunchReignHitStop;
        /// <summary>
        /// Both speed factors scale DragonPunchSpeed. At 35 m/s the ram would start at 26.25 m/s
        /// and top out at 52.5 m/s.
        /// </summary>
        internal static ConfigEntry<float> DragonPunchReignStartSpeedFactor;
        internal static ConfigEntry<float> DragonPunchReignMaxSpeedFactor;
        internal static ConfigEntry<float> DragonPunchReignMaxRadiusFactor;

        /// <summary>
        /// Default 25, a quarter of the default 100-fuel capacity, for each extra jump.
        /// </summary>
        internal static ConfigEntry<float> BoosterFuelPerExtraJump;
        /// <summary>
        /// Its default is the float 3f / 28f, about 0.107. The value is a blend amount and not an
        /// angle in degrees.
        /// </summary>
        internal static ConfigEntry<float> BoosterAimPitchOffset;
        internal static ConfigEntry<float> BoosterFuelCapacity;
        /// <summary>
        /// With capacity 100 and a drain of 31.25 per second, a full tank empties in 3.2 seconds.
        /// </summary>
        internal static ConfigEntry<float> BoosterFuelDrainRate;
        internal static ConfigEntry<float> BoosterFuelRefillDelay;
        internal static ConfigEntry<float> BoosterFuelRefillRate;
        /// <summary>
        /// The three overspeed entries give drag endpoints. Drag runs from 0.75 per second just
        /// above MaxHorizontalSpeed (20 by default) to 15 per second at 45 total horizontal speed.
        /// </summary>
        internal static ConfigEntry<float> BoosterOverspeedDrag;
        internal static ConfigEntry<float> BoosterOverspeedDragMax;
        internal static ConfigEntry<float> BoosterOverspeedDragFullSpeed;
        /// <summary>
        /// A fraction of capacity needed to restart after an empty tank. At the default capacity
        /// that is 15 fuel.
        /// </summary>
        internal static ConfigEntry<float> BoosterReactivationPercent;
        /// <summary>
        /// Both refill multipliers default to 1 and are bound right after FuelRefillDelay, ahead of
        /// ReactivationPercent, even though they are declared after it.
        /// </summary>
        internal static ConfigEntry<float> BoosterGroundRefillMultiplier;
        internal static ConfigEntry<float> BoosterAirRefillMultiplier;
        internal static ConfigEntry<float> BoosterLiftAcceleration;
        internal static ConfigEntry<float> BoosterMaxLiftSpeed;
        internal static ConfigEntry<float> BoosterHorizontalAcceleration;
        internal static ConfigEntry<float> BoosterSteeringSpeed;
        /// <summary>
        /// The base cap is 20. Read as its description states, with MoveSpeedBonusEffectiveness at
        /// 0.25 a body bonus of +40% would add only +10%, giving 22.
        /// </summary>
        internal static ConfigEntry<float> BoosterMaxHorizontalSpeed;
        internal static ConfigEntry<float> BoosterMoveSpeedBonusEffectiveness;
        /// <summary>
        /// Air control while boosting (0.054) is 1.5 times the unboosted value of 0.036. Both
        /// descriptions say the original value comes back on landing.
        /// </summary>
        internal static ConfigEntry<float> BoosterAirControlMultiplier;
        internal static ConfigEntry<float> NormalAirControlMultiplier;
        internal static ConfigEntry<bool>  BoosterShowFuelHud;

        /// <summary>
        /// The Enabled switch gates the five tuning values that follow. It is one of the entries
        /// bound with a trailing false.
        /// </summary>
        internal static ConfigEntry<bool> AirAggroEnabled;
        /// <summary>
        /// Chance per check, with checks every 0.5 seconds by default. If each check is
        /// independent, one enemy would pick the character at least once in a second with
        /// probability 1 − 0.85² ≈ 0.28.
        /// </summary>
        internal static ConfigEntry<float> AirAggroChance;
        internal static ConfigEntry<float> AirAggroRadius;
        /// <summary>
        /// A ratio against the current target's distance. With a teammate 10 m from an enemy, the
        /// character must be within 15 m, and also within Radius (25 m by default).
        /// </summary>
        internal static ConfigEntry<float> AirAggroMaxDistanceRatio;
        internal static ConfigEntry<float> AirAggroAttentionDuration;
        internal static ConfigEntry<float> AirAggroCheckInterval;

        /// <summary>
        /// Returns whether a log call with this tag should print. Only the master switch and the
        /// one category entry chosen by the tag decide the result.
        /// </summary>
        internal static bool IsDebugTagEnabled(string tag)
        {
            // Checked first, so with the master off every tag returns false, even for a category
            // whose own entry is true.
            if (!DebugEnabled.Value)
            {
                return false;
            }

            // Matching is exact and case-sensitive on the string. "Booster" reads DebugBooster,
            // but "booster", "General", an empty string or null all fall through to DebugGeneral.
            return tag switch
            {
                "Abilities" => DebugAbilities.Value,
                "Buffs" => DebugBuffs.Value,
                "Loadouts" => DebugLoadouts.Value,
                "Networking" => DebugNetworking.Value,
                "Animation" => DebugAnimation.Value,
                "Talents" => DebugTalents.Value,
                "Booster" => DebugBooster.Value,
                "Audio" => DebugAudio.Value,
                "Vfx" => DebugVfx.Value,
                _ => DebugGeneral.Value
            };
        }

        /// <summary>
        /// Binds every entry in declaration groups and assigns each to its static field. It must
        /// run before any Value is read or IsDebugTagEnabled is called, because until then the
        /// fields are null and reading Value throws.
        /// </summary>
        internal static void Init()
        {
            // Each call passes section, key, default and description. A setting is stored under
            // its section and key strings, not the C# field name, so renaming a field is harmless
            // but changing a key string is not.
            UseRoR2Facing    = Config.BindAndOptions("General", "UseRoR2Facing", false,
                "Use normal Risk of Rain 2 movement-facing instead of forcing the model to face the crosshair.");
            AimFacingYawOffset = Config.BindAndOptions("General", "AimFacingYawOffset", -20f,
                "Model facing offset in degrees while crosshair-facing is active. Negative values turn the model left. The crosshair and projectiles do not change.");
            // The Debug section uses short keys such as Enabled and General, which differ from
            // their field names DebugEnabled and DebugGeneral.
            DebugEnabled   = Config.BindAndOptions("Debug", "Enabled", false,
                "Master switch for all Drogoz debug logs.");
            DebugGeneral   = Config.BindAndOptions("Debug", "General", false,
                "General setup and content debug logs.");
            DebugAbilities = Config.BindAndOptions("Debug", "Abilities", false,
                "Ability activation, cooldowns, healing, and damage-effect logs.");
            DebugBuffs     = Config.BindAndOptions("Debug", "Buffs", false,
                "Buff creation, icons, application, Easy Target, and damage-reduction logs.");
            DebugLoadouts  = Config.BindAndOptions("Debug", "Loadouts", false,
                "Loadout-card rank, save, and validation logs.");
            DebugNetworking = Config.BindAndOptions("Debug", "Networking", false,
                "Card loadout network sync logs.");
            DebugAnimation = Config.BindAndOptions("Debug", "Animation", false,
                "Animation state and reload logs.");
            DebugTalents   = Config.BindAndOptions("Debug", "Talents", false,
                "Talent selection and talent-effect logs.");
            DebugBooster   = Config.BindAndOptions("Debug", "Booster", false,
                "Booster speed, fuel, and movement logs.");
            DebugAudio     = Config.BindAndOptions("Debug", "Audio", false,
                "Wwise and Unity audio debug logs.");
            DebugVfx       = Config.BindAndOptions("Debug", "Vfx", false,
                "Explosion and effect debug logs.");
            // The trailing true here and on LoadoutCardsEnabled is passed only for the two
            // settings whose descriptions ask for a restart.
            AllowTwoTalents = Config.BindAndOptions("General", "AllowTwoTalents", false,
                "Allow two talent rows so one talent from each pair can be active. Restart required.",
                true);
            LoadoutCardsEnabled = Config.BindAndOptions("General", "LoadoutCardsEnabled", false,
                "Show the loadout-card screen and apply card effects. Restart required.",
                true);
            AudioVolumeScale = Config.BindAndOptions("Audio", "VolumeScale", 1f,
                "Multiplier for all Drogoz custom audio. 1.0 uses the authored level.",
                false);
            // The six proc-coefficient entries pass an explicit trailing false.
            RocketDirectProc = Config.BindAndOptions("ProcCoefficients", "RocketDirect", 1f,
                "Proc coefficient for a direct Rocket Launcher hit.", false);
            RocketSplashProc = Config.BindAndOptions("ProcCoefficients", "RocketSplash", 0.5f,
                "Proc coefficient for Rocket Launcher splash hits.", false);
            SalvoDirectProc = Config.BindAndOptions("ProcCoefficients", "SalvoDirect", 0.65f,
                "Proc coefficient for direct Salvo rocket hits.", false);
            SalvoSplashProc = Config.BindAndOptions("ProcCoefficients", "SalvoSplash", 0.5f,
                "Proc coefficient for Salvo rocket splash hits.", false);
            FireSpitDirectProc = Config.BindAndOptions("ProcCoefficients", "FireSpitDirect", 1f,
                "Proc coefficient for a direct Fire Spit hit.", false);
            FireSpitDetonationProc = Config.BindAndOptions("ProcCoefficients", "FireSpitDetonation", 0.5f,
                "Proc coefficient for Fire Spit detonation splash.", false);

            // Rocket Launcher
            RocketDamage        = Config.BindAndOptions("RocketLauncher", "Damage",         4.8f,
                "Rocket damage coefficient. 4.8 is 480%.");
            RocketRadius        = Config.BindAndOptions("RocketLauncher", "Radius",         6f,
                "Rocket explosion radius in meters. The explosion VFX uses the same scale.");
            RocketSpeed         = Config.BindAndOptions("RocketLauncher", "Speed",          75f,
                "Rocket forward speed in meters per second.");
            RocketForce         = Config.BindAndOptions("RocketLauncher", "Force",          600f,
                "Rocket knockback force against enemies.");
            RocketFireInterval  = Config.BindAndOptions("RocketLauncher", "FireInterval",   0.85f,
                "Seconds between rockets before attack speed.");
            RocketReloadDuration = Config.BindAndOptions("RocketLauncher", "ReloadDuration", 2.5f,
                "Seconds for a full reload before attack speed.");
            RocketAutoReloadDelay = Config.BindAndOptions("RocketLauncher", "AutoReloadDelay", 1.5f,
                "Seconds after not shooting before a partial magazine auto reloads. Auto reload can be interrupted by Primary, Fire Spit, Salvo, and Salvo barrage.");
            // The literal's type selects the entry type. The literal 6 yields ConfigEntry<int>;
            // writing 6f would create a float entry that cannot be assigned to this field.
            RocketMaxStock      = Config.BindAndOptions("RocketLauncher", "MaxStock",       6,
                "Maximum Rocket Launcher stocks.");
            RocketSelfKnockback = Config.BindAndOptions("RocketLauncher", "SelfKnockback",  720f,
                "Rocket jump force applied to Drogoz.");
            RocketSelfKnockbackHorizontal = Config.BindAndOptions("RocketLauncher", "SelfKnockbackHorizontal", 1.15f,
                "Horizontal multiplier for Drogoz rocket jumps.");
            RocketSelfDamage    = Config.BindAndOptions("RocketLauncher", "SelfDamage",     true,
                "Allow rockets to damage Drogoz.");
            RocketSelfDamageMultiplier = Config.BindAndOptions("RocketLauncher", "SelfDamageMultiplier", 0.15f,
                "Fraction of rocket damage dealt to Drogoz. 0.15 is 15%.");
            RocketUseFalloff    = Config.BindAndOptions("RocketLauncher", "UseFalloff",     true,
                "Use gradual HalfLinear damage falloff for rocket splash.");

            // Thrust
            ThrustCooldown = Config.BindAndOptions("Thrust", "Cooldown", 11f,
                "Seconds for Thrust cooldown.");
            ThrustRefundPerEnemy = Config.BindAndOptions("Thrust", "RefundPerEnemy", 1.5f,
                "Seconds removed from Thrust cooldown for each enemy hit by a Fire Spit detonation.");
            ThrustUpwardVelocity = Config.BindAndOptions("Thrust", "UpwardVelocity", 22f,
                "Minimum upward speed in meters per second.");
            ThrustForwardVelocity = Config.BindAndOptions("Thrust", "ForwardVelocity", 6f,
                "Forward speed in meters per second.");
            ThrustForceMultiplier = Config.BindAndOptions("Thrust", "ForceMultiplier", 1.3f,
                "Multiplier for all Thrust impulse and velocity. 1.3 is 30% stronger.");
            ThrustMomentumOverride = Config.BindAndOptions("Thrust", "MomentumOverride", 0.55f,
                "Legacy additive-mode momentum removal. Thrust now redirects horizontal momentum and no longer uses this value.",
                false);
            ThrustRedirectMaxTurnAngle = Config.BindAndOptions("Thrust", "RedirectMaxTurnAngle", 75f,
                "Maximum degrees Thrust can turn existing horizontal momentum toward the crosshair in one activation.",
                false);
            ThrustBoosterRefillPercent = Config.BindAndOptions("Thrust", "BoosterRefillPercent", 0.25f,
                "Fraction of maximum booster fuel restored on each Thrust activation. 0.25 is 25%.",
                false);
            ThrustDuration = Config.BindAndOptions("Thrust", "Duration", 0.25f,
                "Seconds before Thrust returns to the main state.");
            ThrustMoveSpeedBonus = Config.BindAndOptions("Thrust", "MoveSpeedBonus", 0.2f,
                "Extra movement speed from Afterburner. 0.2 is 20% faster movement.");
            ThrustFuelEfficiencyReduction = Config.BindAndOptions("Thrust", "FuelEfficiencyReduction", 0.2f,
                "Fraction of Booster fuel drain removed by Afterburner. 0.2 is 20% less fuel use.");
            ThrustFuelEfficiencyDuration = Config.BindAndOptions("Thrust", "FuelEfficiencyDuration", 5f,
                "Seconds of Afterburner movement speed and reduced Booster fuel drain.");

            // Fire Spit
            FireSpitCooldown          = Config.BindAndOptions("FireSpit", "Cooldown",          8f,
                "Seconds for Fire Spit cooldown.");
            FireSpitDirectDamage      = Config.BindAndOptions("FireSpit", "DirectDamage",      1.2f,
                "Direct-hit damage coefficient. 1.2 is 120%.");
            FireSpitDetonationDamage  = Config.BindAndOptions("FireSpit", "DetonationDamage",  15f,
                "Detonation damage coefficient. 15 is 1500%.");
            FireSpitDetonationRadius  = Config.BindAndOptions("FireSpit", "DetonationRadius",  15f,
                "Fire Spit detonation radius in meters.");
            FireSpitRocketDetonationRadius = Config.BindAndOptions("FireSpit", "RocketDetonationRadius", 15f,
                "Radius around a rocket explosion that detonates Fire Spit. This can be larger than the damage radius.");
            FireSpitUseFalloff        = Config.BindAndOptions("FireSpit", "UseFalloff",        true,
                "Use gradual HalfLinear damage falloff for Fire Spit detonation.");
            FireSpitSpeed             = Config.BindAndOptions("FireSpit", "Speed",             20f,
                "Fire Spit projectile speed in meters per second.");
            // Unlike the Fire Spit entries around it, this one passes an explicit false.
            FireSpitGravityScale      = Config.BindAndOptions("FireSpit", "GravityScale",      0f,
                "Fire Spit gravity scale. Default 0 keeps it straight. Paladins stores 0.7.",
                false);
            FireSpitHitboxScale       = Config.BindAndOptions("FireSpit", "HitboxScale",       1f,
                "Fire Spit collider size multiplier. 1 keeps the collider smaller than the visible blob.");
            FireSpitVisualScale       = Config.BindAndOptions("FireSpit", "VisualScale",       1.75f,
                "Fire Spit model size multiplier.");
            FireSpitExplosionScale    = Config.BindAndOptions("FireSpit", "ExplosionScale",    2f,
                "Fire Spit explosion effect size multiplier. 2 is 100% bigger.");
            FireSpitTerrormorphParticles = Config.BindAndOptions("FireSpit", "TerrormorphParticles", true,
                "Show the green particle layer for Terrormorph explosions. Disable it to keep only the green flash.");
            FireSpitLifetime          = Config.BindAndOptions("FireSpit", "Lifetime",          5f,
                "Seconds before an untouched Fire Spit expires without detonating.");
            FireSpitForce             = Config.BindAndOptions("FireSpit", "Force",             600f,
                "Fire Spit detonation force.");
            FireSpitCastDuration      = Config.BindAndOptions("FireSpit", "CastDuration",      0.35f,
                "Fire Spit cast time in seconds before attack speed.");
            MarkDamageBonus           = Config.BindAndOptions("FireSpit", "MarkDamageBonus",   0.3f,
                "Extra damage from all sources while Draconic Brand is active. 0.3 is 30%.");
            MarkDuration              = Config.BindAndOptions("FireSpit", "MarkDuration",      4f,
                "Mark duration in seconds.");

            // Salvo
            SalvoCooldown     = Config.BindAndOptions("Salvo", "Cooldown",     20f,
                "Seconds for Salvo cooldown.");
            SalvoDamage       = Config.BindAndOptions("Salvo", "Damage",       3.5f,
                "Damage coefficient per Salvo rocket. 3.5 is 350%.");
            SalvoRadius       = Config.BindAndOptions("Salvo", "Radius",       9.5f,
                "Salvo rocket explosion radius in meters. Slightly larger than Rocket Launcher.");
            SalvoShotInterval = Config.BindAndOptions("Salvo", "ShotInterval", 0.08f,
                "Seconds between Salvo rockets.");
            SalvoReloadDelay  = Config.BindAndOptions("Salvo", "ReloadDelay",  0.5f,
                "Seconds after the last Salvo rocket before reload starts.");
            SalvoShieldBonus  = Config.BindAndOptions("Salvo", "ShieldBonus",  1f,
                "Extra Salvo damage against shielded targets. 1 is 100% extra. Set 0 to disable.");

            // Combustible
            CombustibleBurnStacks = Config.BindAndOptions("Combustible", "BurnStacks", 8,
                "Number of vanilla Burn stacks applied per Fire Spit hit.");
            CombustibleBurnDuration = Config.BindAndOptions("Combustible", "BurnDuration", 4f,
                "Duration of each vanilla Burn stack in seconds.");
            CombustibleBurnDamageMultiplier = Config.BindAndOptions("Combustible", "BurnDamageMultiplier", 0.25f,
                "Vanilla Burn damage multiplier per stack.");
            CombustibleKnockbackForce = Config.BindAndOptions("Combustible", "KnockbackForce", 1800f,
                "Extra upward Fire Spit detonation knockback force for grounded targets.");
            CombustibleAirKnockbackForce = Config.BindAndOptions("Combustible", "AirKnockbackForce", 1200f,
                "Extra upward Fire Spit detonation knockback force for airborne targets.");

            // Wyrm Jets
            WyrmJetsVerticalSpeedMultiplier = Config.BindAndOptions("WyrmJets", "VerticalSpeedMultiplier", 2f,
                "Booster maximum vertical speed multiplier per Wyrm Jets stack.");
            WyrmJetsVerticalAccelerationMultiplier = Config.BindAndOptions("WyrmJets", "VerticalAccelerationMultiplier", 1.57f,
                "Booster vertical acceleration multiplier per Wyrm Jets stack.");
            WyrmJetsHorizontalSpeedMultiplier = Config.BindAndOptions("WyrmJets", "HorizontalSpeedMultiplier", 2f,
                "Booster maximum horizontal speed multiplier with Wyrm Jets.");
            WyrmJetsSteeringMultiplier = Config.BindAndOptions("WyrmJets", "SteeringMultiplier", 1.3f,
                "Booster steering speed multiplier with Wyrm Jets.");
            WyrmJetsAirDamageReduction = Config.BindAndOptions("WyrmJets", "AirDamageReduction", 0.15f,
                "Fraction of incoming damage reduced while airborne with Wyrm Jets.");

            // Reign of Terror
            ReignOfTerrorAmmo = Config.BindAndOptions("ReignOfTerror", "Ammo", 6,
                "Primary ammo granted when Reign of Terror starts Salvo mode.");
            ReignOfTerrorCooldownReduction = Config.BindAndOptions("ReignOfTerror", "CooldownReduction", 5f,
                "Seconds removed from Salvo cooldown per Reign of Terror stack.");

            // Dragon Punch
            DragonPunchCooldown  = Config.BindAndOptions("DragonPunch", "DragonPunchCooldown",   30f,
                "Seconds for Dragon Punch cooldown.",                                             false);
            DragonPunchDamage    = Config.BindAndOptions("DragonPunch", "DragonPunchDamage",     80f,
                "Damage multiplier on base damage. 80 is 8000%.",                                 false);
            DragonPunchProc      = Config.BindAndOptions("DragonPunch", "DragonPunchProc",       3f,
                "Proc coefficient for Dragon Punch.",                                             false);
            DragonPunchChannel   = Config.BindAndOptions("DragonPunch", "DragonPunchChannel",    2f,
                "Seconds Drogoz channels before the punch flight.",                               false);
            DragonPunchFlightTime = Config.BindAndOptions("DragonPunch", "DragonPunchFlightTime", 4f,
                "Maximum seconds the punch can fly.",                                             false);
            DragonPunchSpeed     = Config.BindAndOptions("DragonPunch", "DragonPunchSpeed",      35f,
                "Flight speed in meters per second.");
            DragonPunchRadius    = Config.BindAndOptions("DragonPunch", "DragonPunchRadius",     1.6f,
                "Sphere radius for enemy hit detection.");
            DragonPunchExecuteThreshold = Config.BindAndOptions("DragonPunch", "DragonPunchExecuteThreshold", 0.35f,
                "Health fraction below which Dragon Punch executes.");
            DragonPunchRefund    = Config.BindAndOptions("DragonPunch", "DragonPunchRefund",     0.3f,
                "Cooldown refund fraction on timeout or cancel.");
            DragonPunchCancelLockout = Config.BindAndOptions("DragonPunch", "DragonPunchCancelLockout", 0.5f,
                "Seconds after channeling before Dragon Punch can be canceled. Cancel is not allowed during channel.");
            DragonPunchKillRadius = Config.BindAndOptions("DragonPunch", "DragonPunchKillRadius", 6f,
                "Radius of the on-hit bonus payload.");
            DragonPunchKillDamage = Config.BindAndOptions("DragonPunch", "DragonPunchKillDamage", 4f,
                "Damage multiplier on base damage for the on-hit bonus payload. 4 is 400%.");
            SittingDuckRadius    = Config.BindAndOptions("DragonPunch", "SittingDuckRadius",     80f,
                "Retarget radius while Dragon Punch is active.");
            SittingDuckCheckInterval = Config.BindAndOptions("DragonPunch", "SittingDuckCheckInterval", 0.15f,
                "Seconds between Sitting Duck retarget sweeps.");
            SittingDuckAttention = Config.BindAndOptions("DragonPunch", "SittingDuckAttention", 10f,
                "Seconds an enemy keeps Drogoz as its target after Sitting Duck retargeting.");
            SittingDuckAffectsUntargeted = Config.BindAndOptions("DragonPunch", "SittingDuckAffectsUntargeted", true,
                "Allow Sitting Duck to retarget enemies with no current target.");
            DragonPunchReignDamage = Config.BindAndOptions("DragonPunch", "DragonPunchReignDamage", 22f,
                "Reign of Terror ram damage multiplier on base damage. 22 is 2200%.");
            DragonPunchReignConeAngle = Config.BindAndOptions("DragonPunch", "DragonPunchReignConeAngle", 80f,
                "Full cone angle in degrees for Reign of Terror Dragon Punch.");
            DragonPunchReignConeRadius = Config.BindAndOptions("DragonPunch", "DragonPunchReignConeRadius", 12f,
                "Cone length in meters for Reign of Terror Dragon Punch.");
            DragonPunchReignProc = Config.BindAndOptions("DragonPunch", "DragonPunchReignProc", 1f,
                "Proc coefficient for each Reign of Terror Dragon Punch cone hit.");
            DragonPunchReignCooldownReductionPerKill = Config.BindAndOptions("DragonPunch", "DragonPunchReignCooldownReductionPerKill", 3f,
                "Seconds removed from Dragon Punch cooldown for each enemy killed by the Reign of Terror ram.");
            DragonPunchReignFlightTime = Config.BindAndOptions("DragonPunch", "DragonPunchReignFlightTime", 6f,
                "Base maximum seconds the Reign of Terror Dragon Punch ram can fly.");
            DragonPunchReignHitCooldown = Config.BindAndOptions("DragonPunch", "DragonPunchReignHitCooldown", 0.5f,
                "Seconds before the same enemy can be hit again by the Reign of Terror ram.");
            DragonPunchReignDamageGrowthPerHit = Config.BindAndOptions("DragonPunch", "DragonPunchReignDamageGrowthPerHit", 1.15f,
                "Damage multiplier growth per Reign of Terror ram hit.");
            DragonPunchReignMaxDamageMultiplier = Config.BindAndOptions("DragonPunch", "DragonPunchReignMaxDamageMultiplier", 3f,
                "Maximum damage multiplier for the Reign of Terror ram.");
            DragonPunchReignKillDurationBonus = Config.BindAndOptions("DragonPunch", "DragonPunchReignKillDurationBonus", 1f,
                "Seconds added to the Reign of Terror ram duration for the first kill.");
            DragonPunchReignKillDurationFalloff = Config.BindAndOptions("DragonPunch", "DragonPunchReignKillDurationFalloff", 0.5f,
                "Multiplier applied to the duration bonus for each kill after the first.");
            DragonPunchReignHitStop = Config.BindAndOptions("DragonPunch", "DragonPunchReignHitStop", 0.05f,
                "Seconds the Reign of Terror ram stops on each hit.");
            DragonPunchReignStartSpeedFactor = Config.BindAndOptions("DragonPunch", "DragonPunchReignStartSpeedFactor", 0.75f,
                "Reign of Terror ram starting speed as a fraction of Dragon Punch speed.");
            DragonPunchReignMaxSpeedFactor = Config.BindAndOptions("DragonPunch", "DragonPunchReignMaxSpeedFactor", 1.5f,
                "Maximum Reign of Terror ram speed as a fraction of Dragon Punch speed.");
            DragonPunchReignMaxRadiusFactor = Config.BindAndOptions("DragonPunch", "DragonPunchReignMaxRadiusFactor", 2.5f,
                "Maximum Reign of Terror ram hit radius multiplier.");

            BoosterFuelPerExtraJump = Config.BindAndOptions("Booster", "FuelPerExtraJump", 25f,
                "Fuel added for each extra jump granted by Feather or Earthbound Vessel.");
            // 3f / 28f is a float division done at compile time, giving about 0.10714 as the
            // default.
            BoosterAimPitchOffset = Config.BindAndOptions("Booster", "AimPitchOffset", 3f / 28f,
                "Vertical aim blend added while Booster is active. The default is about 7.5 degrees, 10 degrees less than the old 17.5-degree offset. Positive values aim higher.");
            BoosterFuelCapacity = Config.BindAndOptions("Booster", "FuelCapacity", 100f,
                "Maximum Booster fuel.");
            BoosterFuelDrainRate = Config.BindAndOptions("Booster", "FuelDrainRate", 31.25f,
                "Fuel used per second while flying. 100 fuel lasts 3.2 seconds.");
            // A default of 0 means no wait after the last fuel use.
            BoosterFuelRefillDelay = Config.BindAndOptions("Booster", "FuelRefillDelay", 0f,
                "Seconds after the last fuel use before fuel refills. Default 0 starts refill immediately on the ground.");
            BoosterFuelRefillRate = Config.BindAndOptions("Booster", "FuelRefillRate", 34.2f,
                "Base fuel restored per second after the refill delay. With the 1.5 ground multiplier, max fuel takes 2.7 seconds including delay.");
            BoosterOverspeedDrag = Config.BindAndOptions("Booster", "OverspeedDrag", 0.75f,
                "Minimum speed reduction per second just above MaxHorizontalSpeed.");
            BoosterOverspeedDragMax = Config.BindAndOptions("Booster", "OverspeedDragMax", 15f,
                "Maximum speed reduction per second at OverspeedDragFullSpeed.");
            BoosterOverspeedDragFullSpeed = Config.BindAndOptions("Booster", "OverspeedDragFullSpeed", 45f,
                "Total horizontal speed where overspeed drag reaches its maximum.");
            BoosterGroundRefillMultiplier = Config.BindAndOptions("Booster", "GroundRefillMultiplier", 1f,
                "Fuel refill speed multiplier while grounded.");
            BoosterAirRefillMultiplier = Config.BindAndOptions("Booster", "AirRefillMultiplier", 1f,
                "Fuel refill speed multiplier while in the air.");
            BoosterReactivationPercent = Config.BindAndOptions("Booster", "ReactivationPercent", 0.15f,
                "Fuel percentage required to restart Booster after the tank reaches zero. 0.15 is 15%.");
            BoosterLiftAcceleration = Config.BindAndOptions("Booster", "LiftAcceleration", 40f,
                "Upward acceleration in meters per second squared.");
            BoosterMaxLiftSpeed = Config.BindAndOptions("Booster", "MaxLiftSpeed", 7f,
                "Maximum upward speed added by Booster.");
            BoosterHorizontalAcceleration = Config.BindAndOptions("Booster", "HorizontalAcceleration", 11.9f,
                "Horizontal acceleration while Booster is active. At or above MaxHorizontalSpeed, it adds speed-neutral strafing instead of more speed.");
            BoosterSteeringSpeed = Config.BindAndOptions("Booster", "SteeringSpeed", 30f,
                "Degrees per second Booster can turn horizontal velocity while at or above MaxHorizontalSpeed. This turn assist does not add speed.");
            BoosterMaxHorizontalSpeed = Config.BindAndOptions("Booster", "MaxHorizontalSpeed", 20f,
                "Base maximum total horizontal speed Booster can accelerate toward. Body movement-speed bonuses use MoveSpeedBonusEffectiveness. Wyrm Jets keeps its full effect. Existing momentum above the cap is kept and reduced by drag.");
            BoosterMoveSpeedBonusEffectiveness = Config.BindAndOptions("Booster", "MoveSpeedBonusEffectiveness", 0.25f,
                "Fraction of body movement-speed bonuses applied to the Booster cap. 0.25 uses one quarter of each bonus.");
            BoosterAirControlMultiplier = Config.BindAndOptions("Booster", "AirControlMultiplier", 0.054f,
                "Air control used while Booster is active. Lower this to reduce vanilla speed dampening. Movement-speed bonuses reduce this dampening further. The original value is restored on landing.");
            NormalAirControlMultiplier = Config.BindAndOptions("Booster", "NormalAirControlMultiplier", 0.036f,
                "Air control used while airborne without Booster. Lower this to reduce vanilla speed dampening. Movement-speed bonuses reduce this dampening further. The original value is restored on landing.");
            BoosterShowFuelHud = Config.BindAndOptions("Booster", "ShowFuelHud", true,
                "Show the local player Booster fuel meter.");

            // Bound with an explicit false, as is MaxDistanceRatio. The other AirAggro entries
            // pass no trailing flag.
            AirAggroEnabled = Config.BindAndOptions("AirAggro", "Enabled", true,
                "Give airborne Drogoz a small chance to be targeted by nearby enemies.",
                false);
            AirAggroChance = Config.BindAndOptions("AirAggro", "Chance", 0.15f,
                "Chance per nearby enemy check to target airborne Drogoz. 0.15 is 15%.");
            AirAggroRadius = Config.BindAndOptions("AirAggro", "Radius", 25f,
                "Maximum distance in meters for the airborne target bias.");
            AirAggroMaxDistanceRatio = Config.BindAndOptions("AirAggro", "MaxDistanceRatio", 1.5f,
                "Maximum Drogoz distance compared with the current target. A closer teammate keeps priority beyond this ratio.",
                false);
            AirAggroAttentionDuration = Config.BindAndOptions("AirAggro", "AttentionDuration", 2f,
                "Seconds an enemy keeps Drogoz as its attack target after a successful bias.");
            AirAggroCheckInterval = Config.BindAndOptions("AirAggro", "CheckInterval", 0.5f,
                "Seconds between airborne target checks.");
        }
    }
}
