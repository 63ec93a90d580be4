// Stand-in for the game engine's networking (UnityEngine.Networking). One process is the host; it can
// take a client's view (server inactive, that client's objects under its authority) and back.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId
    {
        public uint Value;

        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public override string ToString() => Value.ToString();
    }

    public class NetworkConnection
    {
        public int connectionId;

        public NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        /// <summary>The connection this process speaks as: the host's own, or a client's in its view.</summary>
        public static NetworkConnection local { get; internal set; } = new NetworkConnection(0);
    }

    public static class NetworkServer
    {
        public static bool active { get; set; } = true;

        /// <summary>
        /// Only destroys the object in this process, unlike Unity's NetworkServer.Destroy, which
        /// also has every client destroy its copy.
        /// </summary>
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public static class NetworkClient
    {
        public static bool active { get; set; } = true;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        private static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        private static uint nextId;

        /// <summary>The client that owns this object; null for objects the server owns.</summary>
        public NetworkConnection clientAuthorityOwner;

        public NetworkInstanceId netId { get; private set; }

        public NetworkConnection connectionToClient => clientAuthorityOwner;

        public bool hasAuthority => clientAuthorityOwner == null ? NetworkServer.active : clientAuthorityOwner == NetworkConnection.local;

        private void Awake()
        {
            // In this stub every identity gets a fresh netId as soon as it wakes. In Unity the id
            // is assigned only when the server spawns the object, and it stays zero until then.
            netId = new NetworkInstanceId(++nextId);
            spawned[netId.Value] = this;
        }

        private void OnDestroy() => spawned.Remove(netId.Value);

        internal static GameObject Find(NetworkInstanceId id) => spawned.TryGetValue(id.Value, out NetworkIdentity identity) && identity ? identity.gameObject : null;
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(NetworkInstanceId value) => writer.Write(value.Value);

        public void Write(byte value) => writer.Write(value);

        public void Write(int value) => writer.Write(value);

        public void Write(float value) => writer.Write(value);

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());

        public byte ReadByte() => reader.ReadByte();

        public int ReadInt32() => reader.ReadInt32();

        public float ReadSingle() => reader.ReadSingle();
    }
}
