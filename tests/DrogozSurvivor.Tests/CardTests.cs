using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Tests
{
    public class CardTests
    {
        internal static CardLoadout Loadout(params (string id, int rank)[] cards)
        {
            CardLoadout loadout = new CardLoadout();
            for (int i = 0; i < cards.Length; i++) loadout.SetSlot(i, cards[i].id, cards[i].rank);
            return loadout;
        }
    }
}
