// Stand-in for the sound engine (Wwise): loads the event list of a sound bank, posts events by name
// and keeps what is playing. No sound is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class AkSoundEngine
{
    private static readonly HashSet<uint> events = new HashSet<uint>();
    private static uint nextPlayingId;
    private static uint nextBankId;

    /// <summary>Each event posted and started, with the object it was posted on.</summary>
    public static readonly List<KeyValuePair<string, GameObject>> posted = new List<KeyValuePair<string, GameObject>>();

    /// <summary>Ids of the events playing now.</summary>
    public static readonly Dictionary<uint, GameObject> playing = new Dictionary<uint, GameObject>();

    /// <summary>Wwise names events by the 32-bit FNV-1 hash of the lower-case name.</summary>
    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261u;
        foreach (byte b in Encoding.ASCII.GetBytes(name.ToLowerInvariant()))
        {
            hash *= 16777619u;
            hash ^= b;
        }
        return hash;
    }

    /// <summary>Reads the bank's chunks; the event objects (type 4) of its HIRC chunk become postable.</summary>
    internal static uint LoadBank(byte[] bank)
    {
        using (BinaryReader reader = new BinaryReader(new MemoryStream(bank)))
        {
            while (reader.BaseStream.Length - reader.BaseStream.Position >= 8)
            {
                string tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                uint size = reader.ReadUInt32();
                long end = reader.BaseStream.Position + size;
                if (end > reader.BaseStream.Length) break;
                if (tag == "HIRC")
                {
                    uint count = reader.ReadUInt32();
                    for (uint i = 0; i < count && reader.BaseStream.Position + 9 <= end; i++)
                    {
                        byte type = reader.ReadByte();
                        uint objectSize = reader.ReadUInt32();
                        long objectEnd = reader.BaseStream.Position + objectSize;
                        uint id = reader.ReadUInt32();
                        if (type == 4) events.Add(id);
                        reader.BaseStream.Position = objectEnd;
                    }
                }
                reader.BaseStream.Position = end;
            }
        }
        return ++nextBankId;
    }

    internal static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName) || !events.Contains(GetIDFromString(eventName))) return 0;
        uint id = ++nextPlayingId;
        playing[id] = gameObject;
        posted.Add(new KeyValuePair<string, GameObject>(eventName, gameObject));
        return id;
    }

    public static int SetGameObjectOutputBusVolume(GameObject in_emitterID, GameObject in_listenerID, float in_fControlValue) => 1;

    public static void StopAll(GameObject in_gameObjectID)
    {
        foreach (uint id in new List<uint>(playing.Keys))
        {
            if (playing[id] == in_gameObjectID) playing.Remove(id);
        }
    }

    public static void StopPlayingID(uint in_playingID) => playing.Remove(in_playingID);
}

public class AkGameObj : MonoBehaviour
{
}

public class AkAudioListener : MonoBehaviour
{
    public static DefaultListenerList DefaultListeners { get; } = new DefaultListenerList();

    private void OnEnable() => DefaultListeners.ListenerList.Add(this);

    private void OnDisable() => DefaultListeners.ListenerList.Remove(this);

    public class DefaultListenerList
    {
        public List<AkAudioListener> ListenerList { get; } = new List<AkAudioListener>();
    }
}
