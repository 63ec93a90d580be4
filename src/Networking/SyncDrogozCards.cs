/*
 * A network message that carries a body's full card loadout as compact bytes: one catalog index
 * and one rank per slot. The sender turns each CardSlot into a DrogozCardCatalog index and a
 * clamped rank. On the server, the receiver rebuilds a CardLoadout from valid indices and stores
 * it on the body's DrogozCardLoadoutComponent, adding that component if needed.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Networking
{
    // Sends the full Drogoz card loadout (5 card + rank pairs, indexed against
    // DrogozCardCatalog) to the host.
    public class SyncDrogozCards : INetMessage, ISerializableObject
    {
        private NetworkInstanceId bodyNetId;

        // Per-slot codes parallel to DrogozSurvivor.Modules.CardLoadout.Slots.
        private byte[] cardIndices = new byte[CardLoadout.SlotCount];
        /// <summary>
        /// Both arrays are allocated at SlotCount length here. Deserialize fills them in place, so
        /// they always match the loop bounds.
        /// </summary>
        private byte[] ranks = new byte[CardLoadout.SlotCount];

        public SyncDrogozCards() { }

        public SyncDrogozCards(NetworkInstanceId bodyNetId, CardLoadout loadout)
        {
            this.bodyNetId = bodyNetId;
            for (int i = 0; i < CardLoadout.SlotCount; i++)
            {
                // A null loadout, null Slots array or empty slot all encode as "no card" with rank
                // 0.
                CardSlot s = loadout != null && loadout.Slots != null ? loadout.Slots[i] : null;
                int idx = s != null ? DrogozCardCatalog.IndexOf(s.CardId) : -1;
                // byte.MaxValue (255) marks a slot whose card is empty or not found in the
                // catalog. Ranks are clamped into 0..MaxRank; for example, a rank of 9 with
                // MaxRank 3 is sent as 3.
                cardIndices[i] = (byte)(idx >= 0 ? idx : byte.MaxValue);
                ranks[i] = (byte)(s != null ? Mathf.Clamp(s.Rank, 0, CardLoadout.MaxRank) : 0);
            }
        }

        /// <summary>
        /// Wire layout: the body ID first, then SlotCount pairs of card byte followed by rank byte.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyNetId);
            for (int i = 0; i < CardLoadout.SlotCount; i++)
            {
                writer.Write(cardIndices[i]);
                writer.Write(ranks[i]);
            }
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyNetId = reader.ReadNetworkId();
            for (int i = 0; i < CardLoadout.SlotCount; i++)
            {
                cardIndices[i] = reader.ReadByte();
                ranks[i] = reader.ReadByte();
            }
        }

        public void OnReceived()
        {
            if (!NetworkServer.active) return;

            GameObject bodyObject = Util.FindNetworkObject(bodyNetId);
            if (!bodyObject) return;

            DrogozCardLoadoutComponent loadout = bodyObject.GetComponent<DrogozCardLoadoutComponent>();
            // A body that has no loadout component yet gets one added, so the received loadout is
            // never dropped for that reason.
            if (!loadout)
                loadout = bodyObject.AddComponent<DrogozCardLoadoutComponent>();

            CardLoadout parsed = new CardLoadout();
            for (int i = 0; i < CardLoadout.SlotCount; i++)
            {
                int cardIdx = cardIndices[i];
                int rank = ranks[i];
                // Any index at or beyond Cards.Length is skipped and leaves that slot unset in the
                // parsed loadout. This includes the 255 "no card" marker whenever the catalog is
                // smaller than that.
                if (cardIdx < 0 || cardIdx >= DrogozCardCatalog.Cards.Length) continue;
                parsed.SetSlot(i, DrogozCardCatalog.Cards[cardIdx].Id, rank);
            }
            loadout.SetLoadout(parsed);

            Log.Debug("Networking", $"Received card loadout for netId={bodyNetId} complete={parsed.IsComplete()} points={parsed.TotalPoints()}");
        }
    }
}
