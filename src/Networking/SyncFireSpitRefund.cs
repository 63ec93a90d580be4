/*
 * A network message that refunds Fire Spit cooldown. It carries a body ID and a number of seconds
 * to the client that controls that body. Only a non-server client with authority over the body
 * applies it, by calling FireSpit.ReduceCooldown.
 */
using DrogozSurvivor.SkillStates;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Networking
{
    public class SyncFireSpitRefund : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyNetId;
        private float seconds;

        public SyncFireSpitRefund()
        {
        }

        public SyncFireSpitRefund(NetworkInstanceId bodyNetId, float seconds)
        {
            this.bodyNetId = bodyNetId;
            this.seconds = seconds;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyNetId);
            writer.Write(seconds);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyNetId = reader.ReadNetworkId();
            seconds = reader.ReadSingle();
        }

        public void OnReceived()
        {
            // This rejects the server, including a host, and any amount that is not positive and
            // finite. The explicit NaN check is needed because NaN <= 0f is false, so NaN would
            // otherwise get through.
            if (NetworkServer.active || seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds))
                return;

            GameObject bodyObject = RoR2.Util.FindNetworkObject(bodyNetId);
            if (!bodyObject) return;
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            // Only the peer with authority over this body changes its cooldown. Every other client
            // that receives the message ignores it.
            if (body && body.hasAuthority)
            {
                FireSpit.ReduceCooldown(body, seconds);
            }
        }
    }
}
