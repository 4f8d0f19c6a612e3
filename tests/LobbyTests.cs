// The lobby mannequin (AdventurerLobbyLoadout on the display prefab), the skins and god capes of the OSRS
// model, the Commando's item rules on the OSRS bones and the item-fit probe.
using System;
using System.IO;
using System.Linq;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    /// <summary>
    /// Drives a lobby mannequin slot, or a body in a run, and checks what reaches the OSRS model
    /// through the held mesh's loadout name, the weapon tip, active spotanims and posted sounds;
    /// tests that change a config value restore it in a finally block, so later tests start from
    /// the same setting.
    /// </summary>
    public class LobbyTests
    {
        /// <summary>
        /// Body index of the Adventurer, the key under which Skin stores a skin in a loadout.
        /// </summary>
        static BodyIndex Index => BodyCatalog.FindBodyIndex(Game.Adventurer);

        /// A lobby slot for a new network user (holding the loadout, if given) showing the Adventurer.
        static (SurvivorMannequinSlotController slot, NetworkUser user) Mannequin(Loadout loadout = null)
        {
            // The loadout goes on the user before Show, so the display's first read already sees
            // it as its starting state; callers get the slot two steps after Show.
            Game.Begin();
            NetworkUser user = new GameObject("User").AddComponent<NetworkUser>();
            if (loadout != null) user.SetLoadout(loadout);
            var slot = new GameObject("Slot").AddComponent<SurvivorMannequinSlotController>();
            slot.networkUser = user;
            // Picks the survivor whose body prefab is the Adventurer's; First throws if no such
            // survivor is registered.
            slot.Show(SurvivorCatalog.survivorDefs.First(s => s.bodyPrefab == BodyCatalog.FindBodyPrefab(Game.Adventurer)));
            Engine.Step(2);
            return (slot, user);
        }

        /// <summary>
        /// Writes the skin index into the loadout passed in and returns that same instance, so it
        /// chains with Choose, as in Skin(new Loadout(), 1).Choose(...).
        /// </summary>
        static Loadout Skin(Loadout loadout, uint skin) { loadout.bodyLoadoutManager.SetSkinIndex(Index, skin); return loadout; }
        /// <summary>
        /// Name of the loadout on the first OSRS model's mesh under root, which carries skin,
        /// weapon and cape, e.g. "one_defence_sanguinestistaff_imbued_saradomin".
        /// </summary>
        static string Held(Component root) => root.GetComponentInChildren<AdventurerOsrsModel>().OsrsMesh.loadout.name;
        /// <summary>
        /// The success flag of TryGetWeaponTip is dropped; tests only compare two tips from the
        /// same root, looking for a move of over 0.05 during a swing and a return to within 0.01 at
        /// rest.
        /// </summary>
        static Vector3 Tip(Component root) { AdventurerOsrsModel.TryGetWeaponTip(root.transform, Vector3.zero, out Vector3 tip); return tip; }
        /// <summary>
        /// Without the true argument, GetComponentsInChildren skips inactive spotanims, unlike the
        /// check in the hiding test.
        /// </summary>
        static string[] Spotanims(Component root) => root.GetComponentsInChildren<AdventurerSpotanim>().Select(s => s.spotanimName).ToArray();

        [Fact]
        public void TheWhipInTheMeleeRowIsHeldAndPlaysWhipWithItsSound()
        {
            var (slot, user) = Mannequin();
            Assert.Equal("default_dragonscimitar", Held(slot));
            Vector3 rest = Tip(slot);
            // Changing the melee row after the first read is what starts the preview swing.
            user.SetLoadout(new Loadout().Choose("MeleeWeapon", "AdventurerWhip"));
            // At 0.3 s the whip is already held but its sound is not yet posted; by 0.9 s it is
            // posted and the tip has moved, and after 2.4 s in all the tip is back at rest with
            // the whip still held.
            Game.Seconds(0.3f);
            Assert.Equal("default_abyssalwhip", Held(slot));
            Assert.False(Game.Posted("OsrsWhipAttack"));
            Game.Seconds(0.6f);
            Assert.True(Game.Posted("OsrsWhipAttack"));
            Assert.True(Vector3.Distance(Tip(slot), rest) > 0.05f);
            Game.Seconds(1.5f);
            Assert.True(Vector3.Distance(Tip(slot), rest) < 0.01f);
            Assert.Equal("default_abyssalwhip", Held(slot));
        }

        [Fact]
        public void ASpecRowPlaysItsSpecWithItsCuesThenShowsThatStylesWeapon()
        {
            var (slot, user) = Mannequin();
            user.SetLoadout(new Loadout().Choose("RangedSpec", "AdventurerSpecDarkBow"));
            // A spec row shows its weapon and cast spotanim within two steps, posts its fire and
            // head cues by 0.5 s, and by 2 s has switched to the ranged style's weapon, here the
            // magic shortbow.
            Engine.Step(2);
            Assert.Equal("default_darkbow", Held(slot));
            Assert.Equal(new[] { "dark_bow_cast" }, Spotanims(slot));
            Assert.False(Game.Posted("OsrsDarkBowFire"));
            Game.Seconds(0.5f);
            Assert.True(Game.Posted("OsrsDarkBowFire") && Game.Posted("OsrsDarkBowHead"));
            Game.Seconds(1.5f);
            Assert.Equal("default_magicshortbow", Held(slot));
        }

        [Fact]
        public void TheFirstReadShowsTheChosenMeleeWeaponAndPlaysNothing()
        {
            // The row is already chosen when the slot first reads the loadout, so it counts as the
            // baseline: the whip is held, but no sound, spotanim or swing follows within 0.9 s.
            var (slot, _) = Mannequin(new Loadout().Choose("MeleeWeapon", "AdventurerWhip"));
            Vector3 rest = Tip(slot);
            Game.Seconds(0.9f);
            Assert.Equal("default_abyssalwhip", Held(slot));
            Assert.Empty(AkSoundEngine.posted);
            Assert.Empty(Spotanims(slot));
            Assert.True(Vector3.Distance(Tip(slot), rest) < 0.01f);
        }

        [Fact]
        public void OnlyTheFirstChangedRowActsAndTheOthersJoinTheBaseline()
        {
            var (slot, user) = Mannequin();
            // Two rows change in one update: only the melee row, the first, plays its preview,
            // while the dark bow posts nothing and shows no spotanim.
            Loadout both = new Loadout().Choose("MeleeWeapon", "AdventurerWhip").Choose("RangedSpec", "AdventurerSpecDarkBow");
            user.SetLoadout(both);
            Game.Seconds(0.9f);
            Assert.True(Game.Posted("OsrsWhipAttack"));
            Assert.False(Game.Posted("OsrsDarkBowFire"));
            Assert.Empty(Spotanims(slot));
            // Clearing the posted sounds isolates the second update; setting the same loadout
            // again changes no row, so nothing plays.
            AkSoundEngine.posted.Clear();
            user.SetLoadout(both);
            Game.Seconds(0.9f);
            Assert.Empty(AkSoundEngine.posted);
        }

        [Fact]
        public void HidingTheMannequinDropsItsCuesAndSpotanim()
        {
            var (slot, user) = Mannequin();
            user.SetLoadout(new Loadout().Choose("RangedSpec", "AdventurerSpecDarkBow"));
            Engine.Step(2);
            Assert.Single(Spotanims(slot));
            // Deactivating the mannequin mid-spec removes its spotanims, inactive ones included,
            // and after reactivation the pending fire cue is not posted within a second.
            slot.mannequinInstance.SetActive(false);
            Engine.Step(1);
            Assert.Empty(slot.GetComponentsInChildren<AdventurerSpotanim>(true));
            slot.mannequinInstance.SetActive(true);
            Game.Seconds(1f);
            Assert.False(Game.Posted("OsrsDarkBowFire"));
        }

        [Theory]
        [InlineData(0u, "default_")]
        [InlineData(1u, "one_defence_")]
        public void TheLoadoutsSkinDressesTheBodyAndTheDisplay(uint skin, string prefix)
        {
            // Skin 0 gives the "default_" meshes and skin 1 the "one_defence_" ones; the same skin
            // index must dress both the lobby display and a body spawned in a run.
            var (slot, _) = Mannequin(Skin(new Loadout(), skin));
            Assert.Equal(prefix + "dragonscimitar", Held(slot));
            CharacterBody body = Game.Begin().Player(default, Skin(new Loadout(), skin));
            Assert.Equal(prefix + "dragonscimitar", Held(body.modelLocator.modelTransform));
        }

        [Fact]
        public void OneDefenceMagicWeaponsWearTheGodCapeOfTheConfig()
        {
            var (slot, user) = Mannequin(Skin(new Loadout(), 1));
            // On skin 1 a magic weapon's name ends in the god cape, Saradomin with the value
            // restored in finally; switching the config to Zamorak reaches the display within two
            // steps, with no loadout change.
            user.SetLoadout(Skin(new Loadout(), 1).Choose("MagicWeapon", "AdventurerSanguinestiStaff"));
            Engine.Step(2);
            Assert.Equal("one_defence_sanguinestistaff_imbued_saradomin", Held(slot));
            try
            {
                AdventurerConfig.godCape.Value = AdventurerConfig.GodCape.Zamorak;
                Engine.Step(2);
                Assert.Equal("one_defence_sanguinestistaff_imbued_zamorak", Held(slot));
            }
            finally { AdventurerConfig.godCape.Value = AdventurerConfig.GodCape.Saradomin; }
        }

        /// <summary>
        /// Augury moves each mode one variant on: ImbuedThenDeadman gives imbued without it and
        /// deadman with it, while GodThenImbued gives god and then imbued.
        /// </summary>
        [Theory]
        [InlineData(AdventurerConfig.GodCapeMode.ImbuedThenDeadman, false, "imbued")]
        [InlineData(AdventurerConfig.GodCapeMode.ImbuedThenDeadman, true, "deadman")]
        [InlineData(AdventurerConfig.GodCapeMode.GodThenImbued, false, "god")]
        [InlineData(AdventurerConfig.GodCapeMode.GodThenImbued, true, "imbued")]
        public void AuguryMovesTheGodCapeAlongTheConfiguredMode(AdventurerConfig.GodCapeMode mode, bool augury, string variant)
        {
            Game.Load();
            AdventurerConfig.godCapeMode.Value = mode;
            try
            {
                CharacterBody body = Game.Begin().Player(default, Skin(new Loadout(), 1));
                // Switching the body to magic makes it hold the kodai wand, whose name carries the
                // cape variant.
                body.GetComponent<AdventurerStyleController>().SetStyle(CombatStyle.Magic, true);
                if (augury) body.AddBuff(AdventurerBuffs.auguryBuff);
                Engine.Step(2);
                Assert.Equal("one_defence_kodaiwand_" + variant + "_saradomin", Held(body.modelLocator.modelTransform));
            }
            finally { AdventurerConfig.godCapeMode.Value = AdventurerConfig.GodCapeMode.ImbuedThenDeadman; }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ItemDisplaysSitOnTheOsrsBonesOnlyWhenTheConfigSaysSo(bool on)
        {
            Game.Load();
            AdventurerConfig.itemDisplays.Value = on;
            try
            {
                CharacterBody body = Game.Begin().Player();
                // Syringe and Hoof are given so that each lands on a different OSRS bone.
                foreach (string item in new[] { "Syringe", "Hoof" }) body.master.inventory.GiveItem(ItemCatalog.itemDefs.First(i => i.name == item));
                Engine.Step(2);
                // Keyed by display name, so two displays with the same name would make
                // ToDictionary throw.
                var shown = body.GetComponentsInChildren<ItemDisplay>().ToDictionary(d => d.name, d => d.transform);
                // With the config off there is no active ItemDisplay under the body at all.
                if (!on) { Assert.Empty(shown); return; }
                Assert.Equal("OsrsBone_Chest", shown["DisplaySyringe(Clone)"].parent.name);
                Assert.Equal("OsrsBone_CalfR", shown["DisplayHoof(Clone)"].parent.name);
                // The measured fit of Hoof/0 on CalfR: offset added, scale times 1.4167; the Syringe has none.
                Assert.Equal(0.2f, shown["DisplaySyringe(Clone)"].localScale.x, 4);
                // Expected Hoof scale is 0.2 × 1.4167 ≈ 0.2833, against the Syringe's unscaled
                // 0.2.
                Assert.Equal(0.2f * 1.4167f, shown["DisplayHoof(Clone)"].localScale.x, 4);
                Assert.Equal(0.1153f, shown["DisplayHoof(Clone)"].localPosition.y, 4);
            }
            finally { AdventurerConfig.itemDisplays.Value = false; }
        }

        [Fact]
        public void MeasuringWritesTheItemFitFileOnceAndTurnsItselfOff()
        {
            Game.Load();
            // The probe writes into the BepInEx root; deleting the file first means only this
            // run's output is read.
            string file = Path.Combine(BepInEx.Paths.BepInExRootPath, "OldSchoolRain_itemfit.txt");
            File.Delete(file);
            AdventurerConfig.measureItems.Value = true;
            try
            {
                // Item displays stay off (the default): the probe took the rules before they were dropped.
                // Of two Adventurers only one measures.
                int before = Game.log.Count(l => l.Contains("itens medidos"));
                Run run = Game.Begin();
                run.Player();
                run.Player(new Vector3(5f, 0f, 0f));
                Game.Seconds(8f);
                Assert.Equal(before + 1, Game.log.Count(l => l.Contains("itens medidos")));
                // The probe switches its own config entry off once it has written the file.
                Assert.False(AdventurerConfig.measureItems.Value);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal("# OldSchoolRain itemfit 1", lines[0]);
                // Third field of each RULE line, in file order.
                Assert.Equal(new[] { "Syringe", "Hoof", "CritGlasses" }, lines.Where(l => l.StartsWith("RULE ")).Select(l => l.Split(' ')[2]));
                // Second field of each BODY line: three Adventurer weapon subjects, then the
                // Commando.
                Assert.Equal(new[] { "adventurer_DragonScimitar", "adventurer_MagicShortbow", "adventurer_KodaiWand", "commando" },
                    lines.Where(l => l.StartsWith("BODY ")).Select(l => l.Split(' ')[1]));
                foreach (string subject in new[] { "adventurer_KodaiWand", "commando" })
                {
                    Assert.Contains(lines, l => l.StartsWith("BONE " + subject + " Chest "));
                    // One ITEM line per rule for each subject, three in all.
                    Assert.Equal(3, lines.Count(l => l.StartsWith("ITEM " + subject + " ")));
                }
                Assert.Contains(lines, l => l.StartsWith("T "));
                // Every ITEM line is paired with one P line.
                Assert.Equal(lines.Count(l => l.StartsWith("ITEM ")), lines.Count(l => l.StartsWith("P ")));
                // Off now: the next Adventurer measures nothing.
                File.Delete(file);
                // A fresh run after the probe has turned itself off must write no file within 8 s.
                Game.Begin().Player();
                Game.Seconds(8f);
                Assert.False(File.Exists(file));
            }
            finally { AdventurerConfig.measureItems.Value = false; }
        }
    }
}
