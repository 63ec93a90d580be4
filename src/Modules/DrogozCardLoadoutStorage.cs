/*
 * Keeps one process-wide CardLoadout for the local player and writes it to a text file. Current
 * loads from the file on first read; setting it swaps the object without writing, while Save
 * writes a file without touching Current, and both raise Changed. The file path is derived from
 * DrogozSurvivorPlugin.instance's config file, so nothing here works before that instance exists.
 */
using System;
using System.IO;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// The local player's saved card loadout, kept in a small file beside the plugin's config file:
    /// one "cardId rank" line per slot.
    /// </summary>
    internal static class DrogozCardLoadoutStorage
    {
        /// <summary>
        /// Null until Current is first read or set.
        /// </summary>
        private static CardLoadout current;

        /// <summary>
        /// Raised by the Current setter and after every Save attempt.
        /// </summary>
        internal static event Action Changed;

        private static string FilePath
        {
            get
            {
                string directory = Path.GetDirectoryName(DrogozSurvivorPlugin.instance.Config.ConfigFilePath);
                // The file sits in the config file's directory and is named after the mod GUID
                // with ".cards.txt" appended.
                return Path.Combine(directory, DrogozSurvivorPlugin.MODUID + ".cards.txt");
            }
        }

        /// <summary>
        /// Read from the file on first use. Never null: a missing or unreadable file gives an empty
        /// loadout.
        /// </summary>
        internal static CardLoadout Current
        {
            get
            {
                if (current == null)
                {
                    current = Load();
                }
                return current;
            }
            set
            {
                // Assigning null stores an empty loadout, which keeps the getter's never-null
                // rule.
                current = value ?? new CardLoadout();
                Changed?.Invoke();
            }
        }

        private static CardLoadout Load()
        {
            CardLoadout loadout = new CardLoadout();
            try
            {
                if (!File.Exists(FilePath))
                {
                    return loadout;
                }

                string[] lines = File.ReadAllLines(FilePath);
                // Line i fills slot i; lines beyond the slot count are ignored, and slots with no
                // line keep what a new CardLoadout gives them.
                for (int i = 0; i < lines.Length && i < loadout.Slots.Length; i++)
                {
                    string[] parts = lines[i].Split(' ');
                    // A line such as "rocket_jump 2" sets that card at rank 2; a line without
                    // exactly one space or with a non-integer rank is skipped and its slot keeps
                    // its default.
                    if (parts.Length == 2 && int.TryParse(parts[1], out int rank))
                    {
                        loadout.SetSlot(i, parts[0], rank);
                    }
                }
            }
            catch (IOException exception)
            {
                Log.Warning("Could not read the Drogoz card loadout: " + exception.Message);
            }
            return loadout;
        }

        internal static void Save(CardLoadout loadout)
        {
            string[] lines = new string[loadout.Slots.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                // Each slot is written as its id, a space and its rank, the same format Load reads
                // back.
                lines[i] = loadout.Slots[i].CardId + " " + loadout.Slots[i].Rank;
            }

            try
            {
                File.WriteAllLines(FilePath, lines);
            }
            catch (IOException exception)
            {
                Log.Warning("Could not save the Drogoz card loadout: " + exception.Message);
            }
            Log.Debug("Loadouts", $"Card loadout saved points={loadout.TotalPoints()} complete={loadout.IsComplete()}");
            // Changed fires after the attempt whether or not the write succeeded.
            Changed?.Invoke();
        }
    }
}
