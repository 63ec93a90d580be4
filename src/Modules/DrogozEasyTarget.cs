/*
 * Creates the Easy Target buff once and lets callers switch it on or off on a body, keeping its
 * count at zero or one. Changes are made only on the server or on a client with authority over the
 * body, and each change is written to the debug log.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozEasyTarget
    {
        internal static BuffDef buffDef;

        internal static void Init()
        {
            if (buffDef)
            {
                return;
            }

            Sprite icon = DrogozIcons.LoadEmbeddedSprite("easytargetdebuff.png");
            // This source string is used only in the debug log line.
            string source = icon ? "embedded:easytargetdebuff.png" : "none";
            buffDef = Content.CreateAndAddBuff("PERSONAL_DROGOZ_EASY_TARGET", icon, Color.white, false, true);
            Log.Debug("Buffs", $"Easy Target icon loaded={icon != null} source={source}");
            buffDef.isCooldown = false;
            buffDef.isHidden = false;
        }

        internal static void Apply(CharacterBody body)
        {
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority) || !buffDef)
            {
                return;
            }

            int previousCount = body.GetBuffCount(buffDef.buffIndex);
            // Setting the count instead of adding a stack means repeated calls leave one stack and
            // a larger count is reset to one; the log fires only when a change is made.
            if (previousCount != 1)
            {
                body.SetBuffCount(buffDef.buffIndex, 1);
                Log.Debug("Buffs", $"Easy Target applied body={body.name} server={NetworkServer.active} authority={body.hasEffectiveAuthority} old={previousCount} new={body.GetBuffCount(buffDef.buffIndex)} hasIcon={buffDef.iconSprite != null}");
            }
        }

        internal static void Remove(CharacterBody body)
        {
            // Also returns when no stack is present, so Remove logs only real removals.
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority) || !buffDef || body.GetBuffCount(buffDef.buffIndex) <= 0)
            {
                return;
            }

            int previousCount = body.GetBuffCount(buffDef.buffIndex);
            body.SetBuffCount(buffDef.buffIndex, 0);
            Log.Debug("Buffs", $"Easy Target removed body={body.name} server={NetworkServer.active} authority={body.hasEffectiveAuthority} old={previousCount} new={body.GetBuffCount(buffDef.buffIndex)}");
        }
    }
}
