/*
 * Creates the Ironclad buff once with an embedded icon and lets callers set it to one stack on a
 * body or clear it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozIronclad
    {
        internal static BuffDef buffDef;

        internal static void Init()
        {
            if (buffDef)
            {
                return;
            }

            Sprite icon = DrogozIcons.LoadEmbeddedSprite("ccimmune.png");
            buffDef = Content.CreateAndAddBuff("PERSONAL_DROGOZ_IRONCLAD", icon, new Color(1f, 0.8f, 0.2f), false, false);
            buffDef.isCooldown = false;
            buffDef.isHidden = false;
        }

        internal static void Apply(CharacterBody body)
        {
            // Only the server or the body's authoritative client may change the count; anywhere
            // else both methods do nothing.
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority) || !buffDef)
            {
                return;
            }

            // Forcing the count to one keeps repeated Apply calls from stacking.
            if (body.GetBuffCount(buffDef.buffIndex) != 1)
            {
                body.SetBuffCount(buffDef.buffIndex, 1);
            }
        }

        internal static void Remove(CharacterBody body)
        {
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority) || !buffDef)
            {
                return;
            }

            // Checking first avoids a write when no stack exists.
            if (body.GetBuffCount(buffDef.buffIndex) > 0)
            {
                body.SetBuffCount(buffDef.buffIndex, 0);
            }
        }
    }
}
