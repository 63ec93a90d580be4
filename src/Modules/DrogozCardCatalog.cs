/*
 * Holds the fixed list of loadout cards, each with a stable id, a display name, a description and
 * an icon that is filled in later. IndexOf turns an id into an array position and Find builds on
 * it, while InitIcons loads one embedded sprite per card by id. The position in Cards is the
 * card's identity across peers, so the order of the array matters as much as its contents.
 */
using System;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Plain card data; Icon stays null until DrogozCardCatalog.InitIcons runs.
    /// </summary>
    public class CardDefinition
    {
        public string Id;
        public string Name;
        public string Description;
        public Sprite Icon;
    }

    /// <summary>
    /// Every loadout card. A card's index goes over the network in one byte, so the order must be
    /// the same on every peer and must not change between versions.
    /// </summary>
    internal static class DrogozCardCatalog
    {
        /// <summary>
        /// New cards go at the end so existing indexes keep their meaning. Ids do not always match
        /// names ("booster_capacity" is Adrenaline), and saved loadout files store ids, so renaming
        /// an id would leave old lines naming no card.
        /// </summary>
        internal static readonly CardDefinition[] Cards =
        {
            Card("rocket_jump", "Rocket Jump", "Your own rockets push you 15% harder per rank."),
            Card("scent_trail", "Scent Trail", "Each enemy hit by a Fire Spit detonation takes 0.25s per rank off Fire Spit's cooldown, up to 5s per spit. Once every 6s."),
            Card("hyper_boost", "Hyper Boost", "Salvo hits restore 1% Booster fuel per rank, up to 20% per barrage. Take 10% less damage per rank while channeling Dragon Punch, up to 50%."),
            Card("fire_spit_reach", "Expanded Blast", "Fire Spit detonations reach 0.7m farther per rank."),
            Card("emergency_flare", "Emergency Flare", "Thrust heals 2% of your maximum health per rank."),
            Card("salvo_recycling", "Spitfire", "Salvo hits take 0.2s per rank off Salvo's cooldown, up to 5s. After Dragon Punch, move 10% faster per rank for 3s."),
            Card("booster_control", "Altitude", "Booster steers 5% harder per rank above its top speed."),
            Card("masterful", "Lasting Brand", "Draconic Brand lasts 0.5s longer per rank."),
            Card("overdrive", "Concussive Round", "Direct Rocket Launcher hits have an 8% chance per rank to stun for 0.5s. Once every 5s."),
            Card("rocket_radius", "Wide Blast", "Rocket Launcher blasts reach 0.25m farther per rank."),
            Card("hot_swap", "Hot Swap", "Rocket hits have a 6% chance per rank to refund a rocket, or to add a Salvo rocket during a barrage, up to 6."),
            Card("fire_spit_sustain", "Lung Capacity", "Each enemy hit by a Fire Spit detonation heals 1% of your maximum health per rank, up to 10% per spit."),
            Card("bask", "Bask", "Salvo hits heal 1% of your maximum health per rank, up to 10% per barrage. Dragon Punch kills heal 2% per rank, up to 10%."),
            Card("thrust_plating", "Survival", "Thrust grants 5% damage reduction per rank for 3s."),
            Card("thrust_force", "Propel", "Thrust launches you 10% harder per rank."),
            Card("booster_capacity", "Adrenaline", "Falling below 30% health makes you move 10% faster per rank for 2s. Once every 10s.")
        };

        /// <summary>
        /// Leaves Icon null for InitIcons to set.
        /// </summary>
        private static CardDefinition Card(string id, string name, string description)
        {
            return new CardDefinition { Id = id, Name = name, Description = description };
        }

        internal static CardDefinition Find(string id)
        {
            int index = IndexOf(id);
            // Unknown, null or empty ids give null rather than throwing.
            return index >= 0 ? Cards[index] : null;
        }

        internal static int IndexOf(string id)
        {
            // Null or empty gives -1 without searching; otherwise the first exact, case-sensitive
            // match, for example "bask" gives 12 and an unknown id gives -1.
            return string.IsNullOrEmpty(id) ? -1 : Array.FindIndex(Cards, card => card.Id == id);
        }

        /// <summary>
        /// Each icon is the embedded "card_&lt;id&gt;.png". A card whose image is missing keeps no
        /// icon, and the UI shows its edit icon instead.
        /// </summary>
        internal static void InitIcons()
        {
            for (int i = 0; i < Cards.Length; i++)
            {
                // For example, the first card loads "card_rocket_jump.png".
                Cards[i].Icon = DrogozIcons.LoadEmbeddedSprite("card_" + Cards[i].Id + ".png");
            }
        }
    }
}
