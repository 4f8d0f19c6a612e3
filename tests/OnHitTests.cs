/*
 * Each test begins a run, arms an Adventurer with a weapon or spec, places enemies at x and
 * forward offsets, and holds a mouse button until recorded damage meets a condition. It then
 * checks damage, buffs, dots, spawned effects and heals against figures derived from
 * player.damage, the victims' health and the fixed step. A Recorder gathers damage reports with
 * their times and is disposed at the end of each test. Heal handlers and config values are undone
 * in finally blocks. RubyBolt and Barrage hold the setup shared by the ruby bolt and barrage
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RiskOfOptions;
using RoR2;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    /// The on-hit effects of the weapons and specs, each from a hit the Adventurer makes in a run.
    public class OnHitTests
    {
        [Fact]
        public void AFireSurgeHitBurnsTheVictimForTheHitAgainWithinFourSeconds()
        {
            Run run = Game.Begin();
            run.ArmedAdventurer(CombatStyle.Magic, "AdventurerFireBolt");
            CharacterBody lemurian = run.Enemy(0f, 10f);
            using var hits = new Recorder();
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(lemurian).Any());
            float hit = hits.On(lemurian).Single().damageDealt;
            Game.Seconds(4.05f);
            // Burn reports alone, collected over 4.05 s, add up to the hit within two decimals.
            Assert.Equal(hit, hits.On(lemurian).Where(r => r.dotType == DotController.DotIndex.Burn).Sum(r => r.damageDealt), 2);
            Assert.False(lemurian.GetComponent<DotController>().HasDotActive(DotController.DotIndex.Burn));
            // Health lost is the hit plus an equal burn, 2× the hit, with 0.05 of slack below and
            // 0.01 above.
            Assert.InRange(lemurian.healthComponent.fullHealth - lemurian.healthComponent.health, 1.95f * hit, 2.01f * hit);
        }

        [Fact]
        public void AnEarthSurgeHitTakesTwentyArmourForFourSeconds()
        {
            Run run = Game.Begin();
            run.ArmedAdventurer(CombatStyle.Magic, "AdventurerEarthSurge");
            CharacterBody golem = run.Enemy(0f, 10f, "GolemBody");
            float armour = golem.armor;
            using var hits = new Recorder();
            // Waits for exactly one hit and then a step before checking the debuff and the armour
            // lowered by 20.
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(golem).Count == 1);
            Engine.Step();
            Assert.True(golem.HasBuff(AdventurerBuffs.earthSurgeDebuff));
            Assert.Equal(armour - 20f, golem.armor);
            // The next surge lands on the lowered armour: 2 - 100/120 of the first.
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(golem).Count == 2);
            Assert.Equal(hits.On(golem)[0].damageDealt * (2f - 100f / 120f), hits.On(golem)[1].damageDealt, 2);
            // The debuff is checked at 3.9 s and again at 4.1 s, both counted from the moment the
            // second hit is seen.
            Game.Seconds(3.9f);
            Assert.True(golem.HasBuff(AdventurerBuffs.earthSurgeDebuff));
            Game.Seconds(0.2f);
            Assert.False(golem.HasBuff(AdventurerBuffs.earthSurgeDebuff));
            // Armour returns to its value from before any hit.
            Assert.Equal(armour, golem.armor);
        }

        [Fact]
        public void AWindSurgeHitStunsAndKnocksBackTheEnemiesAroundTheVictimButNoChampion()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Magic, "AdventurerWindSurge");
            // near is 3 m from the victim and far is 7 m; the Beetle Queen at (-4, 13) is 5 m from
            // it.
            CharacterBody victim = run.Enemy(0f, 10f), near = run.Enemy(3f, 10f), far = run.Enemy(-7f, 10f);
            CharacterBody queen = run.Enemy(-4f, 13f, "BeetleQueen2Body");
            using var hits = new Recorder();
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(victim).Any());
            // flat drops the height, so horizontal speed and direction are checked apart from the
            // lift.
            Vector3 flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
            // Away from the Adventurer, the victim at 12 m/s and 10 up, those around it at half.
            foreach ((CharacterBody body, float speed) in new[] { (victim, 12f), (near, 6f) })
            {
                Vector3 velocity = body.characterMotor.velocity;
                Assert.True(body.GetComponent<SetStateOnHurt>().isStunned);
                Assert.InRange(flat(velocity).magnitude, speed - 0.5f, speed);
                Assert.True(Vector3.Angle(flat(velocity), flat(body.corePosition - player.corePosition)) < 3f);
                // Lift scales with speed by 10/12: 10 for the victim and 5 for the near enemy,
                // each with 0.7 of slack below.
                Assert.InRange(velocity.y, speed * 10f / 12f - 0.7f, speed * 10f / 12f);
            }
            // The queen, 5 m away, is stunned but not moved; the far enemy at 7 m is neither
            // stunned nor moved.
            Assert.True(queen.GetComponent<SetStateOnHurt>().isStunned);
            Assert.Equal(Vector3.zero, queen.characterMotor.velocity);
            Assert.False(far.GetComponent<SetStateOnHurt>().isStunned);
            Assert.Equal(Vector3.zero, far.characterMotor.velocity);
        }

        [Theory]
        [InlineData(CombatStyle.Magic, "AdventurerWaterSurge", "AdventurerWaterSplashEffect")]
        [InlineData(CombatStyle.Ranged, "AdventurerChinchompa", "AdventurerChinchompaSplashEffect")]
        public void ASplashHitLowersTheOtherEnemiesWithinFiveMetresByHalfTheHitOnTheNextStep(CombatStyle style, string weapon, string effect)
        {
            Run run = Game.Begin();
            run.ArmedAdventurer(style, weapon);
            // near is 4 m from the victim and far 6 m; nearTheNear is 8 m from the victim but 4 m
            // from near, which checks that a splash does not chain.
            CharacterBody victim = run.Enemy(0f, 10f), near = run.Enemy(4f, 10f), far = run.Enemy(-6f, 10f), nearTheNear = run.Enemy(8f, 10f);
            using var hits = new Recorder();
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(victim).Any());
            float hit = hits.Dealt(victim);
            // No splash damage lands on the step of the hit; it lands one step later, at half.
            Assert.Equal(0f, hits.Dealt(near));
            Engine.Step();
            Assert.Equal(hit / 2f, hits.Dealt(near), 3);
            Assert.Equal(near.healthComponent.fullHealth - hit / 2f, near.healthComponent.health, 1);
            Game.Seconds(0.5f);
            // The first victim takes the hit alone, the one 6 m away nothing, and a splash splashes no further.
            Assert.Equal(hit, hits.Dealt(victim));
            Assert.Equal(0f, hits.Dealt(far));
            Assert.Equal(0f, hits.Dealt(nearTheNear));
            // Only one splash effect spawns for the single hit.
            Assert.Equal(1, EffectManager.spawned.Count(e => e.name == effect));
        }

        [Fact]
        public void ASanguinestiHitSometimesHealsHalfTheDamageUpToATenthOfHealth()
        {
            Run run = Game.Begin();
            // Seed 8 fixes the run's rolls, so the number of heals in ten hits is repeatable.
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Magic, "AdventurerSanguinestiStaff", seed: 8);
            CharacterBody queen = run.Enemy(0f, 14f, "BeetleQueen2Body");
            // Taking 100 damage first leaves missing health for the heals to restore.
            player.healthComponent.TakeDamage(new DamageInfo { damage = 100f, attacker = queen.gameObject, position = player.corePosition });
            var heals = new List<float>();
            // Only heals on the Adventurer are recorded, and the handler is removed in finally
            // even if firing times out.
            Action<HealthComponent, float> healed = (target, amount) => { if (target == player.healthComponent) heals.Add(amount); };
            HealLog.onHealed += healed;
            using var hits = new Recorder();
            try { Game.FireUntil(KeyCode.Mouse0, () => hits.On(queen).Count == 10, 30f); }
            finally { HealLog.onHealed -= healed; }
            // Some hits heal, not all; 0.5 × 222 is over the cap, 10% of 110.
            Assert.InRange(heals.Count, 1, 5);
            // Each heal is min(0.5 × first hit, 0.1 × full health), which with the figures above
            // is the cap, 11.
            Assert.All(heals, heal => Assert.Equal(Mathf.Min(hits.On(queen)[0].damageDealt * 0.5f, player.healthComponent.fullHealth * 0.1f), heal, 3));
            // One heal effect spawns per recorded heal.
            Assert.Equal(heals.Count, EffectManager.spawned.Count(e => e.name == "AdventurerSanguinestiHealEffect"));
        }

        [Fact]
        public void FiveBlowpipeDartsStackVenomFiveTimesAndEachTickIsOneHitOfTheirSum()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, "AdventurerToxicBlowpipe");
            // Attack speed ×3: a dart every 0.4 s, so five fit in the venom's 3 s.
            player.baseAttackSpeed *= 3f;
            player.RecalculateStats();
            CharacterBody golem = run.Enemy(0f, 10f, "GolemBody");
            using var hits = new Recorder();
            // Dart keeps the direct hits and leaves out venom ticks, which carry the venom damage
            // type.
            bool Dart(DamageReport r) => !AdventurerVenom.IsVenom(r.damageInfo.damageType);
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(golem).Count(Dart) == 5);
            Assert.Equal(5, golem.GetBuffCount(AdventurerBuffs.venomDebuff));
            Game.Seconds(3.5f);
            Assert.Equal(0, golem.GetBuffCount(AdventurerBuffs.venomDebuff));
            // 3.5 s later every stack has expired and the venom component is gone from the golem.
            Assert.Null(golem.GetComponent<AdventurerVenom>());
            var ticks = hits.hits.Where(h => AdventurerVenom.IsVenom(h.report.damageInfo.damageType)).ToList();
            Assert.All(ticks, t => Assert.Equal(DamageColorIndex.Poison, t.report.damageInfo.damageColorIndex));
            // No two ticks share a time, so the stacks tick together as one hit rather than once
            // per stack.
            Assert.Equal(ticks.Count, ticks.Select(t => t.time).Distinct().Count());
            // All ticks together make 30% of all dart damage.
            Assert.Equal(0.3f * hits.On(golem).Where(Dart).Sum(r => r.damageDealt), ticks.Sum(t => t.report.damageDealt), 2);
            // 30% of a dart over 3 s: nine ticks of 0.3 × 57.6 / 9 while one stack is on.
            Assert.Equal(0.3f * 57.6f / 9f, ticks[0].report.damageDealt, 3);
            // The largest tick carries five stacks, 5 × 1.92 = 9.6.
            Assert.Equal(5f * 0.3f * 57.6f / 9f, ticks.Max(t => t.report.damageDealt), 3);
        }

        [Fact]
        public void VenomFromTwoAdventurersTicksOnceForEachOfThem()
        {
            Run run = Game.Begin();
            var loadout = new Loadout().Choose("RangedWeapon", "AdventurerToxicBlowpipe");
            // Two Adventurers 2 m apart, both with the blowpipe.
            CharacterBody one = run.Player(new Vector3(-1f, 0f, 0f), loadout), two = run.Player(new Vector3(1f, 0f, 0f), loadout);
            Game.Hold(0.1f, KeyCode.LeftShift);
            CharacterBody golem = run.Enemy(0f, 10f, "GolemBody");
            using var hits = new Recorder();
            // Fires until four darts from the pair have landed, 3 s at most; the further 0.4 s
            // lets a tick pass.
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(golem).Count(r => !AdventurerVenom.IsVenom(r.damageInfo.damageType)) == 4, 3f);
            Game.Seconds(0.4f);
            Assert.Equal(4, golem.GetBuffCount(AdventurerBuffs.venomDebuff));
            // The last group of venom reports that share one time, ordered by attacker x so that
            // one comes before two.
            var ticks = hits.hits.Where(h => AdventurerVenom.IsVenom(h.report.damageInfo.damageType)).GroupBy(h => h.time).Last().Select(h => h.report).ToList();
            Assert.Equal(new[] { one, two }, ticks.Select(r => r.attackerBody).OrderBy(b => b.transform.position.x));
            // Each tick carries two stacks, 2 × 1.92 = 3.84, so each Adventurer ticks only for its
            // own stacks.
            Assert.All(ticks, r => Assert.Equal(2f * 0.3f * 57.6f / 9f, r.damageDealt, 3));
        }

        /// Crossbow bolts at fresh Lemurians until one rolls the ruby bolt; the hits of that one.
        static (CharacterBody victim, List<(float time, DamageReport report)> hits) RubyBolt(Run run, string victimName, float health = 0f)
        {
            // Up to 60 attempts, each on a fresh victim at (0, 10).
            for (int shot = 0; shot < 60; shot++)
            {
                CharacterBody victim = run.Enemy(0f, 10f, victimName);
                Engine.Step();
                // The health override is applied after the spawning step.
                if (health > 0f) victim.healthComponent.health = health;
                using var hits = new Recorder();
                Game.FireUntil(KeyCode.Mouse0, () => hits.On(victim).Any());
                Game.Seconds(0.1f);
                // A ruby shows as a second hit on the victim or, when the bolt itself kills, as a
                // dead victim plus a ruby effect; && binds before ||.
                if (hits.On(victim).Count > 1 || !victim.healthComponent.alive && EffectManager.spawned.Any(e => e.name == "AdventurerRubyBoltEffect"))
                    return (victim, hits.hits.Where(h => h.report.victimBody == victim).Select(h => (h.time, h.report)).ToList());
                // Otherwise the victim is removed and 3 s pass before the next shot.
                UnityEngine.Object.Destroy(victim.gameObject);
                Game.Seconds(3f);
            }
            throw new Exception("no ruby bolt in 60 shots");
        }

        [Theory]
        [InlineData("LemurianBody")]
        [InlineData("BeetleQueen2Body")]
        public void ARubyBoltHitsForAFifthOfCurrentHealthAtMostTwelveTimesDamageOnTheNextStep(string victimName)
        {
            Run run = Game.Begin();
            // Seed 1 fixes the run's rolls.
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, "AdventurerArmadylCrossbow", seed: 1);
            // Only log lines written from here on are checked for the mod's ruby bolt message.
            int logged = Game.log.Count;
            (CharacterBody victim, List<(float time, DamageReport report)> hits) = RubyBolt(run, victimName);
            Assert.Equal(2, hits.Count);
            DamageReport bolt = hits[0].report, ruby = hits[1].report;
            // The ruby hit comes exactly one fixed step after the bolt.
            Assert.Equal(hits[0].time + Time.fixedDeltaTime, hits[1].time, 4);
            Assert.Equal(DamageColorIndex.Item, ruby.damageInfo.damageColorIndex);
            // Health left after the bolt: 200 before with 50 dealt leaves 150, so a Lemurian's
            // ruby is 30.
            float left = bolt.combinedHealthBeforeDamage - bolt.damageDealt;
            // The Beetle Queen instead reaches the cap, 12 × the Adventurer's damage.
            Assert.Equal(victimName == "LemurianBody" ? 0.2f * left : 12f * player.damage, ruby.damageDealt, 3);
            Assert.Contains(EffectManager.spawned, e => e.name == "AdventurerRubyBoltEffect");
            // The prediction the mod checks the real hit against held.
            Assert.DoesNotContain(Game.log.Skip(logged), line => line.Contains("ruby bolt"));
        }

        [Fact]
        public void ARubyBoltOnAVictimTheBoltKilledShowsItsPredictedNumber()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, "AdventurerArmadylCrossbow", seed: 1);
            // The game's damage numbers, as the player gets them with the OSRS hitsplats turned off in the options.
            var hitsplats = (ConfigEntry<bool>)ModSettingsManager.options.Select(o => o.entry).First(e => e.Definition.Key == "Hitsplats");
            hitsplats.Value = false;
            try
            {
                (CharacterBody victim, List<(float time, DamageReport report)> hits) = RubyBolt(run, "LemurianBody", 100f);
                Assert.False(victim.healthComponent.alive);
                Assert.Single(hits);
                (float amount, Vector3 position, bool crit, TeamIndex team, DamageColorIndex color) = DamageNumberManager.instance.shown.Last();
                // The last number shown is the predicted ruby, 0.2 of the combined health before
                // the bolt, e.g. 20 for 100.
                Assert.Equal(0.2f * hits[0].report.combinedHealthBeforeDamage, amount, 3);
                Assert.Equal((TeamIndex.Player, DamageColorIndex.Item), (team, color));
            }
            finally { hitsplats.Value = true; }
        }

        [Theory]
        [InlineData("LemurianBody", 1f)]
        [InlineData("GolemBody", 1.2f)]
        [InlineData("BeetleQueen2Body", 1.4f)]
        public void AColossalBladeSwingGrowsWithTheSizeOfTheVictim(string victimName, float factor)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Melee, "AdventurerColossalBlade");
            // The victim stands 2 m ahead, within melee reach.
            CharacterBody victim = run.Enemy(0f, 2f, victimName);
            using var hits = new Recorder();
            Game.FireUntil(KeyCode.Mouse0, () => hits.On(victim).Any());
            DamageReport swing = hits.On(victim).Single();
            // A swing is 23 × damage × size factor, doubled on a crit; a Golem takes 23 × 1.2 =
            // 27.6 × damage.
            Assert.Equal(23f * player.damage * factor * (swing.damageInfo.crit ? 2f : 1f), swing.damageDealt, 2);
        }

        [Fact]
        public void PowerOfDeathHalvesTheDamageTheAdventurerTakesForEightSeconds()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Magic, spec: "AdventurerSpecToxicStaffOfTheDead");
            CharacterBody lemurian = run.Enemy(0f, 3f);
            using var hits = new Recorder();
            // A bite of 20 attributed to the Lemurian, dealt straight to the Adventurer's health
            // component.
            void Bite() => player.healthComponent.TakeDamage(new DamageInfo { damage = 20f, attacker = lemurian.gameObject, position = player.corePosition });
            Bite();
            // Holds the secondary until the buff appears, 2 s at most; the spec spends all of its
            // energy.
            Game.FireUntil(KeyCode.Mouse1, () => player.HasBuff(AdventurerBuffs.powerOfDeathBuff), 2f);
            Assert.Equal(0f, SpecialAttackSkillDef.Energy(player.skillLocator.secondary), 0);
            Bite();
            Game.Seconds(8.02f);
            Bite();
            // The bites deal 20 before the buff, 10 while it is on, and 20 again once the 8 s have
            // passed.
            Assert.Equal(new[] { 20f, 10f, 20f }, hits.On(player).Select(r => r.damageDealt));
        }

        [Fact]
        public void EachVenatorArrowBouncesToTheTwoNearestOtherEnemiesWithinFortyMetresAtTwoThirds()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, spec: "AdventurerSpecVenatorBow");
            CharacterBody first = run.Enemy(0f, 10f), second = run.Enemy(20f, 10f), third = run.Enemy(20f, 45f), beyond = run.Enemy(60f, 45f);
            using var hits = new Recorder();
            Game.FireUntil(KeyCode.Mouse1, () => hits.On(first).Any(), 3f);
            float arrow = hits.On(first).Single().damageDealt;
            // Each arrow hits the first enemy for 3 × damage.
            Assert.Equal(3f * player.damage, arrow, 3);
            // Hop to hop: 20 m to the second, 35 m on to the third, 40+ to the last.
            Assert.Equal(arrow * 2f / 3f, hits.Dealt(second), 3);
            Assert.Equal(arrow * 2f / 3f, hits.Dealt(third), 3);
            Assert.Equal(0f, hits.Dealt(beyond));
            // One tracer and one bounce sound per hop.
            Assert.Equal(2, EffectManager.spawned.Count(e => e.name == "AdventurerVenatorTracer"));
            Assert.True(Game.Posted("OsrsVenatorBounce1") && Game.Posted("OsrsVenatorBounce2"));
            // The bow shoots two arrows.
            Game.Seconds(3f);
            Assert.Equal(new[] { arrow, arrow }, hits.On(first).Select(r => r.damageDealt));
        }

        [Fact]
        public void ADarkBowShotDamagesItsTargetThroughArmourWhenTheOrbArrives()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, spec: "AdventurerSpecDarkBow");
            CharacterBody golem = run.Enemy(0f, 20f, "GolemBody");
            // The golem's armour is raised to 100 before anything is recorded.
            golem.baseArmor = 100f;
            golem.RecalculateStats();
            using var hits = new Recorder();
            var tracers = new List<(float time, float flight)>();
            // The secondary is held only for the first step and is released for the rest of the
            // 250 steps.
            Input.held.Add(KeyCode.Mouse1);
            for (int i = 0; i < 250; i++)
            {
                Engine.Step();
                // Records each newly spawned tracer once, with the time it appeared and its
                // genericFloat, read as the flight time.
                foreach (var (_, data) in EffectManager.spawned.Where(e => e.name == "AdventurerDarkBowTracer").Skip(tracers.Count))
                    tracers.Add((Time.time, data.genericFloat));
                Input.held.Clear();
            }
            Assert.Equal(2, tracers.Count);
            var shots = hits.hits.Where(h => h.report.victimBody == golem).ToList();
            Assert.Equal(2, shots.Count);
            for (int i = 0; i < 2; i++)
            {
                // Each shot lands at its tracer's time plus flight, within 0.021 s.
                Assert.Equal(tracers[i].time + tracers[i].flight, shots[i].time, 0.021f);
                // 4.75x each, armour (which would halve it) ignored.
                Assert.Equal(4.75f * player.damage, shots[i].report.damageDealt, 3);
            }
            Assert.Equal(2, EffectManager.spawned.Count(e => e.name == "AdventurerDarkBowImpact"));
        }

        /// Three Lemurians under the Adventurer's aim, and the barrage of the given spec cast on them.
        static (CharacterBody player, CharacterBody[] enemies, Recorder hits) Barrage(string spec, bool scepter, Action<CharacterBody> before = null)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Magic, spec: spec);
            // The scepter is given before the enemies spawn.
            if (scepter) Game.GiveScepter(player);
            CharacterBody[] enemies = { run.Enemy(0f, 15f), run.Enemy(3f, 17f), run.Enemy(-3f, 13f) };
            // before runs after the enemies spawn and before any firing, so a test can set up the
            // player.
            before?.Invoke(player);
            // The Recorder is returned undisposed; callers own it and wrap it in using.
            var hits = new Recorder();
            // Fires the secondary until every enemy has been hit, 6 s at most.
            Game.FireUntil(KeyCode.Mouse1, () => enemies.All(e => hits.On(e).Any()), 6f);
            return (player, enemies, hits);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnIceBarrageFreezesItsVictimsTwiceAsLongWithTheScepter(bool scepter)
        {
            (_, CharacterBody[] enemies, Recorder hits) = Barrage("AdventurerSpecIceBarrage", scepter);
            using (hits)
                Assert.All(enemies, e =>
                {
                    // Each victim is frozen for 2 s, or 4 s with the scepter, to one decimal, from
                    // a single hit.
                    Assert.Equal(scepter ? 4f : 2f, e.GetComponent<SetStateOnHurt>().frozenTimer, 1);
                    Assert.Single(hits.On(e));
                });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ABloodBarrageOnThreeEnemiesHealsAQuarterOfWhatTheyLostAtMostAFifthOfHealthTimesTheScepter(bool scepter)
        {
            var heals = new List<float>();
            CharacterBody owner = null;
            // owner stays null until the hook sets it, so heals from before the barrage are not
            // counted.
            Action<HealthComponent, float> healed = (target, amount) => { if (owner && target == owner.healthComponent) heals.Add(amount); };
            HealLog.onHealed += healed;
            try
            {
                (CharacterBody player, CharacterBody[] enemies, Recorder hits) = Barrage("AdventurerSpecBloodBarrage", scepter, p =>
                {
                    owner = p;
                    // 80 self-damage that bypasses armour leaves missing health to heal.
                    p.healthComponent.TakeDamage(new DamageInfo { damage = 80f, attacker = p.gameObject, damageType = DamageType.BypassArmor });
                });
                using (hits)
                {
                    float lost = enemies.Sum(hits.Dealt);
                    // The total lost is three blasts of 4 × damage each.
                    Assert.Equal(3f * 4f * player.damage, lost, 2);
                    // Three blasts of 48: a quarter is 36, over the 22 of a fifth of 110 but under the 44 with the scepter.
                    Assert.Equal(scepter ? lost / 4f : 0.2f * player.healthComponent.fullHealth, heals.Single(), 3);
                }
            }
            finally { HealLog.onHealed -= healed; }
        }

        [Theory]
        [InlineData(false, 0.8f)]
        [InlineData(true, 0.6f)]
        public void AShadowBarrageWeakensItsVictimsForSixSecondsTwiceAsMuchWithTheScepter(bool scepter, float damageLeft)
        {
            (_, CharacterBody[] enemies, Recorder hits) = Barrage("AdventurerSpecShadowBarrage", scepter);
            using (hits)
            {
                // With the scepter its own debuff applies in place of the normal one.
                BuffDef debuff = scepter ? AdventurerBuffs.shadowBarrageScepterDebuff : AdventurerBuffs.shadowBarrageDebuff;
                Engine.Step();
                foreach (CharacterBody enemy in enemies)
                {
                    Assert.True(enemy.HasBuff(debuff));
                    Assert.Equal(scepter, !enemy.HasBuff(AdventurerBuffs.shadowBarrageDebuff));
                    // Enemy damage of 12 drops to 9.6 without the scepter and to 7.2 with it.
                    Assert.Equal(12f * damageLeft, enemy.damage, 3);
                }
                // After 6 s, damage is back to 12 and speed has risen by the slow factor.
                float slowed = enemies[0].moveSpeed;
                Game.Seconds(6f);
                Assert.All(enemies, e => Assert.Equal(12f, e.damage, 3));
                Assert.Equal(slowed * (1f + AdventurerStaticValues.shadowBarrageSlow), enemies[0].moveSpeed, 3);
            }
        }

        [Fact]
        public void ASmokeBarrageBlightsItsVictimsForHalfTheBlast()
        {
            (_, CharacterBody[] enemies, Recorder hits) = Barrage("AdventurerSpecSmokeBarrage", false);
            using (hits)
            {
                // The blast on the first enemy is the reference for every enemy's blight.
                float blast = hits.Dealt(enemies[0]);
                Assert.All(enemies, e => Assert.True(e.GetComponent<DotController>().HasDotActive(DotController.DotIndex.Blight)));
                // 4.5 s lets every blight run out.
                Game.Seconds(4.5f);
                foreach (CharacterBody enemy in enemies)
                {
                    Assert.False(enemy.GetComponent<DotController>().HasDotActive(DotController.DotIndex.Blight));
                    // Twelve ticks of a 0.333 s blight make 3.996 s; the 0.004 left is one last tick, which armour rounds up to 1.
                    Assert.InRange(hits.On(enemy).Where(r => r.dotType == DotController.DotIndex.Blight).Sum(r => r.damageDealt), blast / 2f, blast / 2f + 1f);
                }
            }
        }
    }
}
