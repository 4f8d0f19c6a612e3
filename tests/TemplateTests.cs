/*
 * Checks what the plug-in leaves in the game's catalogs, language tables, config file and model
 * once `Game.Load` has run. Each test calls `Game.Load`, which loads only once per process, so
 * every test here reads the same shared loaded state and none of them starts a run or steps time.
 * Several assertions compare ordered sequences: the order of components and skill variants
 * matters, not just which ones are present.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class TemplateTests
    {
        [Fact]
        public void ThePlugInHandsTheAdventurerToTheGame()
        {
            Game.Load();
            GameObject body = BodyCatalog.FindBodyPrefab(Game.Adventurer);
            Assert.NotNull(body);
            // The order is the order of the components on the prefab.
            Assert.Equal(new[] { "Body", "Weapon", "Aux" }, body.GetComponents<EntityStateMachine>().Select(m => m.customName));
            // The order matters: `Choose` in the support code uses a row's index among these
            // components as the slot number passed to `SetSkillVariant`.
            Assert.Equal(new[] { "Primary", "Secondary", "Utility", "Special", "MeleeWeapon", "MeleeSpec", "RangedWeapon", "RangedSpec", "MagicWeapon", "MagicSpec" },
                body.GetComponents<GenericSkill>().Select(s => s.skillName));
            Assert.Contains(SurvivorCatalog.survivorDefs, s => s.bodyPrefab == body);
            Assert.NotNull(MasterCatalog.FindMasterPrefab("OSRSAdventurerMonsterMaster"));
            Assert.Contains(SkillCatalog.skillDefs, s => s.skillName == "AdventurerQuickPrayers");
        }

        [Fact]
        public void TheCatalogsHoldTheModsOwnContentAndTheRowsInOrder()
        {
            Game.Load();
            // `Single` fails if the mod's identifier matches no loaded pack or more than one.
            ContentPack mod = ContentManager.loadedContentPacks.Single(p => p.identifier == OldSchoolRainPlugin.MODUID);
            // Counts catalog entries that belong to the mod's pack, so the game's own content is
            // left out.
            static int Mine<T>(IEnumerable<T> catalog, IEnumerable<T> pack) => catalog.Count(pack.Contains);
            Assert.Equal(31, Mine(EntityStateCatalog.stateTypes, mod.entityStateTypes));
            Assert.Contains(typeof(QuickPrayers), EntityStateCatalog.stateTypes);
            Assert.Equal(31, Mine(SkillCatalog.skillDefs, mod.skillDefs));
            Assert.Equal(16, Mine(BuffCatalog.buffDefs, mod.buffDefs));
            Assert.Equal(17, Mine(ProjectileCatalog.projectilePrefabs, mod.projectilePrefabs));
            Assert.Equal(34, Mine(EffectCatalog.effectDefs, mod.effectDefs));
            // Every effect the pack adds must have an `EffectComponent` on its prefab.
            Assert.All(mod.effectDefs, e => Assert.NotNull(e.prefab.GetComponent<EffectComponent>()));
            // Read in catalog order and compared as a sequence, so the order of registration is
            // checked too.
            Assert.Equal(new[] { "OsrsVenatorBounce1", "OsrsVenatorBounce2", "OsrsBarrageHit", "OsrsBloodBarrageHit", "OsrsShadowBarrageHit", "OsrsSmokeBarrageHit" },
                NetworkSoundEventCatalog.defs.Where(mod.networkSoundEventDefs.Contains).Select(d => d.eventName));

            // `ToDictionary` throws if two slots share a name, which also checks that the row
            // names are unique.
            var rows = BodyCatalog.FindBodyPrefab(Game.Adventurer).GetComponents<GenericSkill>().ToDictionary(s => s.skillName, s => s.skillFamily.variants.Select(v => v.skillDef.skillName));
            // Each list is in variant index order, and index 0 is the default the loadout starts
            // with.
            Assert.Equal(new[] { "AdventurerSlash", "AdventurerWhip", "AdventurerMaul", "AdventurerColossalBlade" }, rows["MeleeWeapon"]);
            Assert.Equal(new[] { "AdventurerSpecDragonClaws", "AdventurerSpecArmadylGodsword", "AdventurerSpecDragonDagger" }, rows["MeleeSpec"]);
            Assert.Equal(new[] { "AdventurerArrow", "AdventurerToxicBlowpipe", "AdventurerArmadylCrossbow", "AdventurerChinchompa" }, rows["RangedWeapon"]);
            Assert.Equal(new[] { "AdventurerSpecVenatorBow", "AdventurerSpecDarkBow", "AdventurerSpecHeavyBallista" }, rows["RangedSpec"]);
            Assert.Equal(new[] { "AdventurerFireBolt", "AdventurerEarthSurge", "AdventurerWaterSurge", "AdventurerWindSurge", "AdventurerSanguinestiStaff", "AdventurerTumekensShadow" }, rows["MagicWeapon"]);
            Assert.Equal(new[] { "AdventurerSpecIceBarrage", "AdventurerSpecBloodBarrage", "AdventurerSpecShadowBarrage", "AdventurerSpecSmokeBarrage",
                "AdventurerSpecVolatileNightmareStaff", "AdventurerSpecToxicStaffOfTheDead" }, rows["MagicSpec"]);
        }

        [Fact]
        public void TheBodysNameReadsInEnglishAndPortuguese()
        {
            Game.Load();
            string token = BodyCatalog.FindBodyPrefab(Game.Adventurer).GetComponent<CharacterBody>().baseNameToken;
            // The token comes from the prefab's `CharacterBody`, and both language lookups resolve
            // it.
            Assert.Equal("GARMEVIO_ADVENTURER_NAME", token);
            Assert.Equal("Adventurer", RoR2.Language.GetString(token, "en"));
            Assert.Equal("Aventureiro", RoR2.Language.GetString(token, "pt-BR"));
        }

        [Fact]
        public void TheConfigFileAndTheOptionsMenuHoldTheElevenEntriesWithTheirDefaults()
        {
            Game.Load();
            // Each entry: "# Default value: X", then its "Key = value" line, under its [Section].
            var defaults = new Dictionary<string, string>();
            // `value` holds a pending default until the next `Key = value` line claims it.
            string section = null, value = null;
            foreach (string line in File.ReadAllLines(Path.Combine(Game.Root, "config", OldSchoolRainPlugin.MODUID + ".cfg")))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (line.StartsWith("# Default value: ")) value = line.Substring(17);
                else if (value != null && line.Contains(" = ")) { defaults[section + "/" + line.Substring(0, line.IndexOf(" = "))] = value; value = null; }
            }
            var expected = new Dictionary<string, string>
            {
                ["Visual/Item displays"] = "false", ["Visual/Prayer glow"] = "1", ["Visual/Prayer light"] = "1", ["Visual/Special attack bar"] = "true",
                ["Visual/God cape"] = "Saradomin", ["Visual/God cape mode"] = "ImbuedThenDeadman", ["Visual/Cape motion"] = "SimpleSwing",
                ["Visual/Hitsplats"] = "true", ["Visual/Damage taken sound"] = "true", ["Emotes/Headbang"] = "Keypad1", ["Debug/Measure item displays"] = "false",
            };
            // Both sides are sorted, so the file must hold exactly these eleven entries with these
            // defaults, in any order.
            Assert.Equal(expected.OrderBy(p => p.Key), defaults.OrderBy(p => p.Key));
            // The options menu must list the same eleven Section/Key pairs, no more and no fewer.
            Assert.Equal(expected.Keys.OrderBy(k => k), RiskOfOptions.ModSettingsManager.options.Select(o => o.entry.Definition.Section + "/" + o.entry.Definition.Key).OrderBy(k => k));
        }

        [Fact]
        public void TheSwordAndWhipHitboxGroupsAreOnTheModel()
        {
            Game.Load();
            Transform model = BodyCatalog.FindBodyPrefab(Game.Adventurer).GetComponent<ModelLocator>().modelTransform;
            // `Single` requires each group to hold exactly one hitbox.
            var groups = model.GetComponents<HitBoxGroup>().ToDictionary(g => g.groupName, g => g.hitBoxes.Single().transform);
            Transform sword = groups["SwordGroup"], whip = groups["WhipGroup"];
            Assert.Equal(("SwordHitbox", "WhipHitbox"), (sword.name, whip.name));
            // The whip reaches twice as far, in a strip 35% as wide.
            float Far(Transform box) => model.InverseTransformPoint(box.TransformPoint(new Vector3(0f, 0f, 0.5f))).z;
            Assert.Equal(2f * Far(sword), Far(whip), 3);
            // Width is compared through the world scale on x, so the whip strip is checked at 0.35
            // of the sword's width.
            Assert.Equal(0.35f * sword.lossyScale.x, whip.lossyScale.x, 3);
        }
    }
}
