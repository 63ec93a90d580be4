// Stand-in for the game engine (UnityEngine): an animator with named layers, states, clips and
// parameters. States advance by their clip length; nothing is skinned.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float frameRate = 60f;
        public float lengthInFrames = 60f;

        /// <summary>
        /// Length is derived here from frame count over frame rate, so the defaults of 60 frames at
        /// 60 per second give 1 second. In Unity a clip's length comes from its keyframes, and
        /// there is no frame-count field to set.
        /// </summary>
        public float length => lengthInFrames / frameRate;
    }

    public class Avatar : Object
    {
    }

    /// <summary>
    /// The controller asset: its layers (each with a default state), its clips, and tags on states.
    /// A clip plays in the state of the same name.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public string[] layerNames = { "Base Layer" };
        public string[] defaultStates = { "Idle" };
        public AnimationClip[] clips = Array.Empty<AnimationClip>();
        public string[] stateTags = Array.Empty<string>();

        public AnimationClip[] animationClips => clips;

        internal AnimationClip Clip(string state)
        {
            foreach (AnimationClip clip in clips)
            {
                if (clip && clip.name == state) return clip;
            }
            return null;
        }

        internal string Tag(string state)
        {
            foreach (string entry in stateTags)
            {
                string[] parts = entry.Split('=');
                if (parts.Length == 2 && parts[0] == state) return parts[1];
            }
            return string.Empty;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal string layerName;
        internal string tag;

        public int shortNameHash => Animator.StringToHash(stateName ?? string.Empty);
        public int fullPathHash => Animator.StringToHash((layerName ?? string.Empty) + "." + (stateName ?? string.Empty));
        public float normalizedTime { get; internal set; }

        public bool IsName(string name) => name == stateName || name == layerName + "." + stateName;

        public bool IsTag(string tag) => this.tag == tag;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public float speed = 1f;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private LayerState[] layers;

        private sealed class LayerState
        {
            public string state;
            public float time;
            public float weight;
            public string next;
            public float transitionLeft;
        }

        private LayerState[] Layers
        {
            get
            {
                int count = layerCount;
                if (layers == null || layers.Length != count)
                {
                    layers = new LayerState[count];
                    for (int i = 0; i < count; i++) layers[i] = new LayerState { state = DefaultState(i), weight = i == 0 ? 1f : 0f };
                }
                return layers;
            }
        }

        private string DefaultState(int layer)
        {
            string[] defaults = runtimeAnimatorController ? runtimeAnimatorController.defaultStates : null;
            return defaults != null && layer < defaults.Length ? defaults[layer] : "BufferEmpty";
        }

        public int layerCount => runtimeAnimatorController ? runtimeAnimatorController.layerNames.Length : 0;

        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount ? runtimeAnimatorController.layerNames[layerIndex] : string.Empty;

        public int GetLayerIndex(string layerName) => runtimeAnimatorController ? Array.IndexOf(runtimeAnimatorController.layerNames, layerName) : -1;

        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount ? Layers[layerIndex].weight : 0f;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex > 0 && layerIndex < layerCount) Layers[layerIndex].weight = Mathf.Clamp01(weight);
        }

        /// <summary>
        /// Any name is stored and read back here. Unity warns and does nothing for a parameter the
        /// controller does not define.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layerCount == 0) return;
            // A layer of -1 always means layer 0 here, whereas Unity searches the layers for the
            // state. An unknown state name is taken as it stands here, whereas Unity warns that
            // the state could not be found and keeps the current one.
            LayerState state = Layers[Mathf.Max(0, layer)];
            state.state = stateName;
            state.time = normalizedTime;
            state.next = null;
            state.transitionLeft = 0f;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, -1);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
        {
            if (layerCount == 0) return;
            LayerState state = Layers[Mathf.Max(0, layer)];
            state.next = stateName;
            state.transitionLeft = Mathf.Max(0f, fixedTransitionDuration);
            if (state.transitionLeft <= 0f) Finish(state);
        }

        private static void Finish(LayerState state)
        {
            state.state = state.next;
            state.next = null;
            state.time = 0f;
        }

        public bool IsInTransition(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount && Layers[layerIndex].next != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(layerIndex, false);

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(layerIndex, true);

        private AnimatorStateInfo Info(int layerIndex, bool next)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return default;
            LayerState state = Layers[layerIndex];
            string name = next ? state.next : state.state;
            return new AnimatorStateInfo
            {
                stateName = name,
                layerName = GetLayerName(layerIndex),
                tag = runtimeAnimatorController.Tag(name),
                normalizedTime = next ? 0f : state.time
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return Array.Empty<AnimatorClipInfo>();
            AnimationClip clip = runtimeAnimatorController.Clip(Layers[layerIndex].state);
            return clip ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : Array.Empty<AnimatorClipInfo>();
        }

        public void Rebind()
        {
            layers = null;
            floats.Clear();
            bools.Clear();
        }

        /// <summary>Advances every layer: transitions finish, and each state's time moves by its clip length.</summary>
        public void Update(float deltaTime)
        {
            if (layerCount == 0) return;
            foreach (LayerState state in Layers)
            {
                if (state.next != null)
                {
                    state.transitionLeft -= deltaTime * speed;
                    // The fade ends in a snap: the incoming state starts at time 0 only once the
                    // transition is over, with no blending. Unity advances and blends both states
                    // during a cross-fade.
                    if (state.transitionLeft <= 0f) Finish(state);
                }
                AnimationClip clip = runtimeAnimatorController.Clip(state.state);
                state.time += deltaTime * speed / (clip ? Mathf.Max(0.01f, clip.length) : 1f);
            }
        }

        private void Update() => Update(Time.deltaTime);

        /// <summary>The engine's hash for state and parameter names: CRC-32 of the UTF-8 text.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }
}
