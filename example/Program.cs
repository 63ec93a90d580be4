/*
 * Runs a Drogoz stage from text lines and reports the result. Main boots the game with the
 * plugin's assembly and a config directory, and Run starts a stage and then reads one input line
 * at a time. Handle sorts each line by its first word into a key press, hold or release, wait,
 * aim, move, character select, click, replay, or a console command, and Run prints one HUD line
 * after every line, even a blank one. The open character select screen lives in a static field
 * that Handle, Click and PrintScreen share, so click only works after select has opened it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DrogozSurvivor;
using DrogozSurvivor.Components;
using RoR2;
using RoR2.UI;
using StandIn;
using TMPro;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part and no more: the stand-in loader creates the plug-in, the stand-in game
    /// collects its content and starts a stage with the player as Drogoz and three enemies ahead.
    /// Each input line is a key, a wait, a character select line or a console command, and is
    /// answered with one HUD line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Only these words count as key names, and hold and release check their second word
        /// against the same list.
        /// </summary>
        private static readonly string[] Keys = { "primary", "secondary", "utility", "special", "jump" };
        /// <summary>
        /// The first stage and every "play" use these three positions, so Hud's enemy list always
        /// starts with three entries.
        /// </summary>
        private static readonly Vector3[] EnemyPositions = { new Vector3(0f, 0f, 15f), new Vector3(3f, 0f, 20f), new Vector3(-3f, 0f, 25f) };
        /// <summary>
        /// Null until the first "select"; Click and PrintScreen read it, and each later "select"
        /// replaces it.
        /// </summary>
        private static LoadoutPanelController characterSelect;

        public static void Main(string[] args)
        {
            // A first command-line argument, when given, is used as the config directory instead
            // of "config" beside the program.
            Game.Boot(typeof(DrogozSurvivorPlugin).Assembly, args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config"));
            Run(System.Console.In, System.Console.Out);
        }

        /// <summary>Plays a stage on the booted game, line by line.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            // The stage runs for one second before the help text and first HUD line, so the HUD
            // shows a settled state.
            Game.StartStage(SurvivorCatalog.FindSurvivorDef("Drogoz"), EnemyPositions);
            Game.Advance(1f);
            output.WriteLine("Keys: primary, secondary, utility, special, jump (pressed), hold <key>, release <key>, " +
                "aim <x> <y> <z>, move <x> <z>, wait <seconds>; select, click <button>, play; anything else goes to the console.");
            output.WriteLine(Hud());
            string line;
            // ReadLine returns null at end of input, which ends the session; each line is trimmed
            // first, so the exact matches for "select" and "play" tolerate surrounding spaces.
            while ((line = input.ReadLine()) != null)
            {
                Handle(line.Trim(), output);
                output.WriteLine(Hud());
            }
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same on every machine; malformed text throws
        /// FormatException, which nothing here catches, so it ends Run.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static void Handle(string line, TextWriter output)
        {
            // RemoveEmptyEntries collapses repeated spaces, so "wait   2" still gives two words;
            // an empty line gives none and only gets the HUD line.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            // A bare key name is a single press followed by exactly one game step.
            if (Array.IndexOf(Keys, words[0]) >= 0)
            {
                Game.Press(words[0]);
                Game.Step();
            }
            else if ((words[0] == "hold" || words[0] == "release") && words.Length == 2 && Array.IndexOf(Keys, words[1]) >= 0)
            {
                if (words[0] == "hold") Game.Hold(words[1]);
                else Game.Release(words[1]);
                Game.Step();
            }
            else if (words[0] == "wait" && words.Length == 2)
            {
                Game.Advance(Number(words[1]));
            }
            else if (words[0] == "aim" && words.Length == 4)
            {
                // Aim replaces the whole vector, while move takes only x and z and always sets y
                // to 0.
                Game.Aim = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
            }
            else if (words[0] == "move" && words.Length == 3)
            {
                Game.Move = new Vector3(Number(words[1]), 0f, Number(words[2]));
            }
            else if (line == "select")
            {
                // The previous screen is destroyed through its root object before a new one opens,
                // so at most one character select exists at a time.
                if (characterSelect) UnityEngine.Object.DestroyImmediate(characterSelect.transform.root.gameObject);
                characterSelect = Game.OpenCharacterSelect();
                Game.Step();
                PrintScreen(output);
            }
            else if (words[0] == "click" && words.Length > 1)
            {
                // Everything after the first space is the button name, so "click Play Button"
                // looks up a button named "Play Button"; the trimmed line has at least two words
                // here, so a space exists.
                Click(line.Substring(line.IndexOf(' ') + 1).Trim(), output);
            }
            else if (line == "play")
            {
                // Starts a fresh stage with the same survivor and enemy positions, as Run does at
                // the start.
                Game.StartStage(SurvivorCatalog.FindSurvivorDef("Drogoz"), EnemyPositions);
                Game.Advance(1f);
            }
            else
            {
                // The log count is taken before submitting, so only entries the command added are
                // printed, each prefixed with "> ".
                int before = RoR2.Console.instance.logs.Count;
                Game.Submit(line);
                for (int i = before; i < RoR2.Console.instance.logs.Count; i++) output.WriteLine("> " + RoR2.Console.instance.logs[i]);
            }
        }

        /// <summary>Every shown button under the root, depth first.</summary>
        private static IEnumerable<MPButton> Buttons(Transform root)
        {
            // A child that has an MPButton is yielded and its own children are not searched; an
            // inactive child is skipped together with everything under it.
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (!child.gameObject.activeInHierarchy) continue;
                MPButton button = child.GetComponent<MPButton>();
                if (button) yield return button;
                else foreach (MPButton inner in Buttons(child)) yield return inner;
            }
        }

        private static void Click(string name, TextWriter output)
        {
            // Searches the whole canvas under the screen's root for the first shown button whose
            // name matches exactly; with no screen open, button stays null.
            MPButton button = characterSelect ? Buttons(characterSelect.transform.root).FirstOrDefault(b => b.name == name) : null;
            if (!button)
            {
                output.WriteLine(characterSelect ? "No button named \"" + name + "\" is shown." : "Character select is not open; type select first.");
                return;
            }
            // A refused click is reported, but the game still steps and the screen is still
            // printed.
            if (!button.Click()) output.WriteLine("\"" + name + "\" can't be clicked now.");
            Game.Step();
            PrintScreen(output);
        }

        /// <summary>Each row or window of character select, with its texts and buttons; * marks the picked choice.</summary>
        private static void PrintScreen(TextWriter output)
        {
            // Top-level children of the canvas are sections, except the loadout panel itself,
            // whose children are listed as separate sections in their place.
            Transform canvas = characterSelect.transform.root;
            List<Transform> sections = new List<Transform>();
            for (int i = 0; i < canvas.childCount; i++)
            {
                Transform child = canvas.GetChild(i);
                if (child != characterSelect.transform) sections.Add(child);
                else for (int j = 0; j < child.childCount; j++) sections.Add(child.GetChild(j));
            }
            foreach (Transform section in sections.Where(s => s.gameObject.activeInHierarchy))
            {
                output.WriteLine(section.name + ": " + Texts(section, true));
                foreach (MPButton button in Buttons(section))
                {
                    // A button is marked picked when Transform.Find returns a child named
                    // "ButtonSelectionHighlight, Checkbox"; the Transform converts to true when
                    // found.
                    bool picked = button.transform.Find("ButtonSelectionHighlight, Checkbox");
                    output.WriteLine("  " + (picked ? "* " : "- ") + button.name + ": " + Texts(button.transform, false));
                }
            }
        }

        /// <summary>The tooltip title and shown texts of an object, leaving out those inside its buttons when asked.</summary>
        private static string Texts(Transform root, bool outsideButtons)
        {
            List<string> texts = new List<string>();
            TooltipProvider tooltip = root.GetComponent<TooltipProvider>();
            // A non-empty tooltip title always comes first, ahead of the shown texts.
            if (tooltip && !string.IsNullOrEmpty(tooltip.overrideTitleText)) texts.Add(tooltip.overrideTitleText);
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>())
            {
                // With outsideButtons, texts inside any MPButton are left for the button lines
                // below the section; empty texts are always skipped. The && binds before the ||.
                if (outsideButtons && text.GetComponentInParent<MPButton>() || string.IsNullOrEmpty(text.text)) continue;
                texts.Add(text.text);
            }
            return string.Join(" | ", texts);
        }

        /// <summary>
        /// Shows at most two decimals and drops trailing zeros: 12.345 gives "12.35" and 3 gives
        /// "3".
        /// </summary>
        private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// A slot with two charges, one held and 3.5s left gives "primary=1/2 cd 3.5"; a missing
        /// slot gives "primary=-".
        /// </summary>
        private static string Skill(string label, GenericSkill skill) =>
            skill ? label + "=" + skill.stock + "/" + skill.maxStock + (skill.cooldownRemaining > 0f ? " cd " + Number(skill.cooldownRemaining) : "") : label + "=-";

        /// <summary>One line of what the player sees.</summary>
        private static string Hud()
        {
            CharacterBody body = Game.Player;
            if (!body) return "no player";
            CharacterMotor motor = body.characterMotor;
            SkillLocator skills = body.skillLocator;
            DrogozBooster booster = body.GetComponent<DrogozBooster>();
            // Walks every buff index in the catalog and keeps the names of those the player has at
            // least one stack of.
            IEnumerable<string> buffs = Enumerable.Range(0, BuffCatalog.buffCount).Where(i => body.GetBuffCount((BuffIndex)i) > 0).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i).name);
            // The HUD's "state" is the current state of the machine named "Weapon", or "-" when
            // the body has no such machine or it has no state.
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            // Enemies that have been destroyed show as "gone", so they keep their place in the
            // list.
            return "pos " + body.transform.position.ToString("0.0") +
                " vel " + (motor ? motor.velocity.ToString("0.0") : "-") +
                " hp " + Number(body.healthComponent.health) + "/" + Number(body.maxHealth) +
                " fuel " + (booster ? Number(booster.Fuel) : "-") +
                " | " + Skill("primary", skills.primary) + " " + Skill("secondary", skills.secondary) + " " + Skill("utility", skills.utility) + " " + Skill("special", skills.special) +
                " | state " + (weapon && weapon.state != null ? weapon.state.GetType().Name : "-") +
                " | buffs [" + string.Join(", ", buffs) + "]" +
                " | enemies [" + string.Join(", ", Game.Enemies.Select(e => e ? Number(e.healthComponent.health) : "gone")) + "]";
        }
    }
}
