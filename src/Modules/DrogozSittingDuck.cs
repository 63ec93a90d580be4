/*
 * Creates the Sitting Duck buff once and sets it to one stack or none on a body; the dragon punch
 * hooks treat its presence as protection from stun, freeze and shock.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozSittingDuck
    {
        internal static BuffDef buffDef;

        internal static void Init()
        {
            if (buffDef)
            {
                return;
            }

            Sprite icon = DrogozIcons.LoadEmbeddedSprite("sittingduckdebuff.png");
            buffDef = Content.CreateAndAddBuff("PERSONAL_DROGOZ_SITTING_DUCK", icon, Color.white, false, true);
            buffDef.isCooldown = false;
            buffDef.isHidden = false;
        }

        internal static void Apply(CharacterBody body)
        {
            // Changes are made only on the server or by the client with authority over the body.
            if (!body || (!NetworkServer.active && !body.hasEffectiveAuthority) || !buffDef)
            {
                return;
            }

            // Setting rather than adding keeps repeated Apply calls at a single stack.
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

            if (body.GetBuffCount(buffDef.buffIndex) > 0)
            {
                body.SetBuffCount(buffDef.buffIndex, 0);
            }
        }
    }
}
