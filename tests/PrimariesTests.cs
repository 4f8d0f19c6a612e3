/*
 * Checks the Adventurer's primary attacks across the melee, ranged and magic rows, along with the
 * loadout rows, Switch Style, the style stat hook and the timing rules that the primaries rely on.
 * Each test starts a run with Game.Begin, arms the player with ArmedAdventurer and places an enemy
 * with run.Enemy. It drives input through Game.Hold, Input.held and Engine.Step, and reads entered
 * states, hits and damage reports back from a Recorder. Damage is checked against the weapon
 * coefficient times attacker damage times the armour factor.
 */
using System;
using System.Linq;
using EntityStates;
using OldSchoolRain.Modules.BaseStates;
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;
using SV = OldSchoolRain.Survivors.Adventurer.AdventurerStaticValues;

namespace OldSchoolRain.Tests
{
    public class PrimariesTests
    {
        /// <summary>
        /// Casts the current primary skill def to IAdventurerWeaponSkill, so this throws if the
        /// primary is not one of the weapon skills.
        /// </summary>
        static AdventurerWeaponDef Primary(CharacterBody body) => ((IAdventurerWeaponSkill)body.skillLocator.primary.skillDef).weapon;

        /// What the stand-in game's armour makes of a hit.
        static float Armour(float armor) => 100f / (100f + armor);

        /// <summary>
        /// Steps fixed ticks until done returns true or the time runs out, without failing on
        /// timeout; the assertions that follow catch that. For example, with a fixedDeltaTime of
        /// 0.02, 5 s allows up to 250 steps.
        /// </summary>
        static void StepUntil(Func<bool> done, float seconds = 5f)
        {
            for (int i = 0; i < seconds / Time.fixedDeltaTime && !done(); i++) Engine.Step();
        }

        /// <summary>
        /// Compares to two decimals. For example, a coefficient of 2 and attacker damage of 12
        /// against armour 20 give 24 × 100/120 = 20.
        /// </summary>
        static void AssertHit(DamageReport hit, AdventurerWeaponDef weapon, CharacterBody attacker, float armor)
            => Assert.Equal(weapon.damageCoefficient * attacker.damage * Armour(armor), hit.damageDealt, 2);

        // ---- melee row ----

        [Fact]
        public void HoldingPrimaryInMeleeSwingsTheScimitarsTwoStepComboForItsCoefficient()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer();
            CharacterBody lemurian = run.Enemy(0f, 2f);
            // With no weapon chosen, the melee row's primary is the dragon scimitar.
            Assert.Same(AdventurerWeapons.dragonScimitar, Primary(player));
            using var seen = new Recorder(player);
            Game.Hold(4f, KeyCode.Mouse0);

            // Holding for 4 s yields exactly two swings, step 0 then step 1, and each swing hits
            // once.
            Assert.Equal(new[] { 0, 1 }, seen.Entered<SlashCombo>().Select(s => s.swingIndex));
            Assert.Equal(2, seen.hits.Count);
            Assert.All(seen.reports, h => AssertHit(h, AdventurerWeapons.dragonScimitar, player, lemurian.armor));
            // Each swing posts its attack sound once and spawns one swing effect.
            Assert.Equal(2, AkSoundEngine.posted.Count(p => p == AdventurerWeapons.dragonScimitar.attackSound));
            Assert.Equal(2, EffectManager.spawned.Count(e => e.name == AdventurerAssets.swordSwingEffect.name));
        }

        [Theory]
        [InlineData("AdventurerSlash", 4f, false)]
        [InlineData("AdventurerWhip", 4f, true)]
        [InlineData("AdventurerWhip", -1.5f, false)]
        public void TheWhipsOwnHitboxReachesTwiceTheSwordAndNotBehind(string weapon, float enemyZ, bool hits)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Melee, weapon);
            CharacterBody lemurian = run.Enemy(0f, enemyZ);
            using var seen = new Recorder(player);
            Game.Hold(2f, KeyCode.Mouse0);

            // Two seconds of holding start exactly one melee attack, so the hit count reflects a
            // single swing.
            Assert.Single(seen.Entered<PrimaryMeleeAttack>());
            Assert.Equal(hits ? 1 : 0, seen.hits.Count);
            if (hits) AssertHit(seen.hits[0].report, AdventurerWeapons.abyssalWhip, player, lemurian.armor);
        }

        [Theory]
        [InlineData("AdventurerMaul", true)]
        [InlineData("AdventurerColossalBlade", false)]
        public void TheHeavyWeaponsSwingForTheirCoefficientAndTheMaulStuns(string weapon, bool stuns)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Melee, weapon);
            CharacterBody lemurian = run.Enemy(0f, 2f);
            using var seen = new Recorder(player);
            // The key is held until the first hit lands, not for a fixed time, and is released
            // right after.
            Input.held.Add(KeyCode.Mouse0);
            StepUntil(() => seen.hits.Count > 0);
            Input.held.Clear();

            DamageReport hit = Assert.Single(seen.reports);
            AssertHit(hit, Primary(player), player, lemurian.armor);
            // A stun shows both as the SetStateOnHurt flag and as the Body machine leaving
            // GenericCharacterMain.
            Assert.Equal(stuns, lemurian.GetComponent<SetStateOnHurt>().isStunned);
            Assert.Equal(stuns, !(EntityStateMachine.FindByCustomName(lemurian.gameObject, "Body").state is GenericCharacterMain));
        }

        // ---- ranged and magic rows ----

        [Theory]
        [InlineData(1, "AdventurerArrow")]
        [InlineData(1, "AdventurerToxicBlowpipe")]
        [InlineData(1, "AdventurerArmadylCrossbow")]
        [InlineData(1, "AdventurerChinchompa")]
        [InlineData(2, "AdventurerFireBolt")]
        [InlineData(2, "AdventurerEarthSurge")]
        [InlineData(2, "AdventurerWaterSurge")]
        [InlineData(2, "AdventurerWindSurge")]
        [InlineData(2, "AdventurerSanguinestiStaff")]
        [InlineData(2, "AdventurerTumekensShadow")]
        public void EachProjectileWeaponsProjectileReachesTheEnemyForItsCoefficient(int style, string weapon)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer((CombatStyle)style, weapon);
            CharacterBody lemurian = run.Enemy(0f, 20f);
            // Confirms that the weapon row actually set this primary before firing.
            Assert.Equal(weapon, player.skillLocator.primary.skillDef.skillName);
            AdventurerWeaponDef def = Primary(player);
            float armor = lemurian.armor;
            using var seen = new Recorder(player);
            Game.Hold(0.1f, KeyCode.Mouse0);
            // A 0.1 s tap fires once, and the 3 s wait gives the projectile time to cover the 20
            // units.
            Game.Seconds(3f);

            // Instantiate adds "(Clone)" to a copy's name, so this picks out hits dealt by the
            // spawned projectile.
            DamageReport hit = seen.hits.First(h => h.inflictor == def.projectile.name + "(Clone)").report;
            AssertHit(hit, def, player, armor);
            // The hit must be tagged with the Primary damage source.
            Assert.Equal(DamageSource.Primary, hit.damageInfo.damageType.damageSource);
        }

        [Fact]
        public void UnderRigourTheChinchompaThrowsTheBlackOne()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Ranged, "AdventurerChinchompa");
            run.Enemy(0f, 20f);
            // In the ranged style, a short R press turns on Rigour.
            Game.Hold(0.04f, KeyCode.R);
            Assert.True(player.HasBuff(AdventurerBuffs.rigourBuff));
            using var seen = new Recorder(player);
            Game.Hold(0.1f, KeyCode.Mouse0);
            Game.Seconds(2f);

            var (_, hit, inflictor) = seen.hits.First(h => h.inflictor != null);
            Assert.Equal(AdventurerAssets.blackChinchompaProjectile.name + "(Clone)", inflictor);
            // No armour factor is applied here; the expected value is doubled when the hit was a
            // crit.
            Assert.Equal(AdventurerWeapons.chinchompa.damageCoefficient * player.damage * (hit.damageInfo.crit ? 2f : 1f), hit.damageDealt, 2);
        }

        // ---- loadout rows and Switch Style ----

        [Theory]
        [InlineData(null, "AdventurerSlash")]
        [InlineData("AdventurerWhip", "AdventurerWhip")]
        public void TheMeleeWeaponRowPicksThePrimary(string chosen, string primary)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer(CombatStyle.Melee, chosen);
            GenericSkill slot = player.skillLocator.primary;
            Assert.Equal(primary, slot.skillDef.skillName);
            Assert.NotSame(slot.baseSkill, slot.skillDef);  // an override on top of the primary's own skill
            using var seen = new Recorder(player);
            Game.Hold(0.1f, KeyCode.Mouse0);
            // The Weapon machine enters the state type that the overriding skill def activates.
            Assert.IsType(slot.skillDef.activationState.stateType, seen.states.Single(s => s.machine == "Weapon").state);
        }

        [Fact]
        public void SwitchStyleCyclesTheStylesWithOneBuffAndTheRowsWeapons()
        {
            Run run = Game.Begin();
            var loadout = new Loadout().Choose("MeleeWeapon", "AdventurerWhip").Choose("RangedWeapon", "AdventurerToxicBlowpipe").Choose("MagicWeapon", "AdventurerTumekensShadow");
            CharacterBody player = run.ArmedAdventurer(loadout: loadout);
            BuffDef[] styleBuffs = { AdventurerBuffs.meleeStyleBuff, AdventurerBuffs.rangedStyleBuff, AdventurerBuffs.magicStyleBuff };
            AdventurerWeaponDef[] weapons = { AdventurerWeapons.abyssalWhip, AdventurerWeapons.toxicBlowpipe, AdventurerWeapons.tumekensShadow };
            string[] sounds = { "OsrsEquipSword", "OsrsEquipRanged", "OsrsEquipStaff" };

            // Four passes go melee, ranged, magic and back to melee, so the wrap from magic to
            // melee is checked too.
            for (int i = 0; i < 4; i++)
            {
                int style = i % 3, next = (i + 1) % 3;
                Assert.Equal((CombatStyle)style, player.GetComponent<AdventurerStyleController>().style);
                // Exactly one style buff is present, and it has a single stack.
                Assert.Equal(new[] { styleBuffs[style] }, styleBuffs.Where(player.HasBuff));
                Assert.Equal(1, player.GetBuffCount(styleBuffs[style]));
                Assert.Same(weapons[style].skillDef, player.skillLocator.primary.skillDef);
                // The utility slot shows the icon of the weapon that the next style will use.
                Assert.Same(weapons[next].switchIcon, player.skillLocator.utility.icon);
                Assert.Equal("icon_switch_to_" + new[] { "toxic_blowpipe", "tumekens_shadow", "abyssal_whip" }[style], player.skillLocator.utility.icon.name);
                // Clearing the posted sounds lets Posted see only the equip sound that this switch
                // plays.
                AkSoundEngine.posted.Clear();
                Game.SwitchStyle();
                Assert.True(Game.Posted(sounds[next]));
            }
        }

        // ---- the stat hook ----

        [Theory]
        [InlineData(0, SV.meleeArmorBonus, 1f + SV.meleeMoveSpeedBonus, 1f)]
        [InlineData(1, 0f, 1f + SV.rangedMoveSpeedBonus, 1f)]
        [InlineData(2, 0f, 1f, SV.magicCooldownMultiplier)]
        public void EachStylesBuffChangesTheBodysStats(int style, float armor, float moveSpeed, float cooldowns)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer((CombatStyle)style);
            Assert.Equal(player.baseArmor + armor, player.armor, 3);
            Assert.Equal(player.baseMoveSpeed * moveSpeed, player.moveSpeed, 3);
            Assert.All(player.skillLocator.allSkills, s => Assert.Equal(cooldowns, s.cooldownScale, 3));
        }

        // ---- the rules the primaries rest on ----

        [Fact]
        public void AStunThatCutsASwingShortDoesNotLetTheNextOneStartBeforeItsTime()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer();
            CharacterBody lemurian = run.Enemy(0f, 2f);
            using var seen = new Recorder(player);
            Input.held.Add(KeyCode.Mouse0);
            // The stun lands five ticks into the first swing and cuts it short.
            Engine.Step(5);
            player.healthComponent.TakeDamage(new DamageInfo { damage = 1f, attacker = lemurian.gameObject, damageType = DamageType.Stun1s });
            Game.Seconds(3f);
            Input.held.Clear();

            SlashCombo[] swings = seen.Entered<SlashCombo>().ToArray();
            Assert.Equal(2, swings.Length);
            float first = seen.TimeOf(swings[0]), second = seen.TimeOf(swings[1]);
            // Up again long before the second swing: the swing's own time held it back.
            Assert.Contains(seen.states, s => s.machine == "Body" && s.state is GenericCharacterMain && s.time < second - 1f);
            // The second swing starts within the first swing's duration, allowing one tick early
            // or two ticks late.
            Assert.InRange(second - first, swings[0].duration - Time.fixedDeltaTime, swings[0].duration + 2f * Time.fixedDeltaTime);
        }

        [Theory]
        [InlineData(0.5f, 1)]
        [InlineData(2f, 0)]
        public void TheComboStepResetsOnlyAfterTheGraceTime(float graceFraction, int secondStep)
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer();
            float grace = ((SteppedSkillDef)player.skillLocator.primary.skillDef).stepGraceDuration;
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            using var seen = new Recorder(player);
            Game.Hold(0.04f, KeyCode.Mouse0);
            // The wait is measured from when the Weapon machine is back in its main state.
            StepUntil(weapon.IsInMainState);
            Game.Seconds(graceFraction * grace);
            Game.Hold(0.04f, KeyCode.Mouse0);
            Assert.Equal(new[] { 0, secondStep }, seen.Entered<SlashCombo>().Select(s => s.swingIndex));
        }

        [Fact]
        public void ASpecialTappedBeforeTheHitWaitsForTheHitWindowToClose()
        {
            Run run = Game.Begin();
            CharacterBody player = run.ArmedAdventurer();
            run.Enemy(0f, 2f);
            using var seen = new Recorder(player);
            Input.held.Add(KeyCode.Mouse0);
            // The special is pressed for a single tick, three ticks into the swing and before the
            // hit.
            Engine.Step(3);
            Input.held.Add(KeyCode.Mouse1);
            Engine.Step();
            Input.held.Remove(KeyCode.Mouse1);
            Game.Seconds(2f);
            Input.held.Clear();

            SlashCombo swing = seen.Entered<SlashCombo>().First();
            float special = seen.TimeOf(seen.Entered<SpecialAttack>().Single());
            // The special starts only after the swing's first hit, and within the swing's duration
            // from the swing's start.
            Assert.True(seen.hits[0].time < special);
            Assert.InRange(special - seen.TimeOf(swing), 0f, swing.duration);
        }
    }
}
