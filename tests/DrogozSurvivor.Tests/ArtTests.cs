/*
 * Builds an asset bundle and a sound bank in memory, serves them where the plug-in looks beside
 * its own file, and runs a fresh survivor setup against them. The bundle holds the default and
 * Terrormorph models as sized skinned-mesh parts, plus wing bones, a thrust effect, textures and
 * clips. The bank lists a "Play_" event for each clip. The test checks the body prefab's model
 * placement, hurtbox, renderer infos, skins and display, then spawns the player in the second
 * skin. It checks sound with the bank present and again after the bank is deleted, and restores
 * every change in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;
using Survivor = DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor;

namespace DrogozSurvivor.Tests
{
    /// <summary>The model, skin, display and audio paths, run with placeholder art served in place of the missing bundle and bank.</summary>
    public class ArtTests
    {
        /// <summary>
        /// This resolves through the stub's shader table, which declares _SpecularStrength, so the
        /// specular assert below can read that float back.
        /// </summary>
        private static readonly Shader Standard = Shader.Find("Hopoo Games/Deferred/Standard");
        private static readonly string[] ClipNames = { "drogoz_rocket_shoot_3p_01", "drogoz_booster_loop_3p" };

        /// <summary>
        /// Adds a named child with a skinned renderer whose mesh bounds have the given centre and
        /// size. The mesh is named name plus "Mesh" and the material "mat" plus name; the skin
        /// asserts look these names up.
        /// </summary>
        private static SkinnedMeshRenderer Part(GameObject model, string name, Vector3 center, Vector3 size)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(model.transform, false);
            SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name + "Mesh", bounds = new Bounds(center, size) };
            renderer.sharedMaterial = new Material(Standard) { name = "mat" + name };
            return renderer;
        }

        private static AssetBundle Bundle()
        {
            AssetBundle bundle = new AssetBundle("drogozassetbundle");
            GameObject model = new GameObject("mdlDrogoz");
            bundle.Add(model);
            model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                layerNames = new[] { "Base Layer", "Aim", "Gesture, Override", "FullBody, Override" },
                defaultStates = new[] { "Idle", "Aim", "BufferEmpty", "BufferEmpty" }
            };
            // These four parts are the model's renderers, hence the four base renderer infos
            // expected later; body and head bounds together fix where the hurtbox must sit.
            Part(model, "DrogozBody", new Vector3(0f, 0.8f, 0f), new Vector3(1f, 2f, 1f));
            Part(model, "DrogozHead", new Vector3(0f, 2f, 0.3f), new Vector3(0.6f, 0.6f, 0.6f));
            Part(model, "40_MICWEPDrogozV2_1_0_0", new Vector3(0.5f, 1f, 0.5f), new Vector3(0.2f, 0.2f, 1f));
            Part(model, "7_MICGlass_1_0_0", new Vector3(0f, 2f, 0.5f), new Vector3(0.3f, 0.2f, 0.1f));
            foreach (string side in new[] { "l", "r" })
            {
                // Three wing-effect bones per side; the thrust check later looks for playing
                // particles under l_wingfx_01_bn.
                for (int i = 1; i <= 3; i++) new GameObject(side + "_wingfx_0" + i + "_bn").transform.SetParent(model.transform, false);
            }

            GameObject terrormorph = new GameObject("mdlDrogozTerrormorph");
            bundle.Add(terrormorph);
            Part(terrormorph, "DrogozBody", Vector3.zero, Vector3.one);
            Part(terrormorph, "DrogozHead", Vector3.zero, Vector3.one);
            Part(terrormorph, "Drogoz_TerrormorphMaw", Vector3.zero, Vector3.one);

            GameObject thrust = new GameObject("fxDrogozThrust");
            bundle.Add(thrust);
            thrust.AddComponent<ParticleSystem>();
            foreach (string texture in new[] { "drogoz_loadout_portrait", "skill_rocketlauncher", "skill_thrust" })
            {
                bundle.Add(new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = texture });
            }
            foreach (string clip in ClipNames) bundle.Add(AudioClip.Create(clip, 44100, 1, 44100, false));
            return bundle;
        }

        /// <summary>A bank of the game's version whose event list holds "Play_" and each clip name.</summary>
        private static byte[] SoundBank()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("BKHD"));
            writer.Write(8u);
            writer.Write(150u);
            writer.Write(1u);
            writer.Write(Encoding.ASCII.GetBytes("HIRC"));
            // The chunk size counts the 4-byte entry count plus 13 bytes per entry (a one-byte
            // tag, a 4-byte size and two 4-byte fields), so two clips give 4 + 26 = 30.
            writer.Write(4u + (uint)ClipNames.Length * 13u);
            writer.Write((uint)ClipNames.Length);
            foreach (string clip in ClipNames)
            {
                writer.Write((byte)4);
                writer.Write(8u);
                writer.Write(AkSoundEngine.GetIDFromString("Play_" + clip));
                writer.Write(0u);
            }
            return stream.ToArray();
        }

        private static Bounds Encapsulated(IEnumerable<Renderer> renderers)
        {
            // Starts from the first renderer so the box isn't stretched to the origin; an empty
            // sequence throws.
            Bounds bounds = renderers.First().bounds;
            foreach (Renderer renderer in renderers) bounds.Encapsulate(renderer.bounds);
            return bounds;
        }

        [Fact]
        public void BundledModelBuildsTheBodySkinsDisplayAndAudio()
        {
            Host.Boot();
            string directory = Path.GetDirectoryName(Game.Plugin.Info.Location);
            string bundlePath = Path.Combine(directory, "drogozassetbundle");
            string bankPath = Path.Combine(directory, "SoundBanks", "DrogozSoundbank.bnk");
            // Kept so the finally block can restore it for later tests.
            Survivor loaded = Survivor.instance;
            AssetBundle bundle = Bundle();
            // Serves the built bundle at the path the plug-in reads, and drops any cached copy so
            // the bundle is loaded anew.
            AssetBundle.Serve(bundlePath, bundle);
            Asset.loadedBundles.Remove("drogozassetbundle");
            Directory.CreateDirectory(Path.GetDirectoryName(bankPath));
            File.WriteAllBytes(bankPath, SoundBank());
            try
            {
                DrogozSounds.Init(bundle);
                Survivor survivor = new Survivor();
                survivor.Initialize();

                GameObject body = survivor.bodyPrefab;
                Transform model = body.GetComponent<ModelLocator>().modelTransform;
                Transform modelBase = body.GetComponent<ModelLocator>().modelBaseTransform;
                Assert.Equal("mdlDrogoz", model.name);
                Assert.Equal(Vector3.one * Survivor.ModelScale, model.localScale);
                SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                // The lowest point over all parts must sit at the model base's height, to three
                // decimal places.
                Assert.Equal(modelBase.position.y, Encapsulated(renderers).min.y, 3);
                CharacterBody characterBody = body.GetComponent<CharacterBody>();
                Assert.Equal(110f, characterBody.baseMaxHealth);
                Assert.Equal("drogoz_loadout_portrait", characterBody.portraitIcon.name);
                Assert.NotNull(characterBody._defaultCrosshairPrefab);

                Transform hurtbox = body.GetComponent<ChildLocator>().FindChild("MainHurtbox");
                Assert.Equal(body.transform, hurtbox.parent);
                Assert.Equal(hurtbox.GetComponent<HurtBox>(), characterBody.mainHurtBox);
                // The hurtbox must sit within 0.01 of the centre of body and head taken together,
                // and must be as tall as they are.
                Bounds core = Encapsulated(renderers.Where(r => r.name == "DrogozBody" || r.name == "DrogozHead"));
                Assert.True((hurtbox.position - core.center).magnitude < 0.01f);
                Assert.Equal(core.size.y, hurtbox.GetComponent<CapsuleCollider>().height, 3);
                CharacterModel characterModel = model.GetComponent<CharacterModel>();
                Assert.Equal(4, characterModel.baseRendererInfos.Length);
                // The stub keeps this float only because the Standard shader declares the
                // property, so reading it back proves the setup set it.
                Assert.Equal(0.08f, characterModel.baseRendererInfos[0].defaultMaterial.GetFloat("_SpecularStrength"));

                Assert.Equal(new[] { "DrogozDefault", "DrogozTerrormorph" }, model.GetComponent<ModelSkinController>().skins.Select(s => s.name));
                Transform display = survivor.displayPrefab.transform.Find("DrogozDisplayModel");
                Assert.Equal(2, display.GetComponent<ModelSkinController>().skins.Length);
                Assert.False(display.GetComponent<Animator>().enabled);

                Game.Skin = 1;
                CharacterBody player = Game.StartStage(survivor.survivorDef, new Vector3(0f, 0f, 12f));
                Game.Advance(0.6f);
                // This is checked after the stage has loaded, so a display destroyed by the load
                // would fail here.
                Assert.True(survivor.displayPrefab != null, "The built display outlives the stage load");
                Transform spawned = player.modelLocator.modelTransform;
                Mesh TerrormorphMesh(string part) => bundle.LoadAsset<GameObject>("mdlDrogozTerrormorph").transform.Find(part).GetComponent<SkinnedMeshRenderer>().sharedMesh;
                Assert.Equal(TerrormorphMesh("DrogozBody"), spawned.Find("DrogozBody").GetComponent<SkinnedMeshRenderer>().sharedMesh);
                // Skin 1, Terrormorph, swaps the weapon part's mesh for the maw and hides the
                // glass part; applying skin 0 brings both back.
                Assert.Equal(TerrormorphMesh("Drogoz_TerrormorphMaw"), spawned.Find("40_MICWEPDrogozV2_1_0_0").GetComponent<SkinnedMeshRenderer>().sharedMesh);
                Assert.False(spawned.Find("7_MICGlass_1_0_0").gameObject.activeSelf);
                spawned.GetComponent<ModelSkinController>().ApplySkin(0);
                Assert.Equal("DrogozBodyMesh", spawned.Find("DrogozBody").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
                Assert.True(spawned.Find("7_MICGlass_1_0_0").gameObject.activeSelf);

                Game.Press("primary");
                Game.Advance(0.3f);
                // With the bank present, the shot is posted as a sound event and no clip plays
                // through an AudioSource.
                Assert.Contains(AkSoundEngine.posted, e => e.Key == "Play_drogoz_rocket_shoot_3p_01");
                Assert.Empty(AudioSource.played);

                // With the bank gone, initialising again leads the later shot to play the bundled
                // clip instead.
                File.Delete(bankPath);
                DrogozSounds.Init(bundle);
                Game.Advance(1f);
                Game.Press("primary");
                Game.Hold("jump");
                Game.Advance(0.5f);
                Assert.Contains(AudioSource.played, clip => clip.name == "drogoz_rocket_shoot_3p_01");
                // The booster loop plays on an AudioSource on the body while jump is held, and has
                // stopped once the body lands.
                AudioSource loop = player.GetComponent<AudioSource>();
                Assert.True(loop.isPlaying);
                Assert.Equal("drogoz_booster_loop_3p", loop.clip.name);
                Assert.Contains(spawned.Find("l_wingfx_01_bn").GetComponentsInChildren<ParticleSystem>(), p => p.isPlaying);
                Game.Release("jump");
                Game.Advance(3f);
                Assert.True(player.characterMotor.isGrounded);
                Assert.False(loop.isPlaying);
            }
            finally
            {
                // Undoes the setup even when an assert fails, so later tests see the plug-in's
                // usual bundle, bank, instance and skin.
                AssetBundle.Serve(bundlePath, null);
                File.Delete(bankPath);
                Asset.loadedBundles.Remove("drogozassetbundle");
                Survivor.instance = loaded;
                Game.Skin = 0;
            }
        }
    }
}
