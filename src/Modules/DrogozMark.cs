/*
 * Creates the Draconic Brand buff and hooks damage so that any body carrying it takes extra damage
 * on the server. Apply runs only on the server. It records the source on a mark component on the
 * victim, creating the component if absent, and adds a timed buff for the same duration. The
 * damage hook looks only at the buff.
 */
using DrogozSurvivor.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozMark
    {
        internal static BuffDef buffDef;
        private static bool hooked;

        internal static void Init()
        {
            if (buffDef)
            {
                return;
            }

            BuffDef vanilla = DLC4Content.Buffs.MalignantAttraction;
            Sprite icon = DrogozIcons.LoadBuffIcon(null, null, null, "draconicbrand.png", out string iconSource);
            // Borrows the colour of the game's Malignant Attraction buff when it exists, otherwise
            // uses a fixed colour.
            buffDef = Content.CreateAndAddBuff("PERSONAL_DROGOZ_DRACONIC_BRAND", icon, vanilla ? vanilla.buffColor : new Color(1f, 0.35f, 0.1f), false, true);
            Log.Debug("Buffs", $"Draconic Brand custom buff hasIcon={buffDef != null && buffDef.iconSprite != null} source={iconSource}");
            if (!hooked)
            {
                On.RoR2.HealthComponent.TakeDamage += HandleTakeDamage;
                hooked = true;
            }
        }

        internal static void Apply(CharacterBody victim, GameObject source, float bonusDuration = 0f)
        {
            if (!NetworkServer.active || !victim || !source)
            {
                return;
            }

            DrogozMarkComponent marks = victim.GetComponent<DrogozMarkComponent>();
            if (!marks)
            {
                marks = victim.gameObject.AddComponent<DrogozMarkComponent>();
            }

            // A negative bonus counts as zero and the total is at least 0.1 s; for example, a 4 s
            // config with a 1.5 s bonus gives 5.5 s.
            float markDuration = Mathf.Max(0.1f, DrogozConfig.MarkDuration.Value + Mathf.Max(0f, bonusDuration));
            marks.AddSource(source, Time.time + markDuration);
            Log.Debug("Abilities", $"Draconic Brand applied target={victim.name} duration={markDuration:0.00}s bonus={bonusDuration:0.00}s hasIcon={buffDef != null && buffDef.iconSprite != null}");
            victim.AddTimedBuff(buffDef, markDuration);
        }

        private static void HandleTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (NetworkServer.active && damageInfo.damage > 0f && self.body && self.body.GetBuffCount(buffDef.buffIndex) > 0)
            {
                // A MarkDamageBonus of 0.25 turns 100 damage into 125; a negative config value
                // gives no bonus, and zero-damage hits are left untouched.
                damageInfo.damage *= 1f + Mathf.Max(0f, DrogozConfig.MarkDamageBonus.Value);
            }

            orig(self, damageInfo);
        }
    }
}
