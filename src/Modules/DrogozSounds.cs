/*
 * Loads Drogoz sound effects and plays them through a Wwise soundbank, or through short-lived
 * Unity AudioSources when the bank is missing or invalid, or when an event fails to start. Init
 * must run first: it sets UseWwise, gathers clips from the asset bundle by name prefix and builds
 * a matching event-name array for each group. Each Play wrapper picks one random index and uses it
 * in both arrays, so a group's clips and events must keep the same length and order. The Dragon
 * Punch loop is the only sound the caller owns and must stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2.ConVar;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozSounds
    {
        /// <summary>
        /// Set once by Init from LoadSoundBank; when false, every sound goes straight to the Unity
        /// path.
        /// </summary>
        internal static bool UseWwise;

        /// <summary>
        /// Each group stays null until Init runs with a bundle; Play, Count and EventNames all
        /// accept null and treat it as empty.
        /// </summary>
        internal static AudioClip[] RocketShoot;
        internal static AudioClip[] RocketImpact;
        internal static AudioClip[] RocketExplosion;
        internal static AudioClip[] Thrust;
        internal static AudioClip[] SalvoArm;
        internal static AudioClip[] FireSpitShoot;
        internal static AudioClip[] FireSpitExplosion;
        internal static AudioClip[] FireSpitImpact;
        internal static AudioClip[] Walk;
        internal static AudioClip[] BoosterLoop;
        internal static AudioClip[] DragonPunchLaunch;
        internal static AudioClip[] DragonPunchLoop;
        internal static AudioClip[] DragonPunchImpact;
        internal static AudioClip[] DragonPunchShutdown;

        /// <summary>
        /// Index i holds "Play_" plus the name of clip i in the matching clip array; Play and
        /// StartDragonPunchLoop skip the Wwise path when the lengths differ.
        /// </summary>
        internal static string[] RocketShootEvents;
        internal static string[] RocketImpactEvents;
        internal static string[] RocketExplosionEvents;
        internal static string[] ThrustEvents;
        internal static string[] SalvoArmEvents;
        internal static string[] FireSpitShootEvents;
        internal static string[] FireSpitExplosionEvents;
        internal static string[] FireSpitImpactEvents;
        internal static string[] WalkEvents;
        internal static string[] BoosterLoopEvents;
        internal static string[] DragonPunchLaunchEvents;
        internal static string[] DragonPunchLoopEvents;
        internal static string[] DragonPunchImpactEvents;
        internal static string[] DragonPunchShutdownEvents;
        /// <summary>
        /// Ends of the Wwise close-range ramp: a listener at the source gets 0.12 of the base
        /// volume, and one at or beyond the close-range distance gets 0.5.
        /// </summary>
        private const float WwiseOneShotMaxVolume = 0.5f;
        private const float WwiseCloseMinVolume = 0.12f;


        internal static void Init(AssetBundle bundle)
        {
            // The bank is loaded before the bundle check, so UseWwise is set even when no bundle
            // is given.
            UseWwise = LoadSoundBank();

            if (!bundle) return;

            // The clip groups have to be filled before the event names below, because each event
            // array is built from its clip array.
            AudioClip[] all = bundle.LoadAllAssets<AudioClip>();
            RocketShoot = Find(all, "drogoz_rocket_shoot_3p_");
            RocketImpact = Find(all, "drogoz_rocket_impact_");
            RocketExplosion = Find(all, "drogoz_rocket_explosion_");
            // Names starting with drogoz_thrust_loop are excluded, so a clip named
            // drogoz_thrust_loop_a is left out while drogoz_thrust_01 is kept.
            Thrust = Find(all, "drogoz_thrust", "drogoz_thrust_loop");
            SalvoArm = Find(all, "drogoz_salvo_arm", "drogoz_salvo_arm_steam");
            FireSpitShoot = Find(all, "drogoz_firespit_shoot", "drogoz_firespit_shoot_");
            FireSpitExplosion = Find(all, "drogoz_firespit_explosion_");
            FireSpitImpact = Find(all, "drogoz_firespit_impact");
            // The exclusion leaves out the 1p walk clips, keeping only other names that start with
            // drogoz_walk_.
            Walk = Find(all, "drogoz_walk_", "drogoz_walk_1p_");
            BoosterLoop = Find(all, "drogoz_booster_loop_3p");
            DragonPunchLaunch = Find(all, "drogoz_dragonpunch_launch");
            DragonPunchLoop = Find(all, "drogoz_dragonpunch_loop");
            DragonPunchImpact = Find(all, "drogoz_dragonpunch_impact");
            DragonPunchShutdown = Find(all, "drogoz_dragonpunch_shutdown");

            RocketShootEvents = EventNames(RocketShoot);
            RocketImpactEvents = EventNames(RocketImpact);
            RocketExplosionEvents = EventNames(RocketExplosion);
            ThrustEvents = EventNames(Thrust);
            SalvoArmEvents = EventNames(SalvoArm);
            FireSpitShootEvents = EventNames(FireSpitShoot);
            FireSpitExplosionEvents = EventNames(FireSpitExplosion);
            FireSpitImpactEvents = EventNames(FireSpitImpact);
            WalkEvents = EventNames(Walk);
            BoosterLoopEvents = EventNames(BoosterLoop);
            DragonPunchLaunchEvents = EventNames(DragonPunchLaunch);
            DragonPunchLoopEvents = EventNames(DragonPunchLoop);
            DragonPunchImpactEvents = EventNames(DragonPunchImpact);
            DragonPunchShutdownEvents = EventNames(DragonPunchShutdown);

            Log.Message($"Drogoz audio mode: {(UseWwise ? "Wwise" : "Unity fallback")}. " +
                         $"shoot={Count(RocketShoot)}, impact={Count(RocketImpact)}, " +
                         $"explosion={Count(RocketExplosion)}, thrust={Count(Thrust)}, salvo={Count(SalvoArm)}, " +
                         $"spitShoot={Count(FireSpitShoot)}, spitBoom={Count(FireSpitExplosion)}, " +
                         $"spitHit={Count(FireSpitImpact)}, walk={Count(Walk)}, booster={Count(BoosterLoop)}.");
            Log.Message($"Drogoz Dragon Punch audio: launch={Count(DragonPunchLaunch)}, " +
                         $"loop={Count(DragonPunchLoop)}, impact={Count(DragonPunchImpact)}, " +
                         $"shutdown={Count(DragonPunchShutdown)}.");
        }

        /// <summary>
        /// Returns true only once the bank has been handed to R2API; any failed check logs a
        /// warning and returns false, which selects the Unity fallback.
        /// </summary>
        private static bool LoadSoundBank()
        {
            string pluginDirectory = Path.GetDirectoryName(DrogozSurvivorPlugin.instance.Info.Location);
            string bankPath = Path.Combine(pluginDirectory, "SoundBanks", "DrogozSoundbank.bnk");
            // A SoundBanks subfolder next to the plugin assembly is tried first, then the plugin
            // folder itself.
            if (!File.Exists(bankPath)) bankPath = Path.Combine(pluginDirectory, "DrogozSoundbank.bnk");
            if (!File.Exists(bankPath))
            {
                Log.Warning("Drogoz Wwise soundbank is missing. Using Unity audio fallback.");
                return false;
            }

            byte[] bytes = File.ReadAllBytes(bankPath);
            // At least 12 bytes are needed because the version is read from offset 8, and the
            // first four bytes must be the characters B, K, H and D.
            if (bytes.Length < 12 || bytes[0] != 'B' || bytes[1] != 'K' || bytes[2] != 'H' || bytes[3] != 'D')
            {
                Log.Warning("Drogoz Wwise soundbank header is invalid. Using Unity audio fallback.");
                return false;
            }

            // The four bytes at offset 8 are read as the bank version and compared with 150, the
            // value the warning message names.
            uint bankVersion = BitConverter.ToUInt32(bytes, 8);
            if (bankVersion != 150)
            {
                Log.Warning($"Drogoz Wwise bank version {bankVersion} does not match the game's version 150. Using Unity audio fallback.");
                return false;
            }

            R2API.SoundAPI.SoundBanks.Add(bytes);
            Log.Message("Drogoz Wwise soundbank queued: " + bankPath);
            return true;
        }

        /// <summary>
        /// Matching is a case-insensitive prefix test, and an optional second prefix removes clips
        /// that would otherwise match. Clips that are null or destroyed are skipped.
        /// </summary>
        private static AudioClip[] Find(AudioClip[] all, string prefix, string exclude = null)
        {
            List<AudioClip> clips = new List<AudioClip>();
            foreach (AudioClip clip in all)
            {
                if (!clip || !clip.name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(exclude) && clip.name.StartsWith(exclude, StringComparison.OrdinalIgnoreCase)) continue;
                clips.Add(clip);
            }
            // Ordinal sorting gives the same order on every load, so the event names built from
            // this array line up with it by index.
            clips.Sort(delegate(AudioClip a, AudioClip b) { return string.CompareOrdinal(a.name, b.name); });
            return clips.ToArray();
        }

        private static string[] EventNames(AudioClip[] clips)
        {
            if (clips == null) return Array.Empty<string>();
            string[] names = new string[clips.Length];
            for (int i = 0; i < clips.Length; i++) names[i] = "Play_" + clips[i].name;
            return names;
        }
        private static int Count(AudioClip[] clips) => clips != null ? clips.Length : 0;

        /// <summary>
        /// Multiplies the clamped config scale by the master and SFX console percentages; for
        /// example, config 0.8, master 50 and sfx 100 give 0.8 × 0.5 × 1 = 0.4.
        /// </summary>
        internal static float GetVolumeScale()
        {
            return Mathf.Clamp01(Mathf.Clamp01(DrogozConfig.AudioVolumeScale.Value) * GetVolumePercent("volume_master") * GetVolumePercent("volume_sfx"));
        }

        /// <summary>
        /// Returns 1 (no reduction) when the console or the convar is missing or its text does not
        /// parse; otherwise it maps a percentage to 0–1, so 50 becomes 0.5 and 150 is clamped to 1.
        /// </summary>
        private static float GetVolumePercent(string commandName)
        {
            BaseConVar convar = RoR2.Console.instance ? RoR2.Console.instance.FindConVar(commandName) : null;
            if (convar == null) return 1f;
            float percent;
            // Invariant culture is used so a value like "75.5" parses the same way whatever the
            // system locale is.
            if (!float.TryParse(convar.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out percent)) return 1f;
            return Mathf.Clamp01(percent / 100f);
        }

        /// <summary>
        /// volume and maxDistance are used only by the Unity path and closeRangeDistance only by
        /// the Wwise path; the default of 0 turns off the close-range ramp.
        /// </summary>
        private static void Play(AudioClip[] clips, string[] events, Vector3 position, float volume, float maxDistance, float closeRangeDistance = 0f)
        {
            if (clips == null || clips.Length == 0 || events == null || events.Length != clips.Length) return;
            // The integer overload of Random.Range excludes its upper bound, so the index is
            // always a valid position in both arrays.
            int index = UnityEngine.Random.Range(0, clips.Length);
            AudioClip clip = clips[index];
            if (!clip) return;

            if (UseWwise)
            {
                GameObject source = new GameObject("DrogozOneShotSound");
                source.transform.position = position;
                source.AddComponent<AkGameObj>();
                float effectiveVolume = ApplyWwiseCloseRangeScale(source, position, closeRangeDistance);
                // A playing id of 0 means the event did not start, for example when the bank lacks
                // that event name.
                uint playingId = RoR2.Util.PlaySound(events[index], source);
                if (playingId != 0)
                {
                    Log.Debug("Audio", $"Drogoz Wwise sound started: {events[index]}, id={playingId}, volumeScale={effectiveVolume:0.00}.");
                    // The Wwise object's lifetime comes from the Unity clip's length plus 0.1 s,
                    // because Wwise returns no duration here.
                    UnityEngine.Object.Destroy(source, clip.length + 0.1f);
                    return;
                }
                // On failure the temporary object is destroyed and control falls through to
                // PlayUnity with the same clip.
                UnityEngine.Object.Destroy(source);
                Log.Debug("Audio", "Drogoz Wwise event missing, falling back to Unity: " + events[index] + ".");
            }

            PlayUnity(clip, position, volume, maxDistance);
        }

        /// <summary>
        /// Uses only the config scale, not the console volumes, and applies it as a per-object
        /// output bus volume toward the first live Wwise listener. Example with distance 8 and the
        /// listener 4 units away: ratio 0.5, Lerp(0.12, 0.5, 0.5) = 0.31, so a base of 1 gives
        /// 0.31.
        /// </summary>
        private static float ApplyWwiseCloseRangeScale(GameObject sourceObject, Vector3 position, float distance)
        {
            float baseVolume = Mathf.Clamp01(DrogozConfig.AudioVolumeScale.Value);
            AkAudioListener listener = null;
            List<AkAudioListener> listeners = AkAudioListener.DefaultListeners.ListenerList;
            for (int i = 0; i < listeners.Count; i++)
            {
                if (listeners[i])
                {
                    listener = listeners[i];
                    break;
                }
            }
            // With no listener the volume is returned without being applied to the object.
            if (!listener) return baseVolume;

            float effectiveVolume = baseVolume;
            // When distance is 0 the ramp is skipped and the full base volume is applied.
            if (distance > 0f)
            {
                float ratio = Mathf.Clamp01(Vector3.Distance(position, listener.transform.position) / distance);
                effectiveVolume *= Mathf.Lerp(WwiseCloseMinVolume, WwiseOneShotMaxVolume, ratio);
            }

            AkSoundEngine.SetGameObjectOutputBusVolume(sourceObject, listener.gameObject, effectiveVolume);
            return effectiveVolume;
        }

        /// <summary>
        /// Applies the base config volume with no close-range ramp; StartDragonPunchLoop uses this
        /// for its loop object.
        /// </summary>
        internal static void ApplyWwiseDefaultVolume(GameObject sourceObject)
        {
            ApplyWwiseCloseRangeScale(sourceObject, sourceObject.transform.position, 0f);
        }

        private static void PlayUnity(AudioClip clip, Vector3 position, float volume, float maxDistance)
        {
            GameObject source = new GameObject("DrogozOneShotSound") { transform = { position = position } };
            AudioSource audioSource = source.AddComponent<AudioSource>();
            audioSource.clip = clip;
            // Example: PlayWalk's 0.15 with a global scale of 0.4 gives 0.06; a negative volume
            // becomes 0.
            audioSource.volume = Mathf.Max(0f, volume) * GetVolumeScale();
            audioSource.spatialBlend = 1f;
            audioSource.minDistance = 2f;
            // Sound is fully 3D with linear fall-off from 2 units out to maxDistance, which is
            // kept at 3 or more so it stays above minDistance.
            audioSource.maxDistance = Mathf.Max(3f, maxDistance);
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.dopplerLevel = 0f;
            audioSource.Play();
            Log.Debug("Audio", $"Drogoz Unity sound started: {clip.name}, global={GetVolumeScale():0.00}.");
            UnityEngine.Object.Destroy(source, clip.length + 0.1f);
        }

        internal static void PlayRocketShoot(Vector3 position) => Play(RocketShoot, RocketShootEvents, position, 0.22f, 45f);
        internal static void PlayRocketImpact(Vector3 position) => Play(RocketImpact, RocketImpactEvents, position, 0.28f, 40f, 6f);
        internal static void PlayRocketExplosion(Vector3 position) => Play(RocketExplosion, RocketExplosionEvents, position, 0.45f, 55f, 8f);
        internal static void PlayThrust(Vector3 position) => Play(Thrust, ThrustEvents, position, 0.3f, 40f);
        internal static void PlaySalvoArm(Vector3 position) => Play(SalvoArm, SalvoArmEvents, position, 0.3f, 35f);
        internal static void PlayFireSpitShoot(Vector3 position) => Play(FireSpitShoot, FireSpitShootEvents, position, 0.28f, 40f);
        internal static void PlayFireSpitExplosion(Vector3 position) => Play(FireSpitExplosion, FireSpitExplosionEvents, position, 0.45f, 55f, 8f);
        internal static void PlayFireSpitImpact(Vector3 position) => Play(FireSpitImpact, FireSpitImpactEvents, position, 0.30f, 35f, 6f);
        internal static void PlayWalk(Vector3 position) => Play(Walk, WalkEvents, position, 0.15f, 18f);
        internal static void PlayDragonPunchLaunch(Vector3 position) => Play(DragonPunchLaunch, DragonPunchLaunchEvents, position, 0.45f, 60f);
        internal static void PlayDragonPunchImpact(Vector3 position) => Play(DragonPunchImpact, DragonPunchImpactEvents, position, 0.65f, 80f, 8f);
        internal static void PlayDragonPunchShutdown(Vector3 position) => Play(DragonPunchShutdown, DragonPunchShutdownEvents, position, 0.30f, 40f);

        
        /// <summary>
        /// Returns null when there is no owner or no loop clips. Otherwise the caller owns the
        /// returned object and must pass it to StopDragonPunchLoop. It is parented at the owner's
        /// origin, so the sound moves with the owner.
        /// </summary>
        internal static GameObject StartDragonPunchLoop(GameObject owner)
        {
            if (!owner || DragonPunchLoop == null || DragonPunchLoop.Length == 0) return null;
            GameObject loopObject = new GameObject("DrogozDragonPunchLoop");
            loopObject.transform.SetParent(owner.transform, false);
            loopObject.transform.localPosition = Vector3.zero;

            if (UseWwise && DragonPunchLoopEvents != null && DragonPunchLoopEvents.Length == DragonPunchLoop.Length)
            {
                loopObject.AddComponent<AkGameObj>();
                ApplyWwiseDefaultVolume(loopObject);
                int index = UnityEngine.Random.Range(0, DragonPunchLoopEvents.Length);
                uint playingId = RoR2.Util.PlaySound(DragonPunchLoopEvents[index], loopObject);
                if (playingId != 0)
                {
                    Log.Debug("Audio", "Drogoz dragon punch loop started: " + DragonPunchLoopEvents[index]);
                    return loopObject;
                }
                // The failed Wwise setup is stopped and its AkGameObj removed, and the same object
                // is then reused for the Unity loop below.
                AkSoundEngine.StopAll(loopObject);
                UnityEngine.Object.Destroy(loopObject.GetComponent<AkGameObj>());
                Log.Debug("Audio", "Drogoz Wwise loop event missing, falling back to Unity: " + DragonPunchLoopEvents[index] + ".");
            }

            AudioSource source = loopObject.AddComponent<AudioSource>();
            source.clip = DragonPunchLoop[UnityEngine.Random.Range(0, DragonPunchLoop.Length)];
            source.loop = true;
            // The Unity loop uses a fixed 0.5 volume and 60-unit range, scaled by the global
            // volume read at start; later volume changes do not affect a loop that is already
            // playing.
            source.volume = 0.50f * GetVolumeScale();
            source.spatialBlend = 1f;
            source.minDistance = 2f;
            source.maxDistance = 60f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.dopplerLevel = 0f;
            source.Play();
            Log.Debug("Audio", "Drogoz dragon punch loop started: " + source.clip.name);
            return loopObject;
        }

        internal static void StopDragonPunchLoop(GameObject loopObject)
        {
            if (!loopObject) return;
            // Wwise playback is stopped before the object is destroyed; the Unity AudioSource
            // stops when its object is destroyed.
            if (UseWwise) AkSoundEngine.StopAll(loopObject);
            UnityEngine.Object.Destroy(loopObject);
            Log.Debug("Audio", "Drogoz dragon punch loop stopped.");
        }
    }
}
