/*
 * Holds the Adventurer's tuning numbers as public constants and static read-only values in one
 * static class, whose only method is SpecRecharge. Plain numbers and strings are const, so C#
 * copies their values into every calling assembly at compile time, and a change needs those
 * callers rebuilt. Color, Vector2, Vector3, EffectTint and array values cannot be const, so they
 * are built once, when the class is first used. Groups run from attack timing and damage, through
 * ranged, magic and special-attack figures, to prayers, the special bar, bots and effects. Many
 * values come in related sets, such as start and end pairs and parallel arrays, which need editing
 * together.
 */
using System;
using UnityEngine;
using OldSchoolRain.Modules;
using RoR2.Audio;

namespace OldSchoolRain.Survivors.Adventurer
{
    /// <summary>
    /// Static, so callers read every value as AdventurerStaticValues.name without creating an
    /// instance.
    /// </summary>
    public static class AdventurerStaticValues
    {
        // ===== Combat bonuses and RS mechanics =====
        // Switching to a melee style grants a flat armor bonus while that style is active.
        public const float meleeArmorBonus = 25f;
        // Flat base move speed while a melee style is active.
        public const float meleeMoveSpeedBonus = 0.1f;
        // Flat base move speed while a ranged style is active.
        public const float rangedMoveSpeedBonus = 0.25f;
        // Magic weapons reload (attack speed) at 85% of their normal cooldown.
        public const float magicCooldownMultiplier = 0.85f;
        // One RS game tick.
        public const float tickSeconds = 0.6f;
        // Dying is deferred by a beat so the player sees their weapon's death animation.
        public const float deathAnimationDelay = 0.6f;
        // Attack hit counts and timing windows per weapon.
        public const int scimitarTicks = 4;
        /// <summary>
        /// These are whole-tick counts. Read against tickSeconds, shortbowTicks gives 3 × 0.6 = 1.8
        /// s and maulTicks gives 6 × 0.6 = 3.6 s.
        /// </summary>
        public const int shortbowTicks = 3;
        public const int surgeTicks = 5;
        public const int clawsTicks = 4;
        public const int venatorTicks = 4;
        public const int barrageTicks = 5;
        public const int whipTicks = 4;
        public const int maulTicks = 6;
        public const int agsSpecTicks = 6;
        public const int ddsSpecTicks = 4;
        public const int blowpipeTicks = 2;
        public const int sanguinestiTicks = 4;
        public const int nightmareSpecTicks = 5;
        public const int sotdSpecTicks = 2;
        public const int tumekensShadowTicks = 5;
        public const int crossbowTicks = 5;
        public const int chinchompaTicks = 3;
        public const int colossalTicks = 6;
        // Fraction of the animation within which a hit lands.
        public const float slashHitStart = 0.5f;
        /// <summary>
        /// Each start and end pair bounds one window, so start must stay below end. Slash lands
        /// between 0.5 and 0.6 and whip between 0.34 and 0.42, while maul and colossal share 0.8 to
        /// 0.92.
        /// </summary>
        public const float slashHitEnd = 0.6f;
        public const float whipHitStart = 0.34f;
        public const float whipHitEnd = 0.42f;
        public const float maulHitStart = 0.8f;
        public const float maulHitEnd = 0.92f;
        public const float colossalHitStart = 0.8f;
        public const float colossalHitEnd = 0.92f;
        public const float colossalWindupSoundTime = 0.14f;
        /// <summary>
        /// The AGS values keep the order sound 0.6, hit 0.72, end 1.56. The end time and
        /// nightmareSpecHitTime 1.14 both exceed 1, so these times are not fractions on the 0 to 1
        /// scale that the windows above use.
        /// </summary>
        public const float agsSpecHitTime = 0.72f;
        public const float agsSpecSoundTime = 0.6f;
        public const float agsSpecEndTime = 1.56f;
        public const float arrowReleaseTime = 0.32f;
        public const float venatorSecondShotDelay = 0.15f;
        public const float surgeReleaseTime = 0.56f;
        public const float barrageCastTime = 0.66f;
        public const float sanguinestiReleaseTime = 0.68f;
        public const float nightmareSpecHitTime = 1.14f;
        public const float tumekensShadowReleaseTime = 1.0f;
        public const float clawsSoundLead = 0.1f;
        // Melee damage coefficients.
        public const float swordDamageCoefficient = 15f;
        public const float whipDamageCoefficient = 15f;
        /// <summary>
        /// Maul and colossal share 23 and whip matches sword at 15, but each is its own constant,
        /// so changing one leaves its twin as it was.
        /// </summary>
        public const float maulDamageCoefficient = 23f;
        public const float colossalDamageCoefficient = 23f;
        // Target-size multipliers.
        public const float colossalGolemMultiplier = 1.2f;
        /// <summary>
        /// Applied to a 23 coefficient, the golem multiplier gives 23 × 1.2 = 27.6 and the large
        /// multiplier gives 23 × 1.4 = 32.2.
        /// </summary>
        public const float colossalLargeMultiplier = 1.4f; 
        public const float whipHitboxWidth = 0.35f;
        public const float whipHitboxReach = 2f; 
        // Ranged damage coefficients and homing tuning.
        public const float arrowDamageCoefficient = 9.5f;
        public const float arrowSpeed = 150f;
        public const float arrowHomingRange = 50f;
        public const float arrowHomingCone = 6f;
        public const float arrowHomingTurnSpeed = 20f;
        public const float blowpipeDamageCoefficient = 4.8f;
        public const float blowpipeReleaseTime = 0.3f;
        public const float blowpipeDartSpeed = 150f;
        public const float blowpipeMaxRange = 80f;
        public const float blowpipeHomingTurnSpeed = 40f;
        public const float blowpipeVenomFraction = 0.3f;
        public const float blowpipeVenomDuration = 3f;
        public const float crossbowDamageCoefficient = 14f;
        public const float crossbowReleaseTime = 0.68f;
        public const float crossbowBoltSpeed = 160f;
        // Ruby bolts (e): a shot may detonate for a burst.
        public const float rubyBoltChance = 0.1f;
        /// <summary>
        /// With a 0.1 chance, about one shot in ten on average meets the detonation roll.
        /// </summary>
        public const float rubyBoltHealthFraction = 0.2f;
        public const float rubyBoltMaxCoefficient = 12f;
        public const float chinchompaDamageCoefficient = 8.55f;
        public const float chinchompaReleaseTime = 0.4f;
        public const float chinchompaSpeed = 100f;
        public const float chinchompaMaxRange = 80f;
        public const float chinchompaSplashRadius = 5f;
        public const float chinchompaSplashFraction = 0.5f;
        public const float chinchompaSplashProcCoefficient = 0.5f;
        public const float boltDamageCoefficient = 12f;
        public const float boltSpeed = 70f;
        public const float boltLifetime = 4f;
        public const float boltHomingRange = 60f;
        public const float boltHomingCone = 20f;
        public const float boltHomingTurnSpeed = 60f;
        public const float surgeBurnFraction = 1f;
        public const float surgeBurnDuration = 4f;
        public const float surgeCastSpotanimHeight = 100f;
        public const float surgeLightRange = 6f;
        public const float surgeLightIntensity = 3f;
        /// <summary>
        /// The three-argument Unity Color leaves alpha at 1. The components give an orange light.
        /// </summary>
        public static readonly Color surgeLightColor = new Color(1f, 0.55f, 0.2f);
        public const float earthSurgeDamageCoefficient = 20f;
        public const float earthSurgeArmorReduction = 20f;
        public const float earthSurgeDebuffDuration = 4f;
        public const float waterSurgeDamageCoefficient = 23f;
        /// <summary>
        /// Water splash repeats the chinchompa splash values (radius 5, fraction 0.5, proc 0.5) as
        /// separate constants, so tuning one splash does not move the other.
        /// </summary>
        public const float waterSplashRadius = 5f;
        public const float waterSplashFraction = 0.5f;
        public const float waterSplashProcCoefficient = 0.5f;
        public const float windSurgeDamageCoefficient = 22.5f;
        public const float windSurgeKnockSpeed = 12f;
        public const float windSurgeKnockLift = 10f;
        public const float windSurgeCorpseSpeed = 10f;
        public const float windSurgeCorpseLift = 9f;
        public const float windSurgeStunRadius = 5f;
        public const float windSurgeStunDuration = 0.1f;
        // Secondary area hits are knocked at half the primary hit's speed and lift.
        public const float windSurgeAreaKnockScale = 0.5f;
        public const float sanguinestiDamageCoefficient = 18.5f;
        /// <summary>
        /// This chance is above 1, so it is not on the 0 to 1 scale that rubyBoltChance uses.
        /// </summary>
        public const float sanguinestiHealChance = 16.67f;
        public const float sanguinestiHealFraction = 0.5f;
        public const float sanguinestiHealMaxFraction = 0.1f;
        public const float tumekensShadowDamageCoefficient = 24f;
        public const float tumekensShadowCritBonus = 0.5f;
        public const float sanguinestiStarLift = 13f;
        public const float tumekensCastSpotanimHeight = 0f;

        // ===== Special attacks =====
        // Recharge time scales with the energy cost: energy / 100 * specEnergyRegenTime.
        public const float specEnergyRegenTime = 24f;
        /// <summary>
        /// For example, 50 energy gives 50 / 100 × 24 = 12 s and 25 gives 6 s. Zero energy gives 0,
        /// and nothing clamps a negative input.
        /// </summary>
        public static float SpecRecharge(float energy) => energy / 100f * specEnergyRegenTime;
        /// <summary>
        /// Costs run from 25 to 100. Through SpecRecharge, dragon dagger's 25 needs 6 s, ballista's
        /// 65 needs 15.6 s and the staff of the dead's 100 needs the full 24 s.
        /// </summary>
        public const float clawsSpecEnergy = 50f;
        public const float venatorSpecEnergy = 50f;
        public const float agsSpecEnergy = 50f;
        public const float ddsSpecEnergy = 25f;
        public const float barrageSpecEnergy = 50f;
        public const float darkBowSpecEnergy = 55f;
        public const float ballistaSpecEnergy = 65f;
        public const float volatileSpecEnergy = 55f;
        public const float sotdSpecEnergy = 100f;
        /// <summary>
        /// This value equals meleeSpecialHits[0] but is kept separately, so the two must be changed
        /// together to stay equal.
        /// </summary>
        public const float dragonClawsFirstHit = 8f;
        /// <summary>
        /// These strings go out exactly as written, so a change to their wording changes the text
        /// the player sees.
        /// </summary>
        public const string deathChatMessage = "Oh dear, you are dead!";
        // RS-style chat when a shrine attempt comes up empty.
        public const string shrineFailChatMessage = "Nothing interesting happens.";
        public const float teleportVanishTime = 2f;
        public const float teleportBlocksHeight = 0f;
        public const float teleportCastLifetime = 3f;
        public const float agsSpecDamageCoefficient = 16f;
        public const float agsSpecCritBonus = 0.5f;
        public const float ddsSpecHitCoefficient = 4f;
        public const float agsSpecSpotanimHeight = 0f;
        public const float ddsSpecSpotanimHeight = 100f;
        public const float rangedSpecialDamageCoefficient = 3f;
        public const int venatorBounceCount = 2;
        public const float venatorBounceRange = 40f;
        public const float venatorBounceDamageCoefficient = 2f;
        public const float venatorSpeed = 120f;
        public const float venatorLifetime = 2.5f;
        public const float venatorHomingRange = 80f;
        public const float venatorHomingCone = 8f;
        public const float venatorHomingTurnSpeed = 120f;
        public const float venatorArrowVisualSpeed = 200f;
        public const int darkBowTicks = 8;
        public const float darkBowHitCoefficient = 4.75f;
        /// <summary>
        /// darkBowTicks (8) is the longest tick count in the class, longer than maulTicks and
        /// ballistaTicks (6).
        /// </summary>
        public const float darkBowAttackSpeedBonus = 0.5f;
        public const float darkBowSecondShotDelay = 0.1f;
        public const float darkBowSecondFlightExtra = 0.2f;
        // Lazy auto-aim.
        public const float darkBowSearchCone = 10f;
        public const float darkBowRange = 1000f;
        public const float darkBowStartSpeed = 8f;
        public const float darkBowSpeedUpTime = 0.6f;
        public const float darkBowMinFlightTime = 0.5f;
        /// <summary>
        /// Flight time is bounded between 0.5 and 3.5, and the minimum must stay below the maximum.
        /// </summary>
        public const float darkBowMaxFlightTime = 3.5f;
        public const float darkBowMinArcDistance = 10f;
        public const float darkBowMissDistance = 90f;
        public const float darkBowCastHeight = 100f;
        public const float ballistaSpecDamageCoefficient = 11.2f;
        public const int ballistaTicks = 6;
        public const float ballistaReleaseTime = 0.96f;
        public const float ballistaRange = 100f;
        public const float ballistaRadius = 0.5f;
        public const float ballistaBoltSpeed = 100f;
        public const float ballistaCastHeight = 100f;
        public const float ballistaHomingCone = 4f;
        public const float ballistaHomingTurnSpeed = 40f;
        // Magic special attacks.
        public const float magicSpecialDamageCoefficient = 4f;
        public const float magicSpecialRadius = 10f;
        public const float magicSpecialMaxDistance = 80f;
        public static readonly Vector3 sanguinestiOrbCenter = new Vector3(10f, 199f, 16f);
        public const float barrageFallHeight = 10f;
        public const float barrageFallSpeed = 20f;
        public const float barrageLifetime = 3f;
        public const float barrageTargetBaseRadius = 0.6f;
        public const float bloodBarrageHealFraction = 0.25f;
        public const float bloodBarrageHealMaxFraction = 0.2f;
        public const float shadowBarrageDamageReduction = 0.2f;
        public const float shadowBarrageDebuffDuration = 6f;
        public const float shadowBarrageSlow = 0.5f;
        /// <summary>
        /// Each tint is one shared instance, created at class initialization and read by every
        /// caller.
        /// </summary>
        public static readonly EffectTint shadowBarrageSmokeTint = new EffectTint(0f, 0f, 0.5f, 0.5f, diffuse: true);
        public static readonly EffectTint shadowBarragePillarTint = new EffectTint(0f, 0f, 0.4f, 0.4f, diffuse: true);
        public const float smokeBarragePoisonFraction = 0.5f;
        public const float smokeBarragePoisonDuration = 4f;
        public const float smokeBarrageAreaScale = 1.25f;
        /// <summary>
        /// static readonly fixes the array reference but not its elements, so a write to any
        /// element changes it for every later reader. Both dagger arrays hold two entries, and each
        /// hit value equals ddsSpecHitCoefficient (4).
        /// </summary>
        public static readonly float[] ddsSpecHits = new float[] { 4f, 4f }; // doubled
        /// <summary>
        /// This array and clawsHitTimes both hold four entries. The hits go 8, 4, 2, 2, a total of
        /// 16.
        /// </summary>
        public static readonly float[] meleeSpecialHits = new float[] { 8f, 4f, 2f, 2f };
        /// <summary>
        /// Both time arrays rise in order, 0.32 to 1.24 for the claws and 0.34 to 0.7 for the
        /// dagger.
        /// </summary>
        public static readonly float[] clawsHitTimes = new float[] { 0.32f, 0.6f, 0.86f, 1.24f };
        public static readonly float[] ddsSpecHitTimes = new float[] { 0.34f, 0.7f };
        public const float shadowBarragePillarDuration = 1.5f;
        public const float volatileSpecDamageCoefficient = 12.5f;
        public const float volatileLevelBonus = 1f;
        public const float volatileLevelBonusLevel = 30f;
        public const float volatileSpecCritBonus = 0.5f;
        public const float nightmareStaffRange = 1000f;
        public const float nightmareStaffRadius = 0.5f;
        public const float nightmareStaffSearchCone = 10f;
        public const float nightmareCastSpotanimHeight = 0f; // a ground circle effect
        public const float volatileImpactBurstTime = 0.96f;
        // Lead on the impact bursts so their sound lands with their animation frame.
        public const float volatileImpactLead = 0.06f;
        /// <summary>
        /// The array holds two arc heights, 0.12 and 0.15.
        /// </summary>
        public static readonly float[] darkBowArcHeights = new float[] { 0.12f, 0.15f };

        public const float powerOfDeathDuration = 8f;
        public const float powerOfDeathDamageReduction = 0.5f;
        public const float powerOfDeathSpotanimHeight = 320f;
        /// <summary>
        /// prayerDuration is half of prayerCooldown, and quick prayers have the same ratio, 10 out
        /// of 20.
        /// </summary>
        public const float prayerCooldown = 12f;
        public const float prayerDuration = 6f;
        public const float prayerDamageBonus = 0.25f;
        public const float pietyArmorBonus = 50f;
        /// <summary>
        /// This bonus is 25 while tumekensShadowCritBonus is 0.5, so crit bonuses in this class do
        /// not all share one scale.
        /// </summary>
        public const float rigourCritBonus = 25f;
        /// <summary>
        /// Like magicCooldownMultiplier (0.85), this value is below 1, so multiplying a cooldown by
        /// it shortens the cooldown, here to 70%.
        /// </summary>
        public const float auguryCooldownMultiplier = 0.7f;
        public const float quickPrayerDuration = 10f;
        public const float quickPrayerCooldown = 20f;
        /// <summary>
        /// Protected attack types get a 0.6 reduction, and other attack types get 0, meaning no
        /// reduction.
        /// </summary>
        public const float quickPrayerProtectReduction = 0.6f;
        public const float quickPrayerOffTypeReduction = 0f;
        // Quick prayers also protect against melee attackers inside this range.
        public const float quickPrayerMeleeRange = 6f;
        // Quick prayer heal activations (QuickPrayers): below the threshold, heal 25% + 0.5%
        // per adventurer level (50% max) once every 60s.
        public const float redemptionThreshold = 0.1f;
        /// <summary>
        /// At level 30 the heal is 0.25 + 30 × 0.005 = 0.40. It reaches the 0.5 cap at level 50,
        /// and any higher level stays at 0.5.
        /// </summary>
        public const float redemptionHealBase = 0.25f;
        public const float redemptionHealPerLevel = 0.005f;
        public const float redemptionHealMax = 0.5f;
        public const float redemptionCooldown = 60f;
        public const float scepterBarrageMultiplier = 2f;
        public const float iceBarrageFreezeTime = 2f;
        /// <summary>
        /// Each glow colour uses three arguments, so its alpha is 1. Piety is mostly red, rigour
        /// mostly green and augury mostly blue.
        /// </summary>
        public static readonly Color pietyGlowColor = new Color(1f, 0.12f, 0.08f);
        public static readonly Color rigourGlowColor = new Color(0.15f, 1f, 0.15f);
        public static readonly Color auguryGlowColor = new Color(0.15f, 0.4f, 1f);
        public const float prayerGlowIntensity = 0.4f;
        public const float prayerGlowFresnelPower = 2f;
        public const float prayerGlowPulse = 0.2f;
        public const float prayerGlowPulseSeconds = 1.2f;
        public const float prayerGlowFadeTime = 0.25f;
        public const float prayerLightIntensity = 0.3f;
        public const float prayerLightRange = 4f;

        // Special attack bar (bottom of the screen).
        public const float specBarGap = 8f;
        /// <summary>
        /// The bar is 180 by 31 units. Dividers need at least 6 units of spacing, so the width
        /// allows at most 30 gaps.
        /// </summary>
        public static readonly Vector2 specBarSize = new Vector2(180f, 31f);
        public static readonly Color specBarFillColor = new Color(0.2f, 0.62f, 0.16f);
        public static readonly Color specBarEmptyColor = new Color(0.2f, 0.18f, 0.15f);
        public static readonly Color specBarTextColor = Color.black;
        /// <summary>
        /// The bar text is black by default and changes to yellow, with red and green at full and
        /// no blue, when the bar is ready.
        /// </summary>
        public static readonly Color specBarReadyTextColor = new Color(1f, 1f, 0f);
        public const float specBarTextShadowOffset = 1.5f;
        /// <summary>
        /// The alpha of 0.7 makes the dividers translucent black, unlike the other bar colours,
        /// which are opaque.
        /// </summary>
        public static readonly Color specBarDividerColor = new Color(0f, 0f, 0f, 0.7f);
        public const float specBarDividerWidth = 2f;
        public const float specBarDividerMinSpacing = 6f;

        // Adventurer bots.
        public const float aiMeleeRange = 10f;
        /// <summary>
        /// Each attack range differs from its matching bot range: melee attacks reach 8 against a
        /// melee range of 10, and ranged attacks reach 80, double the ranged range of 40.
        /// </summary>
        public const float aiRangedRange = 40f;
        public const float aiStyleBand = 2f;
        public const float aiStyleHoldTime = 2f;
        public const float aiStyleSwitchStep = 0.3f;
        public const float aiMeleeAttackRange = 8f;
        public const float aiRangedAttackRange = 80f;
        public const float aiMagicAttackRange = 60f;
        public const float aiSpecPrayerWindow = 0.5f;

        // Level up fanfare: firework bursts over the new level.
        public const float levelUpFireworksHeight = 100f;
        /// <summary>
        /// Each level-up firework burst lasts 1.8.
        /// </summary>
        public const float levelUpFireworksSeconds = 1.8f;

        // Throttle for the Adventurer hurt/pain voice line.
        public const float hurtSoundMinInterval = 0.25f;
    }
}
