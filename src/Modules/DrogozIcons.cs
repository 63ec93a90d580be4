/*
 * Finds a sprite for a buff icon by trying sources in a fixed order, and builds sprites from
 * textures or from image files embedded in this assembly. LoadBuffIcon returns the first sprite
 * found and names its source through the out parameter, or returns null with source "none". The
 * order is the given BuffDef's sprite, then its legacy icon path, then addressable and legacy
 * paths derived from one string, then a texture in the mod's asset bundle, and finally an embedded
 * file.
 */
using System;
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozIcons
    {
        internal static Sprite LoadBuffIcon(BuffDef vanillaIcon, string addressablePath, string bundleTextureName, string embeddedFileName, out string source)
        {
            source = "none";
            if (vanillaIcon && vanillaIcon.iconSprite)
            {
                source = "BuffDef.iconSprite";
                return vanillaIcon.iconSprite;
            }

            if (vanillaIcon && !string.IsNullOrEmpty(vanillaIcon.iconPath))
            {
                Sprite sprite = LegacyResourcesAPI.Load<Sprite>(vanillaIcon.iconPath);
                if (sprite)
                {
                    source = vanillaIcon.iconPath;
                    return sprite;
                }
            }

            // Each path variant is tried as an addressable and then as a legacy resource before
            // the next variant; a load that throws counts as not found.
            if (!string.IsNullOrEmpty(addressablePath))
            {
                string[] paths = GetPathVariants(addressablePath);
                for (int i = 0; i < paths.Length; i++)
                {
                    Sprite sprite = null;
                    try
                    {
                        // WaitForCompletion blocks until the load finishes, so this lookup runs
                        // synchronously.
                        sprite = Addressables.LoadAssetAsync<Sprite>(paths[i]).WaitForCompletion();
                    }
                    catch
                    {
                        sprite = null;
                    }

                    if (!sprite)
                    {
                        sprite = LegacyResourcesAPI.Load<Sprite>(paths[i]);
                    }

                    if (sprite)
                    {
                        source = paths[i];
                        return sprite;
                    }
                }
            }

            if (!string.IsNullOrEmpty(bundleTextureName))
            {
                AssetBundle bundle = Asset.LoadAssetBundle("drogozassetbundle");
                Texture2D texture = bundle ? bundle.LoadAsset<Texture2D>(bundleTextureName) : null;
                if (texture)
                {
                    source = "drogozassetbundle:" + bundleTextureName;
                    return CreateSprite(texture, bundleTextureName);
                }
            }

            if (!string.IsNullOrEmpty(embeddedFileName))
            {
                Sprite sprite = LoadEmbeddedSprite(embeddedFileName);
                if (sprite)
                {
                    source = "embedded:" + embeddedFileName;
                    return sprite;
                }
            }

            return null;
        }

        private static string[] GetPathVariants(string path)
        {
            int extension = path.LastIndexOf('.');
            // The extension is stripped only when the dot is neither first nor last; for example
            // "Textures/icon.png" yields "Textures/icon.png", "Textures/icon",
            // "Assets/Textures/icon.png" and "Assets/Textures/icon", while ".png" stays whole.
            string withoutExtension = extension > 0 && extension < path.Length - 1 ? path.Substring(0, extension) : path;
            return new[]
            {
                path,
                withoutExtension,
                "Assets/" + path,
                "Assets/" + withoutExtension
            };
        }

        private static Sprite CreateSprite(Texture2D texture, string name)
        {
            // Uses the whole texture, a centred pivot and 100 pixels per unit.
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        internal static Sprite LoadEmbeddedSprite(string fileName)
        {
            System.Reflection.Assembly assembly = typeof(DrogozIcons).Assembly;
            string[] names = assembly.GetManifestResourceNames();
            for (int i = 0; i < names.Length; i++)
            {
                // Matches by case-insensitive suffix because manifest resource names carry a
                // namespace and folder prefix; the first match that decodes wins, and one that
                // fails to decode falls through to the next.
                if (!names[i].EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                using (Stream stream = assembly.GetManifestResourceStream(names[i]))
                {
                    if (stream == null)
                    {
                        continue;
                    }

                    byte[] data = new byte[stream.Length];
                    int offset = 0;
                    // Read may return fewer bytes than requested, so it loops until the buffer is
                    // full or the stream ends.
                    while (offset < data.Length)
                    {
                        int count = stream.Read(data, offset, data.Length - offset);
                        if (count <= 0)
                        {
                            break;
                        }

                        offset += count;
                    }

                    // The 2×2 size is a placeholder; LoadImage resizes the texture to match the
                    // decoded image.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (ImageConversion.LoadImage(texture, data))
                    {
                        return CreateSprite(texture, fileName);
                    }
                }
            }

            return null;
        }
    }
}
