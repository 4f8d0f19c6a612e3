// Test support: the mod is loaded once per test process, as the loader and the game do it (with the
// scepter and options-menu mods installed); each test then starts its own run and steps time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using OldSchoolRain;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OldSchoolRain.Tests
{
    public static class Game
    {
        public const string Adventurer = "OSRSAdventurerBody";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "OldSchoolRainTests-" + Environment.ProcessId, "BepInEx");
        public static readonly List<string> log = new List<string>();
        static bool loaded;

        /// Loads the plug-in and the game's content once.
        public static void Load()
        {
            if (loaded) return;
            loaded = true;
            BepInEx.Logging.ManualLogSource.onLog += (level, line) => log.Add(level + ": " + line);
            Chainloader.Start(Root, typeof(OldSchoolRainPlugin), typeof(AncientScepter.AncientScepterMain), typeof(RiskOfOptions.RiskOfOptionsPlugin));
            ContentManager.LoadContent();
        }

        /// A new run, in English, with nothing held.
        public static Run Begin()
        {
            Load();
            Input.held.Clear();
            RoR2.Language.SetCurrentLanguage("en");
            AkSoundEngine.posted.Clear();
            EffectManager.spawned.Clear();
            Chat.Clear();
            return Run.Begin();
        }

        /// The local player's Adventurer, stepped past its spawn state.
        public static CharacterBody Player(this Run run, Vector3 position = default, Loadout loadout = null)
        {
            CharacterBody body = run.SpawnPlayer(Adventurer, position, loadout);
            Engine.Step(10);
            return body;
        }

        public static void Seconds(float seconds) => Engine.Step(Mathf.CeilToInt(seconds / Time.fixedDeltaTime));

        /// Holds the keys for the given seconds, then lets them go.
        public static void Hold(float seconds, params KeyCode[] keys)
        {
            foreach (KeyCode key in keys) Input.held.Add(key);
            Seconds(seconds);
            Input.held.Clear();
            Engine.Step();
        }

        public static bool Posted(string sound) => AkSoundEngine.posted.Any(p => p.name == sound);

        /// Runs the built example program with the given standard input and arguments; returns what it printed.
        public static string RunExample(string input, params string[] args)
        {
            // tests/bin/<configuration>/<framework>/ -> example/bin/<configuration>/<framework>/Example.dll
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "example", "bin", output.Parent.Name, output.Name, "Example.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process example = Process.Start(start);
            example.StandardInput.Write(input);
            example.StandardInput.Close();
            string printed = example.StandardOutput.ReadToEnd();
            Assert.True(example.WaitForExit(60000));
            Assert.Equal(0, example.ExitCode);
            return printed;
        }

        /// Each step appears in the printed text, in this order.
        public static void InOrder(string printed, params string[] steps)
        {
            int[] at = steps.Select(step => printed.IndexOf(step, StringComparison.Ordinal)).ToArray();
            Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)), printed);
        }

        /// A loadout choosing a variant in one of the Adventurer's rows (by the row's skill name).
        public static Loadout Choose(this Loadout loadout, string row, string skillName)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(Adventurer);
            GenericSkill[] slots = prefab.GetComponents<GenericSkill>();
            int slot = Array.FindIndex(slots, s => s.skillName == row);
            uint variant = (uint)Array.FindIndex(slots[slot].skillFamily.variants, v => v.skillDef.skillName == skillName);
            loadout.bodyLoadoutManager.SetSkillVariant(BodyCatalog.FindBodyIndex(Adventurer), slot, variant);
            return loadout;
        }
    }
}
