// Test support: the mod is loaded once per test process, as the loader and the game do it (with the
// scepter and options-menu mods installed); each test then starts its own run and steps time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates;
using OldSchoolRain;
using OldSchoolRain.Survivors.Adventurer.Components;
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

        /// The local Adventurer with the weapon and spec chosen in the style's rows (and whatever else the
        /// loadout holds), switched to that style with Switch Style; no crits, and the other rolls seeded.
        public static CharacterBody ArmedAdventurer(this Run run, CombatStyle style = CombatStyle.Melee, string weapon = null, string spec = null, Loadout loadout = null, int seed = 0)
        {
            UnityEngine.Random.InitState(seed);
            loadout ??= new Loadout();
            if (weapon != null) loadout.Choose(AdventurerStyleController.weaponRowNames[(int)style], weapon);
            if (spec != null) loadout.Choose(AdventurerStyleController.specRowNames[(int)style], spec);
            CharacterBody body = run.Player(Vector3.zero, loadout);
            body.baseCrit = 0f;
            body.RecalculateStats();
            for (int i = 0; i < (int)style; i++) SwitchStyle();
            Assert.Equal(style, AdventurerStyleController.CurrentStyle(body));
            return body;
        }

        public static void SwitchStyle()
        {
            Hold(0.04f, KeyCode.LeftShift);
            Seconds(0.3f);
        }

        public static CharacterBody Enemy(this Run run, float x, float z, string name = "LemurianBody") => run.SpawnBody(name, new Vector3(x, 0f, z));

        public static void GiveScepter(CharacterBody body)
        {
            body.inventory.GiveItem(ItemCatalog.FindItemIndex("ITEM_ANCIENT_SCEPTER"));
            Engine.Step();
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

        /// Holds the key until the condition holds (at most the given seconds), then lets go.
        public static void FireUntil(KeyCode key, Func<bool> done, float seconds = 6f)
        {
            Input.held.Add(key);
            for (int i = 0; i < seconds / Time.fixedDeltaTime && !done(); i++) Engine.Step();
            Input.held.Remove(key);
            Assert.True(done(), "the hit never came");
        }

        public static bool Posted(string sound) => AkSoundEngine.posted.Contains(sound);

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

    /// What the game reports while it is open: the damage dealt (with the inflictor's name at the time)
    /// and the states entered (by the given body's machines, or by all), each with its time.
    public sealed class Recorder : IDisposable
    {
        public readonly List<(float time, DamageReport report, string inflictor)> hits = new List<(float, DamageReport, string)>();
        public readonly List<(float time, string machine, EntityState state)> states = new List<(float, string, EntityState)>();
        readonly GameObject body;

        public Recorder(CharacterBody body = null)
        {
            this.body = body ? body.gameObject : null;
            GlobalEventManager.onServerDamageDealt += Hit;
            StateLog.onStateEntered += OnEntered;
        }

        void Hit(DamageReport report) => hits.Add((Time.time, report, report.damageInfo.inflictor ? report.damageInfo.inflictor.name : null));
        void OnEntered(EntityStateMachine machine, EntityState state) { if (!body || machine.gameObject == body) states.Add((Time.time, machine.customName, state)); }
        public IEnumerable<DamageReport> reports => hits.Select(h => h.report);
        public List<DamageReport> On(CharacterBody victim) => reports.Where(r => r.victimBody == victim).ToList();
        public float Dealt(CharacterBody victim) => On(victim).Sum(r => r.damageDealt);
        public IEnumerable<T> Entered<T>() => states.Select(s => s.state).OfType<T>();
        public int Entered(string state) => states.Count(s => s.state.GetType().Name == state);
        public float TimeOf(EntityState state) => states.First(s => s.state == state).time;

        public void Dispose()
        {
            GlobalEventManager.onServerDamageDealt -= Hit;
            StateLog.onStateEntered -= OnEntered;
        }
    }
}
