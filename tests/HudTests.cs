/*
 * These tests drive the Adventurer's HUD and feedback features through a simulated run: the
 * special attack bar on the secondary icon, hitsplats that take the place of the game's damage
 * numbers, the hurt sound, buff tooltips, a chat line, the level-up, teleport and prayer effects,
 * and the Headbang emote. Most tests start a run with Game.Begin and spawn the bodies they need.
 * They then act through held keys, direct TakeDamage calls or Game.Seconds, and read the result
 * back from HUD objects, posted sound names or the chat log. The helpers find UI pieces by their
 * child names, so renaming those objects breaks the lookups. Any config entry a test turns off is
 * set back to true in a finally block, so it does not carry into later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using EntityStates;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class HudTests
    {
        /// <summary>
        /// Single throws unless exactly one HUD exists, so a run must be started before any of
        /// these helpers is used.
        /// </summary>
        static HUD Hud() => UnityEngine.Object.FindObjectsOfType<HUD>().Single();
        static SkillIcon Icon(SkillSlot slot) => Hud().skillIcons.Single(i => i.targetSkillSlot == slot);
        /// <summary>
        /// The bar is the secondary icon's child named AdventurerSpecBar; Find gives null when no
        /// such child exists.
        /// </summary>
        static Transform Bar() => Icon(SkillSlot.Secondary).transform.Find("AdventurerSpecBar");
        static Camera SceneCam() => UnityEngine.Object.FindObjectsOfType<CameraRigController>().Single().sceneCam;

        /// The hitsplats on screen: the box's sprite name, the text its glyphs spell and the point on the canvas.
        static List<(string kind, string text, Vector2 at)> Splats()
        {
            // Before the first splat this container may not exist, and the container check in the
            // loop then yields an empty list.
            Transform container = Hud().mainContainer.transform.Find("OsrsHitsplats");
            var list = new List<(string, string, Vector2)>();
            for (int i = 0; container && i < container.childCount; i++)
            {
                Transform view = container.GetChild(i);
                // Inactive children are left out, so only splats on screen are counted.
                if (!view.gameObject.activeSelf) continue;
                string kind = view.Find("Background").GetComponent<Image>().sprite.name;
                // The glyph sprites spell the number. hitsplat_letter_k and hitsplat_letter_m read
                // as K and M, and any other glyph reads as the last character of its name, so a
                // glyph whose name ends in 7 reads as 7.
                string text = string.Concat(view.GetComponentsInChildren<Image>().Where(g => g.name == "Glyph").Select(g => g.sprite.name)
                    .Select(n => n == "hitsplat_letter_k" ? "K" : n == "hitsplat_letter_m" ? "M" : n.Substring(n.Length - 1)));
                // localPosition under the container is in canvas units, the same space OnCanvas
                // returns.
                list.Add((kind, text, view.localPosition));
            }
            return list;
        }

        /// Where the scene camera sees a point, on the 1920 × 1080 canvas (origin at its centre).
        static Vector2 OnCanvas(Vector3 world)
        {
            Vector3 screen = SceneCam().WorldToScreenPoint(world);
            // The point is rounded to whole pixels and shifted by half of 1920 × 1080; for
            // example, a screen point of (1000.4, 600.6) becomes (40, 61).
            return new Vector2(Mathf.Round(screen.x) - 960f, Mathf.Round(screen.y) - 540f);
        }

        /// A run with the player's Adventurer, once the splats of earlier runs (1 s each) and the hurt sound's pause are over.
        static CharacterBody Begin(out Run run)
        {
            run = Game.Begin();
            CharacterBody player = run.Player();
            Game.Seconds(1f);
            // Clearing the record of shown game numbers makes the Assert.Empty checks count only
            // this test's hits.
            DamageNumberManager.instance.shown.Clear();
            return player;
        }

        /// <summary>
        /// BypassArmor is the default so that armor does not change the amount, and the numbers
        /// asked for reach the splat as given.
        /// </summary>
        static void Hit(CharacterBody victim, CharacterBody attacker, float damage, DamageType type = DamageType.BypassArmor, DamageColorIndex color = DamageColorIndex.Default, bool crit = false)
            => victim.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker.gameObject, position = victim.corePosition, damageType = type, damageColorIndex = color, crit = crit });

        static string Sequence(CharacterBody body)
        {
            // Reads the private action field by reflection, then the name of its sequence, giving
            // null while no action runs. Renaming either field breaks this helper.
            AdventurerOsrsModel osrs = body.modelLocator.modelTransform.GetComponentInChildren<AdventurerOsrsModel>();
            object action = typeof(AdventurerOsrsModel).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(osrs);
            return action == null ? null : ((Modules.Osrs.OsrsSequence)action.GetType().GetField("sequence").GetValue(action)).name;
        }

        // ---- the special attack bar ----

        [Fact]
        public void SpecBarReadsHalfAfterA50EnergySpec()
        {
            Run run = Game.Begin();
            run.Player();
            // A short right-click press spends a 50-energy special, leaving half the bar.
            Game.Hold(0.04f, KeyCode.Mouse1);
            Transform bar = Bar();
            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal("Special Attack: 50%", bar.Find("Text").GetComponent<TextMeshProUGUI>().text);
            // The fill's anchorMax.x is its width as a fraction of the bar, checked to two
            // decimals.
            Assert.Equal(0.5f, ((RectTransform)bar.Find("Fill")).anchorMax.x, 2);
        }

        [Fact]
        public void SpecIconShowsTheSecondsToTheNextAffordableSpec()
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            Game.Hold(0.04f, KeyCode.Mouse1);
            // Waits up to 500 steps for the Weapon machine to return to its main state, so the
            // second press can start another special.
            for (int i = 0; i < 500 && !weapon.IsInMainState(); i++) Engine.Step();
            Game.Hold(0.04f, KeyCode.Mouse1);
            GenericSkill secondary = player.skillLocator.secondary;
            // With no stock left the icon shows a countdown. For example, with a 24 s interval and
            // 3.2 s already recharged, it reads ceil(12 − 3.2) = 9.
            Assert.Equal(0, secondary.stock);
            // The claws' 50 is half a bar of 24 s; the game's own text would count to the whole bar.
            Assert.Equal(Mathf.CeilToInt(0.5f * secondary.finalRechargeInterval - secondary.rechargeStopwatch).ToString(), Icon(SkillSlot.Secondary).cooldownText.text);
        }

        [Fact]
        public void SpecBarIsOffWithItsConfigEntry()
        {
            Run run = Game.Begin();
            run.Player();
            Assert.True(Bar().gameObject.activeSelf);
            AdventurerConfig.specBar.Value = false;
            try
            {
                // The bar is checked only after a step, which gives the HUD an update in which to
                // see the new value.
                Engine.Step();
                Assert.False(Bar().gameObject.activeSelf);
            }
            finally { AdventurerConfig.specBar.Value = true; }
        }

        // ---- hitsplats and the hurt sound ----

        [Fact]
        public void AHitByTheAdventurerIsADamageMeHitsplatOverTheVictimAndNoGameNumber()
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 2f));
            var dealt = new List<float>();
            // Only damage to this Lemurian is recorded, so the expected number is what the game
            // actually dealt.
            Action<DamageReport> record = r => { if (r.victimBody == lemurian) dealt.Add(r.damageDealt); };
            GlobalEventManager.onServerDamageDealt += record;
            try
            {
                // Primary is held for up to 100 steps until the first hit lands, then released, so
                // that a single splat is expected.
                Input.held.Add(KeyCode.Mouse0);
                for (int i = 0; i < 100 && dealt.Count == 0; i++) Engine.Step();
                Input.held.Clear();
            }
            finally { GlobalEventManager.onServerDamageDealt -= record; }
            // One more step lets the HUD show the splat.
            Engine.Step();
            var splat = Splats().Single();
            Assert.Equal(("hitsplat_damage_me", Mathf.RoundToInt(dealt.Single()).ToString()), (splat.kind, splat.text));
            // The splat sits where the scene camera sees the victim's core position.
            Assert.Equal(OnCanvas(lemurian.corePosition), splat.at);
            // No game damage number is shown alongside the splat.
            Assert.Empty(DamageNumberManager.instance.shown);
        }

        [Theory]
        [InlineData(12345f, "12K")]
        [InlineData(12999f, "12K")]
        [InlineData(2500000f, "2M")]
        [InlineData(1000000f, "1M")]
        [InlineData(9999f, "9999")]
        [InlineData(10000f, "10K")]
        [InlineData(999999f, "999K")]
        [InlineData(0.3f, "1")]
        public void HitsplatNumbersAreWholeToTenThousandThenThousandsThenMillions(float damage, string text)
        {
            // Below 10000 the whole number is shown, with 0.3 going up to 1. Up to a million, the
            // thousands are cut down (12999 is 12K and 999999 is 999K), and above that the
            // millions are cut down (2500000 is 2M).
            CharacterBody player = Begin(out Run run);
            CharacterBody queen = run.SpawnBody("BeetleQueen2Body", new Vector3(0f, 0f, 10f));
            Hit(queen, player, damage);
            Engine.Step();
            Assert.Equal(text, Splats().Single().text);
        }

        [Theory]
        [InlineData("block", "hitsplat_block_me")]
        [InlineData("crit", "hitsplat_max_hit")]
        [InlineData("burn", "hitsplat_burn")]
        [InlineData("poison", "hitsplat_poison")]
        [InlineData("taken", "hitsplat_damage_me")]
        [InlineData("other", "hitsplat_damage_other")]
        [InlineData("otherBlock", "hitsplat_block_other")]
        public void HitsplatKindByWhoIsHitCritBlockAndDamageOverTime(string hit, string kind)
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 4f));
            // This second Adventurer is not the local player, so hits on it use the other kinds.
            CharacterBody bot = run.SpawnBody(Game.Adventurer, new Vector3(5f, 0f, 5f));
            switch (hit)
            {
                // Zero damage shows as a block.
                case "block": Hit(lemurian, player, 0f); break;
                case "crit": Hit(lemurian, player, 10f, crit: true); break;
                // The burn is damage over time and needs ten steps before a tick lands.
                case "burn": DotController.InflictDot(lemurian.gameObject, player.gameObject, DotController.DotIndex.Burn, 0.2f); Engine.Step(10); break;
                // Poison is marked by the DoT damage type and the poison colour index.
                case "poison": Hit(lemurian, player, 10f, DamageType.DoT, DamageColorIndex.Poison); break;
                case "taken": Hit(player, lemurian, 10f); break;
                case "other": Hit(bot, lemurian, 10f); break;
                case "otherBlock": Hit(bot, lemurian, 0f); break;
            }
            Engine.Step();
            Assert.Equal(kind, Splats().Single().kind);
            Assert.Empty(DamageNumberManager.instance.shown);
        }

        [Fact]
        public void AtMostFourSplatsATargetEachForOneSecond()
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody queen = run.SpawnBody("BeetleQueen2Body", new Vector3(0f, 0f, 10f));
            for (int damage = 1; damage <= 5; damage++) Hit(queen, player, damage);
            Engine.Step();
            var splats = Splats();
            // Ordering the texts makes the check independent of slot order; the 1 is gone because
            // only four fit.
            Assert.Equal(new[] { "2", "3", "4", "5" }, splats.Select(s => s.text).OrderBy(t => t));
            // The fifth takes the first one's slot, on the target; the second sits 20 grid pixels (2 screen pixels each) above.
            Vector2 at = OnCanvas(queen.corePosition);
            Assert.Equal(at, splats.Single(s => s.text == "5").at);
            Assert.Equal(at + new Vector2(0f, 40f), splats.Single(s => s.text == "2").at);
            // After one second, every splat has gone.
            Game.Seconds(1f);
            Assert.Empty(Splats());
        }

        [Fact]
        public void TheGameNumberStaysWithoutAnAdventurerOrWithSplatsOff()
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 4f));
            CharacterBody commando = run.SpawnBody("CommandoBody", new Vector3(4f, 0f, 4f), TeamIndex.Player);
            // In this hit neither side is an Adventurer, so the game's own number stays.
            Hit(commando, lemurian, 10f);
            AdventurerConfig.hitsplats.Value = false;
            // While hitsplats are off, the player's own hit also keeps the game number; the
            // finally block turns them back on.
            try { Hit(lemurian, player, 10f); }
            finally { AdventurerConfig.hitsplats.Value = true; }
            Engine.Step();
            Assert.Empty(Splats());
            // There are two game numbers, one per hit, and no splats.
            Assert.Equal(2, DamageNumberManager.instance.shown.Count);
        }

        [Theory]
        [InlineData(20f, "OsrsHumanHit")]
        [InlineData(0f, "OsrsHumanBlock")]
        public void TheLocalAdventurerTakingDamageSoundsAHitOrABlock(float damage, string sound)
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 4f));
            Hit(player, lemurian, damage);
            // Exactly one OsrsHuman sound is posted, and it is the one that matches the damage.
            Assert.Equal(new[] { sound }, AkSoundEngine.posted.Where(n => n.StartsWith("OsrsHuman")));
        }

        [Fact]
        public void HurtSoundIsOffWithItsConfigEntry()
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 4f));
            AdventurerConfig.damageTakenSound.Value = false;
            // The entry is restored even if the hit throws.
            try { Hit(player, lemurian, 20f); }
            finally { AdventurerConfig.damageTakenSound.Value = true; }
            Assert.False(Game.Posted("OsrsHumanHit"));
        }

        [Fact]
        public void HurtSoundAtMostOnceIn0_25SecondsAndNoneForDamageOverTime()
        {
            CharacterBody player = Begin(out Run run);
            CharacterBody lemurian = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, 4f));
            // The sound plays on the hit at 0 s. The hit at 0.2 s is within 0.25 s and is silent,
            // and the burn at 0.3 s is silent as damage over time. The plain hit at 0.3 s is past
            // 0.25 s and sounds a second time.
            Hit(player, lemurian, 5f);
            Game.Seconds(0.2f);
            Hit(player, lemurian, 5f);
            Game.Seconds(0.1f);
            Hit(player, lemurian, 5f, DamageType.DoT, DamageColorIndex.Burn);
            Assert.Single(AkSoundEngine.posted, p => p == "OsrsHumanHit");
            Hit(player, lemurian, 5f);
            Assert.Equal(2, AkSoundEngine.posted.Count(p => p == "OsrsHumanHit"));
        }

        // ---- buff tooltips ----

        [Fact]
        public void PietyTooltipIsPortugueseWithPtBrAndRewrittenOnALanguageChange()
        {
            Run run = Game.Begin();
            run.Player();
            // The language is set before piety appears, and the finally block returns it to en.
            RoR2.Language.SetCurrentLanguage("pt-BR");
            try
            {
                // Holding R brings up the piety buff and its icon.
                Game.Hold(0.1f, KeyCode.R);
                TooltipProvider tooltip = Hud().shownBuffIcons.Single(i => i.buffDef == AdventurerBuffs.pietyBuff).GetComponent<TooltipProvider>();
                Assert.True(tooltip.enabled);
                // The title stays "Piety" in both languages.
                Assert.Equal("Piety", tooltip.content.GetTitleString());
                Assert.Equal("<style=cIsDamage>+25% de dano</style> e <style=cIsUtility>+50 de armadura</style>.", tooltip.content.GetBodyString());
                RoR2.Language.SetCurrentLanguage("en");
                // The body is read again from the same tooltip after the switch, so its text must
                // follow the new language.
                Assert.Equal("<style=cIsDamage>+25% damage</style> and <style=cIsUtility>+50 armor</style>.", tooltip.content.GetBodyString());
            }
            finally { RoR2.Language.SetCurrentLanguage("en"); }
        }

        [Fact]
        public void WithLookingGlassTheBuffIconGetsNoOwnTooltip()
        {
            if (Environment.GetEnvironmentVariable(withLookingGlass) == null)
            {
                // LookingGlass is absent in this process: this test runs again in a new one that installs it.
                var start = new ProcessStartInfo("dotnet", $"test \"{typeof(HudTests).Assembly.Location}\" --filter \"FullyQualifiedName={typeof(HudTests).FullName}.{nameof(WithLookingGlassTheBuffIconGetsNoOwnTooltip)}\"")
                    { RedirectStandardOutput = true, Environment = { [withLookingGlass] = "1" } };
                using Process process = Process.Start(start);
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Passing needs both a zero exit code and one passed test, since a filter that
                // matches nothing would report none.
                Assert.True(process.ExitCode == 0 && System.Text.RegularExpressions.Regex.IsMatch(output, @"Passed:\s+1\b"), output);
                return;
            }
            // Both plugins load from the WithLookingGlass folder, and content is loaded before the
            // run begins.
            Chainloader.Start(Path.Combine(Game.Root, "WithLookingGlass"), typeof(OldSchoolRainPlugin), typeof(LookingGlass.LookingGlassPlugin));
            ContentManager.LoadContent();
            Run.Begin().Player();
            Game.Hold(0.1f, KeyCode.R);
            BuffIcon icon = Hud().shownBuffIcons.Single(i => i.buffDef == AdventurerBuffs.pietyBuff);
            // The icon carries no TooltipProvider at all, not just a disabled one.
            Assert.Null(icon.GetComponent<TooltipProvider>());
        }

        /// <summary>
        /// This variable, set by the parent run, marks the child process that installs
        /// LookingGlass.
        /// </summary>
        const string withLookingGlass = "OLDSCHOOLRAIN_TESTS_WITH_LOOKINGGLASS";

        // ---- chat ----

        static void ShrineFails(LocalUser user) => Chat.AddMessage(new Chat.SubjectFormatChatMessage
            { baseToken = "SHRINE_CHANCE_FAIL_MESSAGE", subjectAsNetworkUser = user.currentNetworkUser, subjectAsCharacterBody = user.cachedBody });

        [Fact]
        public void ShrineOfChanceFailLineForTheLocalAdventurer()
        {
            Run run = Game.Begin();
            run.Player();
            // With one local user playing the Adventurer, the game's fail line is replaced.
            ShrineFails(LocalUserManager.GetFirstLocalUser());
            // The chat log holds only the replaced line.
            Assert.Equal(new[] { "Nothing interesting happens." }, Chat.readOnlyLog);
        }

        [Theory]
        [InlineData("CommandoBody", 1)]
        [InlineData(Game.Adventurer, 2)]
        public void ShrineFailLineStaysForAnotherSurvivorOrSplitScreen(string body, int players)
        {
            Run run = Game.Begin();
            // Either a Commando alone or two Adventurers in split screen, spaced 3 m apart.
            for (int i = 0; i < players; i++) run.SpawnPlayer(body, new Vector3(3f * i, 0f, 0f));
            ShrineFails(LocalUserManager.GetFirstLocalUser());
            Assert.Single(Chat.readOnlyLog);
            // In both cases the game's own line stays.
            Assert.NotEqual("Nothing interesting happens.", Chat.readOnlyLog[0]);
        }

        // ---- level-up, teleport, prayer sound ----

        [Fact]
        public void LevelUpFireworksAndSoundAtMostOnceIn1_8Seconds()
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            int Fireworks() => player.GetComponentsInChildren<AdventurerSpotanim>().Count(s => s.spotanimName == "levelup_fireworks");
            int Sounds() => AkSoundEngine.posted.Count(p => p == "OsrsLevelUpFirework");
            run.LevelUp(player);
            run.LevelUp(player);
            // Two level-ups in the same step give a single firework and sound.
            Assert.Equal((1, 1), (Fireworks(), Sounds()));
            Game.Seconds(1.7f);
            // At 1.7 s, still within 1.8 s, no new sound plays; at 1.9 s the second one does.
            run.LevelUp(player);
            Assert.Equal(1, Sounds());
            Game.Seconds(0.2f);
            run.LevelUp(player);
            Assert.Equal(2, Sounds());
        }

        [Fact]
        public void TeleportOutPlaysTheSequenceGraphicAndSound()
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            // Starts the teleport-out effect on the player's model.
            TeleportOutController.AddTPOutEffect(player.modelLocator.modelTransform.GetComponent<CharacterModel>(), 1f, 0f, 2f);
            Assert.True(Game.Posted("OsrsTeleport"));
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AdventurerSpotanim>(), s => s.spotanimName == "ancient_teleport");
            // After 2 s the model is playing the teleport sequence.
            Game.Seconds(2f);
            Assert.Equal("teleport", Sequence(player));
        }

        [Fact]
        public void PrayerOffSoundsWhenPietyEnds()
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            Game.Hold(0.1f, KeyCode.R);
            Assert.True(player.HasBuff(AdventurerBuffs.pietyBuff));
            // Turning piety on does not sound the prayer-off cue.
            Assert.False(Game.Posted("OsrsPrayerOff"));
            // After 6.2 s piety has ended, and only then is the off sound posted.
            Game.Seconds(6.2f);
            Assert.False(player.HasBuff(AdventurerBuffs.pietyBuff));
            Assert.True(Game.Posted("OsrsPrayerOff"));
        }

        // ---- the Headbang emote ----

        [Theory]
        [InlineData(KeyCode.Space)]
        [InlineData(KeyCode.W)]
        [InlineData(KeyCode.Mouse0)]
        public void HeadbangKeyStartsTheEmoteAndMovingJumpingOrAttackingEndsIt(KeyCode key)
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            // Keypad1 starts Headbang, and half a second later the emote is running.
            Game.Hold(0.1f, KeyCode.Keypad1);
            Game.Seconds(0.5f);
            Assert.IsType<Emote>(weapon.state);
            Assert.Equal("emote_headbang", Sequence(player));
            // Jumping, moving forward or attacking each leave the emote.
            Game.Hold(0.1f, key);
            Assert.IsNotType<Emote>(weapon.state);
        }

        [Theory]
        [InlineData(KeyCode.Mouse0)]
        [InlineData(KeyCode.Space)]
        public void NoHeadbangDuringAnAttackOrInTheAir(KeyCode key)
        {
            Run run = Game.Begin();
            CharacterBody player = run.Player();
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            var entered = new List<EntityState>();
            Action<EntityStateMachine, EntityState> record = (m, s) => { if (m == weapon) entered.Add(s); };
            // States entered on Weapon are logged while the key is held and then Keypad1 is
            // pressed; the finally block unsubscribes.
            StateLog.onStateEntered += record;
            try { Game.Hold(0.1f, key); Game.Hold(0.1f, KeyCode.Keypad1); }
            finally { StateLog.onStateEntered -= record; }
            // The emote must never be entered, not even briefly.
            Assert.DoesNotContain(entered, s => s is Emote);
        }
    }
}
