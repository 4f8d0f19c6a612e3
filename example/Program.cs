// The host: it does the mod loader's part (create the plug-in) and the game's part (load the content,
// start a run with the Adventurer and one enemy), then plays one step of the game for each line read
// from standard input and prints what the game reports.
// Keys on a line: 1-4 primary, secondary, utility, special; e the emote key; an empty line waits.
// Arguments: --scepter and --options install the scepter and options-menu mods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using OldSchoolRain;
using OldSchoolRain.Survivors.Adventurer;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

var plugins = new List<Type> { typeof(OldSchoolRainPlugin) };
if (args.Contains("--scepter")) plugins.Add(typeof(AncientScepter.AncientScepterMain));
if (args.Contains("--options")) plugins.Add(typeof(RiskOfOptions.RiskOfOptionsPlugin));
Chainloader.Start(Path.Combine(Path.GetTempPath(), "OldSchoolRainExample", "BepInEx"), plugins.ToArray());
ContentManager.LoadContent();

Run run = Run.Begin();
CharacterBody player = run.SpawnPlayer("OSRSAdventurerBody", Vector3.zero);
CharacterBody enemy = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 2f));
Console.WriteLine($"run: {player.name} and {enemy.name} ({enemy.healthComponent.health:0} health) 2 m ahead");

StateLog.onStateEntered += (machine, state) => { if (machine.gameObject == player.gameObject) Console.WriteLine($"state {machine.customName}: {state.GetType().Name}"); };
GlobalEventManager.onServerDamageDealt += report => Console.WriteLine($"damage {report.damageDealt:0.#} to {report.victim.name} ({report.victim.health:0.#} left)");
AkSoundEngine.onPosted += (sound, source) => Console.WriteLine("sound " + sound);
var keys = new Dictionary<char, KeyCode> { ['1'] = KeyCode.Mouse0, ['2'] = KeyCode.Mouse1, ['3'] = KeyCode.LeftShift, ['4'] = KeyCode.R, ['e'] = AdventurerConfig.HeadbangKey.MainKey };
var buffs = new HashSet<string>();
int chatShown = 0;

string line;
while ((line = Console.ReadLine()) != null)
{
    Input.held.Clear();
    foreach (char c in line) if (keys.TryGetValue(c, out KeyCode key)) Input.held.Add(key);
    Engine.Step();
    var now = new HashSet<string>(player ? BuffCatalog.buffDefs.Where(b => player.HasBuff(b)).Select(b => b.name) : new string[0]);
    foreach (string gained in now.Except(buffs)) Console.WriteLine("buff + " + gained);
    foreach (string lost in buffs.Except(now)) Console.WriteLine("buff - " + lost);
    buffs = now;
    for (; chatShown < Chat.readOnlyLog.Count; chatShown++) Console.WriteLine("chat " + Chat.readOnlyLog[chatShown]);
}
