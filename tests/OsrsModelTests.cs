// [osrs-model]: the OSRS model on the body and the lobby display, its actions, weapon tip and god cape,
// and the template model kept when the model file is missing or unreadable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using UnityEngine;
using Xunit;
using Osrs = OldSchoolRain.Survivors.Adventurer.Components.AdventurerOsrsModel;

namespace OldSchoolRain.Tests
{
    public class OsrsModelTests
    {
        /// <summary>
        /// Searches anywhere under the body's model transform, so the component is found whether it
        /// sits on the model root or on a child of it.
        /// </summary>
        static Osrs Model(CharacterBody body) => body.modelLocator.modelTransform.GetComponentInChildren<Osrs>();
        /// <summary>
        /// Unity's Mesh.vertices returns a fresh array, so a snapshot taken before an action keeps
        /// the rest pose while the mesh is posed later.
        /// </summary>
        static Vector3[] Points(Osrs osrs) => osrs.GetComponent<MeshFilter>().sharedMesh.vertices;
        /// <summary>
        /// Returns the largest distance any vertex has moved from the snapshot, pairing vertices by
        /// index. For example, if one vertex moved 0.2 and the others stayed put, the result is
        /// 0.2.
        /// </summary>
        static float Moved(Vector3[] rest, Osrs osrs) => rest.Zip(Points(osrs), (a, b) => (a - b).magnitude).Max();

        [Fact]
        public void SetupPrefabPutsTheOsrsModelInPlaceOfTheTemplatesOnTheBodyAndTheDisplay()
        {
            Game.Load();
            GameObject body = BodyCatalog.FindBodyPrefab(Game.Adventurer);
            // Runs the same checks on the body prefab's model and on the lobby display prefab,
            // because both must carry the same setup.
            foreach (Transform model in new[] { body.GetComponent<ModelLocator>().modelTransform, SurvivorCatalog.FindSurvivorDefFromBody(body).displayPrefab.transform })
            {
                Transform osrs = model.Find("OsrsModel");
                Assert.True(osrs.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                Assert.NotNull(osrs.GetComponent<AdventurerPrayerGlow>());
                Assert.NotNull(osrs.Find(AdventurerOsrsTranslucent.childName).GetComponent<MeshFilter>());
                // The ChildLocator's "Head" entry must resolve to an OSRS bone, so anything found
                // through it follows the OSRS skeleton rather than the template's head.
                Transform head = model.GetComponent<ChildLocator>().FindChild("Head");
                Assert.Equal("OsrsBone_Head", head.name);
                Assert.True(model.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("OsrsBone_")) > 1);
                // The OSRS mesh renderer must be the only base renderer the CharacterModel
                // manages.
                Assert.Equal(new Renderer[] { osrs.GetComponent<MeshRenderer>() }, model.GetComponent<CharacterModel>().baseRendererInfos.Select(i => i.renderer));
                // The template objects are kept in the hierarchy with their renderers disabled.
                Assert.All(new[] { "Model", "SwordModel", "GunModel" }, name => Assert.False(model.Find(name).GetComponent<Renderer>().enabled));
            }
        }

        [Fact]
        public void PlayActionPosesTheMeshAndEndsWithTheFittedDuration()
        {
            CharacterBody body = Game.Begin().Player();
            Osrs osrs = Model(body);
            Vector3[] rest = Points(osrs);
            // An unknown sequence name is reported with -1 rather than a positive action id.
            Assert.Equal(-1, Osrs.PlayAction(body.modelLocator.modelTransform, "no_such_sequence", 1.2f));

            Assert.True(Osrs.PlayAction(body.modelLocator.modelTransform, "slash", 1.2f, Osrs.Weapon.AbyssalWhip) > 0);
            Game.Seconds(0.4f);
            Assert.True(Moved(rest, osrs) > 0.1f);
            // While the whip action runs, the shown loadout switches to the whip. When the action
            // ends it returns to the default scimitar loadout.
            Assert.Equal("default_abyssalwhip", osrs.OsrsMesh.loadout.name);
            // The 1.8 s sequence fitted to 1.2 s: still running at 1.1 s, over by 1.3 s.
            Game.Seconds(0.7f);
            Assert.Equal("default_abyssalwhip", osrs.OsrsMesh.loadout.name);
            // 0.4 + 0.7 + 0.2 = 1.3 s has passed, which is beyond the 1.2 s fitted duration.
            Game.Seconds(0.2f);
            Assert.Equal("default_dragonscimitar", osrs.OsrsMesh.loadout.name);
            // Once the action is over, every vertex is back within 0.01 of its rest position.
            Assert.True(Moved(rest, osrs) < 0.01f);
        }

        [Fact]
        public void StopActionEndsOnlyTheLoopedActionItStarted()
        {
            CharacterBody body = Game.Begin().Player();
            Transform model = body.modelLocator.modelTransform;
            Osrs osrs = Model(body);
            Vector3[] rest = Points(osrs);
            // No duration is given here, so this action runs at the sequence's own length.
            int first = Osrs.PlayAction(model, "whip");
            // This call passes looping as true, and its returned id is what StopAction needs to
            // end it.
            int looped = Osrs.PlayAction(model, "whip", 0f, null, 0f, true);
            // Stopping the first id must leave the looped action running.
            Osrs.StopAction(model, first);
            // 2.1 s: past the sequence's own 1.8 s, the loop is mid-swing again.
            Game.Seconds(2.1f);
            Assert.True(Moved(rest, osrs) > 0.1f);
            Osrs.StopAction(model, looped);
            // A single step after stopping the loop is enough for the mesh to return to rest.
            Engine.Step();
            Assert.True(Moved(rest, osrs) < 0.01f);
        }

        [Theory]
        [InlineData("slash", 1.2f, 0.9f, 0.6f, 1.2f)]
        [InlineData("slash", 0.6f, 0.9f, 0.3f, 0.6f)]
        [InlineData("slash", 0f, 0.9f, 0.9f, 1.8f)]
        [InlineData("no_such_sequence", 1.2f, 0.9f, 0.9f, 1.2f)]
        public void ActionTimeAndEndMapTheSequenceOntoTheDuration(string sequence, float duration, float animTime, float time, float end)
        {
            Game.Load();
            Assert.Equal(time, Osrs.ActionTime(sequence, animTime, duration), 4);
            Assert.Equal(end, Osrs.ActionEnd(sequence, duration), 4);
        }

        [Fact]
        public void TheWeaponTipFollowsTheHeldWeaponAndTheBody()
        {
            CharacterBody body = Game.Begin().Player();
            Transform model = body.modelLocator.modelTransform;
            Osrs osrs = Model(body);
            // The call succeeds at rest and yields a point in world space.
            Assert.True(Osrs.TryGetWeaponTip(model, Vector3.zero, out Vector3 rest));
            // The tip is a point of the posed mesh.
            Assert.Contains(Points(osrs), p => (osrs.transform.TransformPoint(p) - rest).magnitude < 1e-3f);

            Osrs.PlayAction(model, "slash", 1.2f);
            Game.Seconds(0.4f);
            // Mid-swing the tip has moved more than 0.1, yet it is still exactly a vertex of the
            // posed mesh.
            Osrs.TryGetWeaponTip(model, Vector3.zero, out Vector3 swung);
            Assert.True((swung - rest).magnitude > 0.1f);
            Assert.Contains(Points(osrs), p => (osrs.transform.TransformPoint(p) - swung).magnitude < 1e-3f);

            // After a further second the 1.2 s slash is over, so the weapon is back in its rest
            // pose.
            Game.Seconds(1f);
            body.transform.position += new Vector3(3f, 0f, 0f);
            Engine.Step();
            Osrs.TryGetWeaponTip(model, Vector3.zero, out Vector3 moved);
            // Exact equality: one step after the body moves 3 along x, the tip has moved by
            // exactly the same amount.
            Assert.Equal(rest + new Vector3(3f, 0f, 0f), moved);
        }

        [Fact]
        public void TheGodCapeChoiceChangesTheLoadoutWhileAuguryIsActive()
        {
            Run run = Game.Begin();
            var loadout = new Loadout();
            // The skin index is set for the Adventurer body before the player spawns.
            loadout.bodyLoadoutManager.SetSkinIndex(BodyCatalog.FindBodyIndex(Game.Adventurer), 1);
            CharacterBody body = run.Player(default, loadout);
            Osrs osrs = Model(body);
            try
            {
                // Melee, ranged, magic; then the magic prayer, Augury.
                Game.Hold(0.1f, KeyCode.LeftShift);
                Game.Hold(0.1f, KeyCode.LeftShift);
                // Before Augury the magic loadout carries the imbued variant.
                Assert.Equal("one_defence_kodaiwand_imbued_saradomin", osrs.OsrsMesh.loadout.name);
                Game.Hold(0.1f, KeyCode.R);
                Assert.True(body.HasBuff(AdventurerBuffs.auguryBuff));
                // While the Augury buff is active, the loadout switches to the deadman variant.
                Assert.Equal("one_defence_kodaiwand_deadman_saradomin", osrs.OsrsMesh.loadout.name);
                AdventurerConfig.godCape.Value = AdventurerConfig.GodCape.Zamorak;
                // The changed config value is picked up within a single step.
                Engine.Step();
                Assert.Equal("one_defence_kodaiwand_deadman_zamorak", osrs.OsrsMesh.loadout.name);
            }
            finally { AdventurerConfig.godCape.Value = AdventurerConfig.GodCape.Saradomin; }
        }

        // The mod and the engine in a load context of their own, read from a folder whose model file is
        // missing or unreadable: a process of its own, in effect, as the model loads once per process.
        class Apart : AssemblyLoadContext
        {
            readonly string folder;
            /// <summary>
            /// Passing true makes the context collectible, which the test relies on when it calls
            /// Unload at the end.
            /// </summary>
            public Apart(string folder) : base(true) { this.folder = folder; }
            /// <summary>
            /// Resolves each dependency by name from the copied folder. Returning null lets the
            /// default context resolve assemblies that the folder does not hold.
            /// </summary>
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        [Theory]
        [InlineData(false, "Warning: modelo do OSRS nao encontrado")]
        [InlineData(true, "Error: erro lendo")]
        public void WithoutModelDataTheTemplateModelStays(bool unreadable, string logged)
        {
            string bin = Path.GetDirectoryName(typeof(OldSchoolRainPlugin).Assembly.Location);
            string folder = Directory.CreateTempSubdirectory("OldSchoolRainTests-nodata-").FullName;
            // Copies everything the mod loads except the adventurer.osrs model file, which gives
            // the missing-file case.
            foreach (string file in new[] { "OldSchoolRain.dll", "Stubs.dll", "myassetbundle", "OsrsData/spotanims.osrs" }.Concat(
                Directory.GetFiles(Path.Combine(bin, "OsrsData", "sprites")).Select(f => Path.GetRelativePath(bin, f))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            }
            // In the unreadable case, the model file exists but holds plain text.
            if (unreadable) File.WriteAllText(Path.Combine(folder, "OsrsData", "adventurer.osrs"), "not a model");

            var apart = new Apart(folder);
            Assembly engine = apart.LoadFromAssemblyPath(Path.Combine(folder, "Stubs.dll"));
            Assembly mod = apart.LoadFromAssemblyPath(Path.Combine(folder, "OldSchoolRain.dll"));
            var log = new List<string>();
            // A static event, hence the null target. Each line is stored as "level: text" so it
            // can be matched against the theory's expected prefix.
            engine.GetType("BepInEx.Logging.ManualLogSource").GetEvent("onLog").AddEventHandler(null, (Action<string, string>)((level, line) => log.Add(level + ": " + line)));
            engine.GetType("BepInEx.Bootstrap.Chainloader").GetMethod("Start").Invoke(null, new object[] { Path.Combine(folder, "BepInEx"), new[] { mod.GetType("OldSchoolRain.OldSchoolRainPlugin") } });
            // Loading content fills the catalogs that the lookups below read from.
            engine.GetType("RoR2.ContentManagement.ContentManager").GetMethod("LoadContent").Invoke(null, null);
            // Types in this context differ from the test's own compiled-in types, so calls go
            // through reflection and overloads are picked by the runtime types of the arguments.
            dynamic Call(string type, string method, params object[] args) => engine.GetType(type).GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);

            dynamic body = Call("RoR2.BodyCatalog", "FindBodyPrefab", Game.Adventurer);
            // The cast to object keeps the local function call statically bound instead of
            // dispatching it through dynamic.
            dynamic display = Call("RoR2.SurvivorCatalog", "FindSurvivorDefFromBody", (object)body).displayPrefab;
            Assert.Contains(log, line => line.StartsWith(logged));
            foreach (dynamic model in new[] { body.GetComponent(engine.GetType("RoR2.ModelLocator")).modelTransform, display.transform })
            {
                Assert.Null(model.Find("OsrsModel"));
                var renderers = new List<string>();
                foreach (dynamic info in model.GetComponent(engine.GetType("RoR2.CharacterModel")).baseRendererInfos)
                {
                    Assert.True(info.renderer.enabled);
                    renderers.Add((string)info.renderer.name);
                }
                // Without model data the template renderers stay enabled, in this order, and no
                // OsrsModel child is added.
                Assert.Equal(new[] { "SwordModel", "GunModel", "Model" }, renderers);
            }
            // Unloading the collectible context releases the mod and engine copies loaded for this
            // test.
            apart.Unload();
        }
    }
}
