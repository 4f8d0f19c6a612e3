// The Adventurer's AI master (AdventurerAI's drivers and AdventurerAIStyle) fighting an enemy that stands still.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class AiTests : IDisposable
    {
        const string MasterName = "OSRSAdventurerMonsterMaster";
        readonly List<(float time, string machine, Type state)> entered = new List<(float, string, Type)>();
        CharacterMaster master;
        CharacterBody body, enemy;
        AdventurerStyleController styles;
        float start;

        public AiTests() { StateLog.onStateEntered += Record; }
        public void Dispose() { StateLog.onStateEntered -= Record; }

        void Record(EntityStateMachine machine, EntityState state)
        {
            if (master && machine.gameObject == master.GetBodyObject()) entered.Add((Time.fixedTime, machine.customName, state.GetType()));
        }

        /// The AI master (Monster team) at the origin, a Lemurian without AI (Player team) `distance` m ahead; with
        /// `drain` the special attack bar starts empty, so the primaries are seen.
        void Spawn(float distance, bool drain = false, Loadout loadout = null)
        {
            Run run = Game.Begin();
            start = Time.fixedTime;
            master = run.SpawnMaster(MasterName, Vector3.zero, TeamIndex.Monster, loadout);
            body = master.GetBody();
            styles = body.GetComponent<AdventurerStyleController>();
            if (drain) body.skillLocator.secondary.stock = 0;
            enemy = run.SpawnBody("LemurianBody", new Vector3(0f, 0f, distance), TeamIndex.Player);
        }

        /// Puts the enemy `distance` m from the Adventurer, the way it already lies.
        void Place(float distance)
        {
            Vector3 away = enemy.transform.position - body.transform.position;
            away.y = 0f;
            enemy.transform.position = body.transform.position + away.normalized * distance;
        }

        /// Steps until `done` holds (false after `seconds`), keeping the enemy `keep` m away unless NaN.
        bool Fight(float keep, float seconds, Func<bool> done = null)
        {
            for (float t = 0f; t < seconds; t += Time.fixedDeltaTime)
            {
                if (!float.IsNaN(keep)) Place(keep);
                Engine.Step();
                if (done != null && done()) return true;
            }
            return false;
        }

        float FirstEntered(Type state, float after = 0f) => entered.Where(e => e.state == state && e.time > after).Select(e => e.time).DefaultIfEmpty(float.NaN).First();
        Type Primary(CombatStyle style) => styles.ChosenPrimary(style).activationState.stateType;
        string Driver => master.GetComponent<BaseAI>().selectedSkilldriver?.customName;

        [Theory]
        [InlineData(60f, 5f, CombatStyle.Melee)]
        [InlineData(5f, 60f, CombatStyle.Ranged)]
        [InlineData(5f, 25f, CombatStyle.Magic)]
        public void TheStyleFollowsTheEnemysDistanceAndItsWeaponHits(float from, float to, CombatStyle style)
        {
            Spawn(from, drain: true);
            Fight(from, 3f);
            Assert.NotEqual(style, styles.style);
            float moved = Time.fixedTime, health = enemy.healthComponent.health;
            Place(to);
            Assert.True(Fight(float.NaN, 3f, () => styles.style == style && entered.Any(e => e.time > moved && e.state == Primary(style))));
            Assert.Equal(AdventurerAI.primaryDriverName, Driver);
            Assert.True(Fight(float.NaN, 3f, () => enemy.healthComponent.health < health - 20f), "the enemy took no hit");
        }

        [Theory]
        [InlineData(5f, 11f, CombatStyle.Melee)]
        [InlineData(25f, 9f, CombatStyle.Magic)]
        [InlineData(25f, 41f, CombatStyle.Magic)]
        [InlineData(60f, 39f, CombatStyle.Ranged)]
        public void WithinTwoMetresOfAThresholdItKeepsItsStyle(float from, float to, CombatStyle style)
        {
            Spawn(from);
            Fight(from, 3f);
            Assert.Equal(style, styles.style);
            Assert.False(Fight(to, 4f, () => styles.style != style));
        }

        // Under half health the prayer driver prays before any special; above, the prayer only follows a special.
        [Theory]
        [InlineData(0.45f, true)]
        [InlineData(0.55f, false)]
        public void AtHalfHealthItPrays(float health, bool praysFirst)
        {
            Spawn(5f);
            Engine.Step();
            body.healthComponent.health = body.healthComponent.fullHealth * health;
            Assert.True(Fight(5f, 1f, () => AdventurerBuffs.GetActivePrayer(body) == AdventurerBuffs.pietyBuff));
            Assert.Equal(praysFirst, float.IsNaN(FirstEntered(typeof(SpecialAttack))));
        }

        // The damaging claws (melee's default) bring a prayer within 0.5 s; the toxic staff's self-buff does not.
        [Theory]
        [InlineData(5f, null, true)]
        [InlineData(25f, "AdventurerSpecToxicStaffOfTheDead", false)]
        public void AfterADamagingSpecialItPrays(float distance, string magicSpec, bool prays)
        {
            Spawn(distance, drain: true, loadout: magicSpec == null ? null : new Loadout().Choose("MagicSpec", magicSpec));
            Fight(distance, 3f, () => styles.style == (distance < 10f ? CombatStyle.Melee : CombatStyle.Magic));
            body.skillLocator.secondary.stock = 1;
            Assert.True(Fight(distance, 3f, () => !float.IsNaN(FirstEntered(typeof(SpecialAttack)))));
            float spec = FirstEntered(typeof(SpecialAttack));
            Fight(distance, 0.5f);
            Assert.Equal(prays, FirstEntered(typeof(StylePrayer)) - spec <= 0.5f);
            Assert.Equal(prays, AdventurerBuffs.GetActivePrayer(body) != null);
        }

        // Melee to magic takes two presses: the first (to ranged) waits only 0.3 s; one that lands waits 2 s.
        [Fact]
        public void AnIntermediateSwitchWaitsLessThanOneThatLands()
        {
            Spawn(5f);
            Fight(5f, 1f);
            Assert.True(Fight(25f, 1f, () => styles.style == CombatStyle.Magic));
            float[] presses = entered.Where(e => e.state == typeof(SwitchStyle)).Select(e => e.time).ToArray();
            Assert.Equal(2, presses.Length);
            Assert.InRange(presses[1] - presses[0], 0.28f, 0.4f);
            Assert.True(Fight(5f, 2.5f, () => styles.style == CombatStyle.Melee));
            Assert.InRange(FirstEntered(typeof(SwitchStyle), presses[1]) - presses[1], 1.98f, 2.1f);
        }

        [Fact]
        public void TheSpecialWaitsUntilItAimsAtAnEnemyBehind()
        {
            Spawn(-5f);
            Assert.True(Fight(5f, 1f, () => !float.IsNaN(FirstEntered(typeof(SpecialAttack)))));
            Assert.True(Vector3.Angle(enemy.corePosition - body.corePosition, body.inputBank.aimDirection) < 10f);
            Assert.True(FirstEntered(typeof(SpecialAttack)) - start > 0.4f, "the special was spent facing away");
        }

        // Ranged and magic need the enemy in sight: behind a wall the AI neither shoots nor casts, it only chases.
        [Fact]
        public void BehindAWallItHoldsItsFire()
        {
            Spawn(25f);
            Run.instance.AddWall(new Vector3(0f, 1f, 23f), new Vector3(60f, 20f, 1f));
            Assert.False(Fight(float.NaN, 2f, () => entered.Any(e => e.machine == "Weapon" && e.state != typeof(Idle))));
            Assert.Equal(CombatStyle.Magic, styles.style);
            Assert.Equal("Chase", Driver);
        }
    }
}
