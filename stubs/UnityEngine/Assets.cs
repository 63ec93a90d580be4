// Stand-in for the game engine (UnityEngine): audio clips and sources, asset bundles and the
// addressable asset loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)Mathf.Max(1, frequency) };
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip started by any source, in order, for whoever listens in.</summary>
        public static readonly List<AudioClip> played = new List<AudioClip>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!clip) return;
            isPlaying = true;
            played.Add(clip);
        }

        public void Stop() => isPlaying = false;
    }

    /// <summary>
    /// A bundle holds named assets. Bundles are served by path: a bundle served at a path loads from
    /// it, any other path loads nothing, and one path loads only once at a time, as in the engine.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, AssetBundle> served = new Dictionary<string, AssetBundle>();
        private static readonly HashSet<string> loaded = new HashSet<string>();
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public AssetBundle(string name)
        {
            this.name = name;
        }

        public void Add(Object asset)
        {
            if (asset is GameObject go && go.transform.parent == null) go.transform.SetParent(Engine.PrefabRoot, false);
            assets[asset.name] = asset;
        }

        public static void Serve(string path, AssetBundle bundle)
        {
            string key = Path.GetFullPath(path);
            loaded.Remove(key);
            if (bundle == null) served.Remove(key);
            else served[key] = bundle;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            string key = Path.GetFullPath(path);
            if (!served.TryGetValue(key, out AssetBundle bundle) || !loaded.Add(key)) return null;
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;

        public T[] LoadAllAssets<T>() where T : Object => assets.Values.OfType<T>().ToArray();
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal TObject result;

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>The game's addressable assets, by key.</summary>
        public static readonly Dictionary<string, Object> catalog = new Dictionary<string, Object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            catalog.TryGetValue(key as string ?? string.Empty, out Object asset);
            return new AsyncOperationHandle<TObject> { result = asset is TObject t ? t : default };
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject>
    {
        public string AssetGUID;

        public AssetReferenceT(string guid)
        {
            AssetGUID = guid;
        }

        /// <summary>The engine makes the copy through this one when it copies a component.</summary>
        private AssetReferenceT()
        {
        }
    }
}
