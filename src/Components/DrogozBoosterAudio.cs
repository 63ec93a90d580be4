/*
 * Plays a looping booster sound while the owner holds jump in the air with fuel left, picking a
 * random clip each time it starts. Wwise event names in clips are used when DrogozSounds.UseWwise
 * is set and any exist; otherwise a Unity AudioClip loops on a 3D AudioSource. Playback changes
 * only on transitions of the computed condition against the playing flag. Volume is reapplied
 * every frame from a global scale cached every 0.25 s.
 */
using DrogozSurvivor.Modules;
using RoR2;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozBoosterAudio : MonoBehaviour
    {
        public string[] clips;
        public AudioClip[] unityClips;
        public float volume = 0.09f;

        CharacterBody body;
        CharacterMotor motor;
        DrogozBooster booster;
        AudioSource source;
        uint playingId;
        bool playing;
        float cachedVolumeScale = 1f;
        float nextVolumeUpdate;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            motor = body ? body.characterMotor : null;
            booster = GetComponent<DrogozBooster>();
            // Ensures the object carries an AkGameObj for Wwise playback.
            if (!GetComponent<AkGameObj>())
            {
                gameObject.AddComponent<AkGameObj>();
            }

            source = GetComponent<AudioSource>();
            if (!source)
            {
                source = gameObject.AddComponent<AudioSource>();
            }

            source.playOnAwake = false;
            source.loop = true;
            // Fully 3D with linear falloff from 2 to 22 units and no doppler.
            source.spatialBlend = 1f;
            source.minDistance = 2f;
            source.maxDistance = 22f;
            source.dopplerLevel = 0f;
            source.rolloffMode = AudioRolloffMode.Linear;
        }

        private void Update()
        {
            // Unscaled time keeps the cache refreshing even when the time scale is 0.
            if (Time.unscaledTime >= nextVolumeUpdate)
            {
                cachedVolumeScale = DrogozSounds.GetVolumeScale();
                nextVolumeUpdate = Time.unscaledTime + 0.25f;
            }
            if (source)
            {
                source.volume = Mathf.Max(0f, volume) * cachedVolumeScale;
            }

            // Reads input and fuel directly rather than booster.IsBoosting, so the booster's
            // takeoff delay and lockout are not considered.
            bool shouldPlay = body && body.isPlayerControlled
                && body.inputBank
                && body.healthComponent && body.healthComponent.alive
                && motor
                && booster
                && body.inputBank.jump.down
                && !motor.isGrounded
                && booster.Fuel > 0.001f;

            if (shouldPlay == playing)
            {
                return;
            }

            playing = shouldPlay;
            if (playing)
            {
                // With neither kind of clip available, playing becomes true yet nothing sounds
                // until the condition drops.
                if (DrogozSounds.UseWwise && clips != null && clips.Length > 0)
                {
                    string clip = clips[UnityEngine.Random.Range(0, clips.Length)];
                    DrogozSounds.ApplyWwiseDefaultVolume(gameObject);
                    // The returned id is kept so Stop can end this Wwise playback.
                    playingId = RoR2.Util.PlaySound(clip, gameObject);
                    Log.Debug("Audio", "Drogoz booster loop started: " + clip);
                }
                else if (unityClips != null && unityClips.Length > 0)
                {
                    source.clip = unityClips[UnityEngine.Random.Range(0, unityClips.Length)];
                    source.Play();
                    Log.Debug("Audio", "Drogoz booster loop started: " + source.clip.name);
                }
            }
            else
            {
                Stop();
            }
        }

        private void Stop()
        {
            // An id of 0 means no Wwise sound is running.
            if (playingId != 0)
            {
                AkSoundEngine.StopPlayingID(playingId);
                playingId = 0;
            }

            if (source)
            {
                source.Stop();
            }

            Log.Debug("Audio", "Drogoz booster loop stopped.");
        }

        public void StopForDeath()
        {
            Stop();
            // Resetting the flag lets the next Update start the loop again when conditions hold.
            playing = false;
        }

        private void OnDisable()
        {
            Stop();
            playing = false;
        }
    }
}
