/*
 * Opens the card picker on the character select screen with button clicks and checks what is saved
 * and shown, along with the loadout completeness rules. Click finds a button by name depth first,
 * asserts the click succeeded and steps one frame so UI changes apply. ForgetStoredLoadout clears
 * the cached static field so the next read of Current loads from the saved file. The first test
 * deletes that file and clears the cache again in finally so no saved loadout leaks into later
 * tests.
 */
using System.IO;
using System.Reflection;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.UI;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class CardTests
    {
        internal static CardLoadout Loadout(params (string id, int rank)[] cards)
        {
            CardLoadout loadout = new CardLoadout();
            // Slots are filled in argument order, starting at index 0.
            for (int i = 0; i < cards.Length; i++) loadout.SetSlot(i, cards[i].id, cards[i].rank);
            return loadout;
        }

        /// <summary>The character select screen of the local user, who prefers Drogoz.</summary>
        private static LoadoutPanelController OpenLoadoutPanel()
        {
            Host.Stage();
            return Game.OpenCharacterSelect();
        }

        /// <summary>The first object of that name below the root, depth first.</summary>
        private static Transform Find(Transform root, string name)
        {
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                // A child's own name is checked before recursing into it, so a match deep in an
                // earlier branch wins over later siblings.
                Transform found = child.name == name ? child : Find(child, name);
                // Uses Unity's implicit bool, which is false for null or destroyed objects.
                if (found) return found;
            }
            return null;
        }

        private static void Click(Transform root, string name)
        {
            // The button name doubles as the assertion message, so a failed click reports which
            // button it was.
            Assert.True(Find(root, name).GetComponent<MPButton>().Click(), name);
            Game.Step();
        }

        /// <summary>Each card goes into the next equipped slot, raised to its rank with Plus.</summary>
        private static void PickCards(Transform picker, params (string name, int rank)[] cards)
        {
            for (int i = 0; i < cards.Length; i++)
            {
                Click(picker, "Equipped Slot " + (i + 1));
                Click(picker, "Card: " + cards[i].name);
                // Picking a card sets rank 1 and each Plus adds one, so rank 3 takes two clicks.
                for (int rank = 1; rank < cards[i].rank; rank++) Click(picker, "Plus");
            }
        }

        private static void ForgetStoredLoadout() =>
            typeof(DrogozCardLoadoutStorage).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        [Fact]
        public void PickerBuildsAndSavesALoadoutThatTheRowShowsAndTheNextStartReads()
        {
            Host.Boot();
            DrogozConfig.LoadoutCardsEnabled.Value = true;
            try
            {
                LoadoutPanelController panel = OpenLoadoutPanel();
                Transform row = panel.transform.Find("DrogozCardLoadoutRow");
                // The card row must sit directly after the talent row.
                Assert.Equal(row.GetSiblingIndex() - 1, panel.transform.Find("Row Talent").GetSiblingIndex());
                Click(row, "Card Slot 1");
                Transform picker = panel.transform.parent.Find("DrogozCardPicker/Column");
                // The picker lists 16 cards.
                Assert.Equal(16, picker.Find("Cards").childCount);

                PickCards(picker, ("Bask", 3), ("Hot Swap", 3), ("Rocket Jump", 3), ("Propel", 3), ("Lasting Brand", 3));
                Assert.Contains("15 / 15", picker.GetChild(1).GetComponent<HGTextMeshProUGUI>().text);
                Click(picker, "Close");

                Assert.False(panel.transform.parent.Find("DrogozCardPicker"));
                // The card shown as Lasting Brand is stored under the id masterful, here at rank
                // 3.
                Assert.Equal(3, DrogozCardLoadoutStorage.Current.GetRank("masterful"));
                Transform rank = row.Find("ButtonContainer/Card Slot 5/Rank 5");
                Assert.True(rank.gameObject.activeSelf);
                Assert.Equal("R3", rank.GetComponent<HGTextMeshProUGUI>().text);
                Assert.Equal("Lasting Brand", row.Find("ButtonContainer/Card Slot 5").GetComponent<TooltipProvider>().overrideTitleText);

                ForgetStoredLoadout();
                // With the cache cleared, Current has to come back complete from the saved file.
                Assert.True(DrogozCardLoadoutStorage.Current.IsComplete());
                Assert.Equal(3, DrogozCardLoadoutStorage.Current.GetRank("bask"));
            }
            finally
            {
                DrogozConfig.LoadoutCardsEnabled.Value = false;
                File.Delete(Path.Combine(Host.ConfigDirectory, DrogozSurvivorPlugin.MODUID + ".cards.txt"));
                ForgetStoredLoadout();
            }
        }

        [Fact]
        public void IncompleteLoadoutsAreNotSaved()
        {
            Host.Boot();
            DrogozConfig.LoadoutCardsEnabled.Value = true;
            try
            {
                LoadoutPanelController panel = OpenLoadoutPanel();
                Click(panel.transform.Find("DrogozCardLoadoutRow"), "Card Slot 1");
                Transform picker = panel.transform.parent.Find("DrogozCardPicker/Column");
                // Bask at rank 2 brings the total to 14 of 15 points.
                PickCards(picker, ("Bask", 2), ("Hot Swap", 3), ("Rocket Jump", 3), ("Propel", 3), ("Lasting Brand", 3));
                Click(picker, "Card: Bask");
                Click(picker, "Close");
                Assert.False(panel.transform.parent.Find("DrogozCardPicker"));
                // Closing with an incomplete loadout saves nothing, so the stored total stays 0.
                Assert.Equal(0, DrogozCardLoadoutStorage.Current.TotalPoints());

                Click(panel.transform.Find("DrogozCardLoadoutRow"), "Card Slot 1");
                Click(panel.transform.parent.Find("DrogozCardPicker/Column"), "Card: Bask");
                // Cancel input from the UI event system closes the picker as well, again without
                // saving.
                MPEventSystemLocator.main.player.pressed.Add("UICancel");
                Game.Step(2);
                Assert.False(panel.transform.parent.Find("DrogozCardPicker"));
                Assert.Equal(0, DrogozCardLoadoutStorage.Current.TotalPoints());

                // A card used twice makes the loadout incomplete even though the ranks add up to
                // 15.
                Assert.False(Loadout(("bask", 3), ("bask", 3), ("rocket_jump", 3), ("thrust_force", 3), ("masterful", 3)).IsComplete());
            }
            finally
            {
                DrogozConfig.LoadoutCardsEnabled.Value = false;
            }
        }
    }
}
