// Stand-in for the game engine (UnityEngine): renderers, meshes, materials, textures, particles, GUI
// and input. Nothing is drawn; what the plug-in sets is kept so it can be read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool enabledValue = true;
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        private Material instance;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        /// <summary>The first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!instance && sharedMaterial)
                {
                    instance = new Material(sharedMaterial);
                    sharedMaterial = instance;
                }
                return instance;
            }
        }

        /// <summary>
        /// Every renderer but a skinned one with a mesh measures as a unit cube here, whereas Unity
        /// takes bounds from what a renderer draws.
        /// </summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Matrix4x4 matrix = transform.localToWorldMatrix;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    result.Encapsulate(matrix.MultiplyPoint3x4(corner));
                }
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = Array.Empty<Transform>();
        public Mesh sharedMesh;

        internal override Bounds LocalBounds => sharedMesh ? sharedMesh.bounds : base.LocalBounds;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public Matrix4x4[] bindposes = Array.Empty<Matrix4x4>();
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal readonly HashSet<string> properties = new HashSet<string>();

        private Shader(string name, IEnumerable<string> properties)
        {
            this.name = name;
            this.properties.UnionWith(properties);
        }

        /// <summary>The game's shaders, each with the properties it declares.</summary>
        public static Shader Find(string name)
        {
            // Only these three names resolve in this stub, and any other gives null; Unity finds
            // any shader included in the build.
            if (shaders.Count == 0)
            {
                shaders["Hopoo Games/Deferred/Standard"] = new Shader("Hopoo Games/Deferred/Standard", new[]
                {
                    "_Color", "_MainTex", "_EmissionColor", "_EmissionMap", "_NormalTex", "_NormalStrength", "_SpecularStrength", "_SpecularExponent"
                });
                shaders["Hopoo Games/FX/Cloud Remap"] = new Shader("Hopoo Games/FX/Cloud Remap", new[] { "_TintColor", "_MainTex", "_ExternalAlpha" });
                shaders["Standard"] = new Shader("Standard", new[] { "_Color", "_MainTex", "_EmissionColor", "_EmissionMap" });
            }
            return shaders.TryGetValue(name, out Shader shader) ? shader : null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader ? shader.name : "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> pair in source.values) values[pair.Key] = pair.Value;
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public bool HasProperty(string name) => shader && shader.properties.Contains(name);

        public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Color c ? c : Color.white;

        public void SetColor(string name, Color value)
        {
            if (HasProperty(name)) values[name] = value;
        }

        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void SetFloat(string name, float value)
        {
            if (HasProperty(name)) values[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            if (HasProperty(name)) values[name] = value;
        }

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        internal override Object CloneAsset() => new Material(this);
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // textureFormat and mipChain are ignored here, while Unity keeps the format and
            // allocates mip levels when asked.
            Resize(width, height);
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = Mathf.Max(1, newWidth);
            height = Mathf.Max(1, newHeight);
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Out-of-range coordinates are dropped here; Unity clamps or wraps them by the
            // texture's wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        /// <summary>
        /// Does nothing in this stub; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>Reads a PNG's size from its header; the pixels stay blank.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only PNG is recognised, so JPEG data returns false here, although Unity decodes JPEG
            // as well.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            tex.Resize(width, height);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, name = texture ? texture.name : string.Empty };
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Always null in this stub; Unity gives the camera now rendering and the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera current => null;
        public static Camera main => null;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 here, whatever the window; Unity reports the real screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>What was drawn during the last step: the rectangle and the colour it was drawn in.</summary>
        public static readonly List<KeyValuePair<Rect, Color>> draws = new List<KeyValuePair<Rect, Color>>();

        internal static void BeginFrame() => draws.Clear();

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image) draws.Add(new KeyValuePair<Rect, Color>(position, color));
        }
    }

    public enum KeyCode
    {
        None = 0
    }

    public static class Input
    {
        /// <summary>
        /// Every key reads as up in this stub; Unity reports the keyboard's state.
        /// </summary>
        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    [Serializable]
    public class AnimationCurve
    {
        public float[] times = Array.Empty<float>();
        public float[] values = Array.Empty<float>();

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { value, value } };

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };

        public float Evaluate(float time)
        {
            if (times.Length == 0) return 0f;
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
            {
                if (time > times[i]) continue;
                float t = Mathf.InverseLerp(times[i - 1], times[i], time);
                // Each segment eases by smoothstep whatever the key tangents; Unity uses the
                // tangents, matching this only when they are flat, as in EaseInOut.
                float eased = t * t * (3f - 2f * t);
                return Mathf.Lerp(values[i - 1], values[i], eased);
            }
            return values[values.Length - 1];
        }
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private MinMaxCurve startSize = new MinMaxCurve(1f);
        [SerializeField] private MinMaxCurve startSpeed = new MinMaxCurve(5f);
        [SerializeField] private float shapeRadius = 1f;
        private bool playing;

        public MainModule main => new MainModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => playing;

        public void Play() => playing = true;

        /// <summary>
        /// withChildren and stopBehavior are ignored, and no particles exist, so Stop only clears
        /// the flag.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => playing = false;

        public void Clear()
        {
        }

        /// <summary>
        /// This is just the playing flag; in Unity a stopped system stays alive until its particles
        /// have died.
        /// </summary>
        public bool IsAlive(bool withChildren) => playing;

        /// <summary>Like the engine's modules, a copy of the struct still edits its particle system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool playOnAwake
            {
                get => system.playOnAwake;
                set => system.playOnAwake = value;
            }

            public MinMaxCurve startSize
            {
                get => system.startSize;
                set => system.startSize = value;
            }

            public MinMaxCurve startSpeed
            {
                get => system.startSpeed;
                set => system.startSpeed = value;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius
            {
                get => system.shapeRadius;
                set => system.shapeRadius = value;
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curveMin;
            public AnimationCurve curveMax;

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                curveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                mode = ParticleSystemCurveMode.TwoCurves;
                curveMultiplier = multiplier;
                curveMin = min;
                curveMax = max;
            }

            public float constant => constantMax;
            public AnimationCurve curve => curveMax;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
