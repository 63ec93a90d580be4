namespace DrogozSurvivor.Modules
{
    public class CardSlot
    {
        public string CardId = string.Empty;
        public int Rank;
    }

    /// <summary>
    /// Five card slots. A loadout counts only when complete: five different known cards, each at
    /// rank 1 to 5, using exactly 15 points.
    /// </summary>
    public class CardLoadout
    {
        public const int SlotCount = 5;
        public const int MaxRank = 5;
        public const int PointBudget = 15;

        public CardSlot[] Slots = new CardSlot[SlotCount];

        public CardLoadout()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                Slots[i] = new CardSlot();
            }
        }

        public bool IsComplete()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (DrogozCardCatalog.IndexOf(Slots[i].CardId) < 0 || Slots[i].Rank < 1 || Slots[i].Rank > MaxRank)
                {
                    return false;
                }

                for (int j = 0; j < i; j++)
                {
                    if (Slots[j].CardId == Slots[i].CardId)
                    {
                        return false;
                    }
                }
            }

            return TotalPoints() == PointBudget;
        }

        /// <summary>
        /// Ranks of the slots holding a card; an empty slot counts nothing.
        /// </summary>
        public int TotalPoints()
        {
            int total = 0;
            for (int i = 0; i < Slots.Length; i++)
            {
                if (!string.IsNullOrEmpty(Slots[i].CardId))
                {
                    total += Slots[i].Rank;
                }
            }
            return total;
        }

        public int GetRank(string cardId)
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (!string.IsNullOrEmpty(cardId) && Slots[i].CardId == cardId)
                {
                    return Slots[i].Rank;
                }
            }
            return 0;
        }

        public void SetSlot(int index, string cardId, int rank)
        {
            Slots[index].CardId = cardId ?? string.Empty;
            Slots[index].Rank = rank;
        }

        public void ClearSlot(int index)
        {
            SetSlot(index, string.Empty, 0);
        }

        public CardLoadout Clone()
        {
            CardLoadout copy = new CardLoadout();
            for (int i = 0; i < Slots.Length; i++)
            {
                copy.SetSlot(i, Slots[i].CardId, Slots[i].Rank);
            }
            return copy;
        }

        /// <summary>
        /// Writes this loadout to the card file, to be read back at the next start.
        /// </summary>
        public void Save()
        {
            DrogozCardLoadoutStorage.Save(this);
        }
    }
}
