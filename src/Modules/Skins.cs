using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class Skins
    {
        /// <summary>
        /// A 128 px loadout icon split into four quadrants: top left, top right, bottom left, bottom
        /// right.
        /// </summary>
        internal static Sprite CreatePaletteIcon(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool top = y >= size / 2;
                    bool left = x < size / 2;
                    texture.SetPixel(x, y, top ? (left ? topLeft : topRight) : (left ? bottomLeft : bottomRight));
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// The skin starts with a copy of the renderer infos and no mesh replacements or object
        /// activations; callers fill those in and set the name token themselves. The icon may be null.
        /// </summary>
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;

            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = skinName + "Params";
            skinDefParams.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[0];
            skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
            skinDef.skinDefParams = skinDefParams;
            return skinDef;
        }
    }
}
