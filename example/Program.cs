using System;
using System.Globalization;
using System.IO;
using DrogozSurvivor;
using RoR2;
using StandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part and no more: the stand-in loader creates the plug-in, the stand-in game
    /// collects its content and starts a stage with the player as Drogoz and three enemies ahead.
    /// Each input line is a key, a wait or a console command, and is answered with one HUD line.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Keys = { "primary", "secondary", "utility", "special", "jump" };

        public static void Main(string[] args)
        {
            Run(System.Console.In, System.Console.Out, args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config"));
        }

        public static void Run(TextReader input, TextWriter output, string configDirectory)
        {
            Game.Boot(typeof(DrogozSurvivorPlugin).Assembly, configDirectory);
            Game.StartStage(SurvivorCatalog.FindSurvivorDef("Drogoz"), new Vector3(0f, 0f, 15f), new Vector3(3f, 0f, 20f), new Vector3(-3f, 0f, 25f));
            Game.Advance(1f);
            output.WriteLine("Keys: primary, secondary, utility, special, jump (pressed), hold <key>, release <key>, " +
                "aim <x> <y> <z>, move <x> <z>, wait <seconds>; anything else goes to the console.");
            output.WriteLine(Game.Hud());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Handle(line.Trim(), output);
                output.WriteLine(Game.Hud());
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static void Handle(string line, TextWriter output)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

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
                Game.Aim = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
            }
            else if (words[0] == "move" && words.Length == 3)
            {
                Game.Move = new Vector3(Number(words[1]), 0f, Number(words[2]));
            }
            else
            {
                int before = RoR2.Console.instance.logs.Count;
                Game.Submit(line);
                for (int i = before; i < RoR2.Console.instance.logs.Count; i++) output.WriteLine("> " + RoR2.Console.instance.logs[i]);
            }
        }
    }
}
