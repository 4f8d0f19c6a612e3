// Issue 7 [specs]: the Special Attack energy bar, the specs (the Venator Bow, the Dark Bow and the Toxic Staff of
// the Dead are in OnHitTests), the style prayers and the scepter's Quick Prayers, each driven through the
// plug-in, a spawned Adventurer and enemies.
using System;
using System.Collections.Generic;
using System.Linq;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
    /// own `Recorder`, subscribed from construction until `Dispose`.
    /// </summary>
    public class SpecsTests : IDisposable
    {
        /// <summary>
        /// Created without a body, so it records state entries from every body's machines, enemies
        /// included, and all damage the server deals.
        /// </summary>
        readonly Recorder seen = new Recorder();

        /// <summary>
        /// Unsubscribes the recorder's handlers so that later tests do not keep adding reports to
        /// this instance's lists.
        /// </summary>
        public void Dispose() => seen.Dispose();

        /// <summary>
        /// The spec sits in the secondary slot, the one `Mouse1` fires, so the energy is read from
        /// that `GenericSkill`.
        /// </summary>
        static float Energy(CharacterBody body) => SpecialAttackSkillDef.Energy(body.skillLocator.secondary);
        /// <summary>
        /// A press costs two engine steps, one with the key held and one released, so every `Press`
        /// also advances time and lets the bar regenerate a little.
        /// </summary>
        static void Press(KeyCode key) { Input.held.Add(key); Engine.Step(); Input.held.Remove(key); Engine.Step(); }
        /// <summary>
        /// Keeps every report in the order it was recorded, so assertions compare a sequence of
        /// separate hits, not a total.
        /// </summary>
        float[] DealtTo(CharacterBody victim) => seen.On(victim).Select(r => r.damageDealt).ToArray();
        /// <summary>
        /// `First` throws when no buff definition has that name, so a misspelt buff fails the test
        /// instead of reading as absent.
        /// </summary>
        static bool Has(CharacterBody body, string buff) => body.HasBuff(BuffCatalog.buffDefs.First(b => b.name == buff));

        /// <summary>
        /// Attacker and inflictor are the same object, so a reduction that looks at the attacker's
        /// distance sees the enemy itself.
        /// </summary>
        static DamageInfo Hit(GameObject attacker, float damage, DamageType type = DamageType.Generic) =>
            new DamageInfo { attacker = attacker, inflictor = attacker, damage = damage, damageType = type, position = Vector3.up };

        // ---- the energy bar ----

        [Fact]
        public void ASpecSpendsItsCostAndTheBarRefillsIn24Seconds()
        {
            CharacterBody body = Game.Begin().ArmedAdventurer();
            // Fires the default melee spec, Dragon Claws in the row order that `TemplateTests`
            // checks.
            Press(KeyCode.Mouse1);
            float energy = Energy(body);
            // The upper bound of 50.2 allows for the regeneration during the two steps of the
            // press.
            Assert.InRange(energy, 50f, 50.2f);
            Assert.Equal(1, seen.Entered("MeleeSpecial"));
            // At 100 per 24 s, starting from 50.1 this waits 0.499 × 24 − 0.1 = 11.876 s. That
            // leaves about 0.1 s × 100 / 24 ≈ 0.42 short, so about 99.58.
            Game.Seconds((100f - energy) / 100f * 24f - 0.1f);
            Assert.InRange(Energy(body), 99f, 99.9f);
            Game.Seconds(0.2f);
            // An exact 100 after overshooting by 0.1 s checks that the bar is clamped at full.
            Assert.Equal(100f, Energy(body));
        }

        [Fact]
        public void ASpecIsNotReadyBelowItsCost()
        {
            // Heavy Ballista costs 65: after one, the held key fires the next when 35 has grown to 65.
            Game.Begin().ArmedAdventurer(CombatStyle.Ranged, spec: "AdventurerSpecHeavyBallista");
            // After the first cast, 35 remains, and 30 more takes 30 / 100 × 24 = 7.2 s. A third
            // cast would need 65 / 100 × 24 = 15.6 s more, past the 10 s hold, so exactly two
            // casts occur.
            Game.Hold(10f, KeyCode.Mouse1);
            // Filters on the state's type rather than its name, and keeps the recorder's time of
            // each entry.
            float[] casts = seen.states.Where(s => s.state is BallistaSpecial).Select(s => s.time).ToArray();
            Assert.Equal(2, casts.Length);
            Assert.InRange(casts[1] - casts[0], 30f / 100f * 24f - 0.05f, 30f / 100f * 24f + 0.05f);
        }

        [Fact]
        public void AChangeOfCooldownsInTheTickOfAPressNeitherFeedsNorDrainsTheBar()
        {
            // At 52 energy in ranged, holding the key while switching to magic (cooldowns x0.85) must not
            // fire the 55-energy Volatile Nightmare Staff, and the bar keeps its level across the change.
            CharacterBody body = Game.Begin().ArmedAdventurer(CombatStyle.Ranged, spec: "AdventurerSpecHeavyBallista", loadout: new Loadout().Choose("MagicSpec", "AdventurerSpecVolatileNightmareStaff"));
            // Fires Heavy Ballista, dropping the bar to about 35.
            Press(KeyCode.Mouse1);
            // Waits until the bar reaches 52. Starting from 35.1, that is 16.9 / 100 × 24 ≈ 4.06
            // s.
            Game.Seconds((52f - Energy(body)) / 100f * 24f);
            float before = Energy(body);
            Input.held.Add(KeyCode.Mouse1);
            // `LeftShift` is the Switch Style key, so this step presses the spec and switches from
            // ranged to magic at the same time.
            Input.held.Add(KeyCode.LeftShift);
            Engine.Step(3);
            Input.held.Clear();
            Assert.Equal(0, seen.Entered("VolatileNightmareStaffSpecial"));
            // Three steps of regeneration add far less than 0.5, so any larger rise would come
            // from rescaling the bar with the new cooldowns.
            Assert.InRange(Energy(body), before, before + 0.5f);
        }

        // ---- melee specs ----

        [Fact]
        public void DragonClawsHitFourTimesFor16Times()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer();
            // At 2.5 m straight ahead, in melee reach of the spawn at the origin.
            CharacterBody lemurian = run.Enemy(0f, 2.5f);
            Press(KeyCode.Mouse1);
            Game.Seconds(3f);
            // 8 + 4 + 2 + 2 = 16 times the body's damage, and the sequence must match in this
            // order.
            Assert.Equal(new[] { 8f, 4f, 2f, 2f }.Select(c => c * body.damage), DealtTo(lemurian));
        }

        [Fact]
        public void ArmadylGodswordAddsItsCritBonus()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Melee, spec: "AdventurerSpecArmadylGodsword");
            // Overrides the zero crit that `ArmedAdventurer` set, so the recalculated crit chance
            // is 100%.
            body.baseCrit = 100f;
            body.RecalculateStats();
            CharacterBody golem = run.Enemy(0f, 2.5f, "GolemBody");
            Press(KeyCode.Mouse1);
            Game.Seconds(4f);
            // 16x, +50% at full crit chance, then doubled by the crit.
            Assert.Equal(new[] { 16f * 1.5f * 2f * body.damage }, DealtTo(golem));
            // `Single` over every report proves that only one hit landed anywhere during the test.
            Assert.True(seen.reports.Single().damageInfo.crit);
        }

        [Fact]
        public void DragonDaggerStabsTwiceForAQuarterBar()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Melee, spec: "AdventurerSpecDragonDagger");
            CharacterBody lemurian = run.Enemy(0f, 2.5f);
            Press(KeyCode.Mouse1);
            // Dragon Dagger costs a quarter of the bar, so 75 remains, plus up to 0.2 of
            // regeneration from the press.
            Assert.InRange(Energy(body), 75f, 75.2f);
            Game.Seconds(3f);
            // Two stabs of 4× each, 8× in all.
            Assert.Equal(new[] { 4f * body.damage, 4f * body.damage }, DealtTo(lemurian));
        }

        // ---- ranged specs ----

        [Fact]
        public void HeavyBallistaPiercesALineOnceEachAndStopsAtAWall()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Ranged, spec: "AdventurerSpecHeavyBallista");
            CharacterBody first = run.Enemy(0f, 4f);
            CharacterBody second = run.Enemy(0f, 7f);
            // The wall is placed at z 9.5, between the second enemy at 7 and the third at 11.5.
            run.AddWall(new Vector3(0f, 2f, 9.5f), new Vector3(10f, 4f, 1f));
            CharacterBody behind = run.Enemy(0f, 11.5f);
            Press(KeyCode.Mouse1);
            Game.Seconds(6f);
            // One report of 11.2× on each of the first two proves that the bolt pierced them and
            // hit each only once.
            Assert.Equal(new[] { 11.2f * body.damage }, DealtTo(first));
            Assert.Equal(new[] { 11.2f * body.damage }, DealtTo(second));
            Assert.Empty(DealtTo(behind));
        }

        // ---- magic specs ----

        [Theory]
        [InlineData("AdventurerSpecIceBarrage", "AdventurerIceBurst")]
        [InlineData("AdventurerSpecBloodBarrage", "AdventurerBloodBarrageArea")]
        [InlineData("AdventurerSpecShadowBarrage", "AdventurerShadowBarrageArea")]
        [InlineData("AdventurerSpecSmokeBarrage", "AdventurerSmokeBarrageArea")]
        public void ABarrageFallsOnTheAimPointAndBlasts10Metres(string spec, string areaEffect)
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Magic, spec: spec);
            // The aim point, 15 m ahead of the spawn.
            CharacterBody aimed = run.Enemy(0f, 15f);
            // 7 m to the side of the aim point, inside the 10 m blast.
            CharacterBody beside = run.Enemy(7f, 15f);
            // 13 m past the aim point, outside the blast.
            CharacterBody outside = run.Enemy(0f, 28f);
            Press(KeyCode.Mouse1);
            Game.Seconds(4f);
            // Only the first recorded hit is compared, so later reports on the same body do not
            // affect this check.
            Assert.Equal(4f * body.damage, DealtTo(aimed).First());
            Assert.Equal(4f * body.damage, DealtTo(beside).First());
            Assert.Empty(DealtTo(outside));
            // `Single` requires exactly one area effect with that name to have been spawned.
            EffectData blast = EffectManager.spawned.Single(e => e.name == areaEffect).data;
            Assert.Equal(10f, blast.scale);
            // The blast must land within 1.5 m of the point 15 m ahead and 1 m up.
            Assert.InRange(Vector3.Distance(blast.origin, new Vector3(0f, 1f, 15f)), 0f, 1.5f);
        }

        [Fact]
        public void VolatileNightmareStaffGrowsWithLevel()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Magic, spec: "AdventurerSpecVolatileNightmareStaff");
            // Nine level-ups take the body from level 1 to level 10.
            run.LevelUp(body, 9);
            CharacterBody golem = run.Enemy(0f, 10f, "GolemBody");
            Press(KeyCode.Mouse1);
            Game.Seconds(4f);
            // 12.5x at level 1, 25x at level 30, in a straight line between.
            Assert.Equal(12.5f * (1f + 9f / 29f) * body.damage, DealtTo(golem).Single(), 3);
        }

        [Fact]
        public void VolatileNightmareStaffFiresABulletWhenNothingIsAimedAt()
        {
            // The queen's centre stands 19 degrees above the aim, outside the 10 degree search: the
            // miss goes out as a bullet along the aim, which meets her legs.
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer(CombatStyle.Magic, spec: "AdventurerSpecVolatileNightmareStaff");
            CharacterBody queen = run.Enemy(0f, 6f, "BeetleQueen2Body");
            Press(KeyCode.Mouse1);
            Game.Seconds(4f);
            // Exactly one report on the queen; a bullet and a homing hit together would fail here.
            DamageReport hit = seen.On(queen).Single();
            Assert.Equal(12.5f * body.damage, hit.damageDealt);
            // A height of 1 to 2 m places the hit low on her body, along the aim, not at her
            // centre.
            Assert.InRange(hit.damageInfo.position.y, 1f, 2f);
        }

        // ---- the style prayer ----

        [Theory]
        [InlineData(0, "AdventurerPrayerPiety", "OsrsPiety")]
        [InlineData(1, "AdventurerPrayerRigour", "OsrsRigour")]
        [InlineData(2, "AdventurerPrayerAugury", "OsrsAugury")]
        public void StylePrayerTakesTheStylesPrayerFor6Seconds(int style, string prayer, string sound)
        {
            // The style numbers 0, 1 and 2 stand for melee, ranged and magic, matching the number
            // of Switch Style presses in `ArmedAdventurer`.
            CharacterBody body = Game.Begin().ArmedAdventurer((CombatStyle)style);
            // Baselines are taken before the prayer so each bonus is checked as a change.
            float damage = body.damage, armor = body.armor, crit = body.crit, cooldowns = body.skillLocator.primary.cooldownScale;
            Press(KeyCode.R);
            // One extra step after the press lets the buff apply and the stats recalculate before
            // they are read.
            Engine.Step();
            Assert.True(Has(body, prayer));
            Assert.True(Game.Posted(sound));
            // Every style gains 25% damage. Piety adds 50 armor, Rigour adds 25 crit, and Augury
            // scales cooldowns by 0.7.
            Assert.Equal(damage * 1.25f, body.damage, 4);
            Assert.Equal(armor + (style == 0 ? 50f : 0f), body.armor);
            Assert.Equal(crit + (style == 1 ? 25f : 0f), body.crit);
            Assert.Equal(cooldowns * (style == 2 ? 0.7f : 1f), body.skillLocator.primary.cooldownScale, 4);
            // The press and extra step took three steps, so this lands just short of the 6 s buff.
            Game.Seconds(5.8f);
            Assert.True(Has(body, prayer));
            Assert.False(Game.Posted("OsrsPrayerOff"));
            // The 0.2 s crosses the 6 s mark: the buff is gone, the off sound has played, and
            // damage is back to the baseline.
            Game.Seconds(0.2f);
            Assert.False(Has(body, prayer));
            Assert.True(Game.Posted("OsrsPrayerOff"));
            Assert.Equal(damage, body.damage);
        }

        [Fact]
        public void StylePrayerRechargesIn12Seconds()
        {
            Game.Begin().ArmedAdventurer();
            Press(KeyCode.R);
            // After 11.9 s plus the press steps, the prayer is still recharging, so this press
            // must not enter the state again.
            Game.Seconds(11.9f);
            Press(KeyCode.R);
            Assert.Equal(1, seen.Entered("StylePrayer"));
            // The extra 0.1 s passes the 12 s recharge, so the third press casts.
            Game.Seconds(0.1f);
            Press(KeyCode.R);
            Assert.Equal(2, seen.Entered("StylePrayer"));
        }

        // ---- the scepter ----

        [Fact]
        public void WithTheScepterHeldTheSpecialRunsQuickPrayers()
        {
            Run run = Game.Begin();
            CharacterBody body = run.ArmedAdventurer();
            CharacterBody near = run.Enemy(0f, 2f);
            CharacterBody far = run.Enemy(0f, 30f);
            Game.GiveScepter(body);
            // Holding the scepter swaps the special slot's skill, which `R` fires.
            Assert.Equal("AdventurerQuickPrayers", body.skillLocator.special.skillDef.skillName);
            Press(KeyCode.R);
            Assert.Equal(1, seen.Entered("QuickPrayers"));
            Assert.True(Has(body, "AdventurerQuickPrayerProtectFromMelee") && Has(body, "AdventurerQuickPrayerRedemption"));
            // Protect from Melee cuts the close hit by 60%, not the far one.
            body.healthComponent.TakeDamage(Hit(near.gameObject, 20f));
            // The near hit is recorded before the far one, so `taken[0]` is the close hit and
            // `taken[1]` the far one.
            body.healthComponent.TakeDamage(Hit(far.gameObject, 20f));
            float[] taken = DealtTo(body);
            Assert.Equal(taken[1] * 0.4f, taken[0], 3);
            // Redemption: a hit leaving under 10% heals a quarter of full health, once.
            var healed = new List<float>();
            // Filters on the Adventurer's health component, since heals on other bodies also raise
            // the event.
            Action<HealthComponent, float> onHeal = (h, amount) => { if (h == body.healthComponent) healed.Add(amount); };
            HealLog.onHealed += onHeal;
            // The damage is the current health minus 5% of full health, so 5% is left.
            // `BypassArmor` keeps armor from shrinking the hit and leaving more than 10%.
            body.healthComponent.TakeDamage(Hit(far.gameObject, body.healthComponent.health - 0.05f * body.healthComponent.fullHealth, DamageType.BypassArmor));
            // Unsubscribed straight away so heals later in the test or in other tests are not
            // added to this list.
            HealLog.onHealed -= onHeal;
            Assert.Equal(new[] { 0.25f * body.healthComponent.fullHealth }, healed);
            // Redemption's buff is used up by the heal.
            Assert.False(Has(body, "AdventurerQuickPrayerRedemption"));
        }

        [Fact]
        public void WithoutTheScepterModTheSpecialStaysTheStylePrayer()
        {
            Game.Load();
            // The plug-in loaded in this process, with the scepter mod installed, logs the swap of
            // the special.
            Assert.Contains(Game.log, l => l.Contains("Ancient Scepter: R vira AdventurerQuickPrayers"));
            // The example runs in its own process with its own load and is fed 20 empty lines, two
            // lines of 4, then 10 empty lines.
            string output = Game.RunExample(string.Concat(Enumerable.Repeat("\n", 20)) + "4\n4\n" + string.Concat(Enumerable.Repeat("\n", 10)));
            Assert.Contains("Awake: Adventurer pronto", output);
            // There, the Aux machine enters `StylePrayer` and nothing mentions the scepter or
            // Quick Prayers.
            Assert.Contains("state Aux: StylePrayer", output);
            Assert.DoesNotContain("Ancient Scepter", output);
            Assert.DoesNotContain("QuickPrayers", output);
        }
    }
}
