/*
 * Builds the Adventurer's weapon catalogue. Init fills the static AdventurerWeaponDef and
 * AdventurerMeleeSpecDef fields from three sources: timings and coefficients from
 * AdventurerStaticValues, prefabs from AdventurerAssets, and switch icons from Load. The rest of
 * the class only reads those fields. Default maps a combat style to its starting weapon, and
 * DefaultSpec reads defaultSpecs by the style's numeric value. The Cues overloads turn a def's
 * sounds and spotanims into AdventurerActionCue arrays ordered by time, sending every entry
 * through AddCue, which drops empty ones, and then Sorted. Init must run before Default or Cues is
 * used, because the def fields stay null until then.
 */
using System.Collections.Generic;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using static OldSchoolRain.Modules.Osrs.OsrsSprites;
using static OldSchoolRain.Survivors.Adventurer.AdventurerAssets;
using static OldSchoolRain.Survivors.Adventurer.AdventurerStaticValues;
using static OldSchoolRain.Survivors.Adventurer.Components.AdventurerOsrsModel;

namespace OldSchoolRain.Survivors.Adventurer
{
    // Tudo que varia por arma num só lugar: estilo, arte do modelo, animação, golpes do dano e som. Primária e
    // special são o mesmo esqueleto de estados com um catálogo diferente por baixo.
    public class AdventurerWeaponDef
    {
        public string name;
        public CombatStyle style;
        public Weapon model;
        public string sequence;
        public int ticks;
        public float damageCoefficient;
        /// <summary>
        /// Cues also uses this time for the attack sound, so the sound lands on the strike.
        /// </summary>
        public float hitTime;           // segundos até o strike, no tempo cheio da animação
        public float hitEndTime;        // fim da janela de hitbox
        public string hitboxGroup;
        /// <summary>
        /// Left at the enum's zero value everywhere except the elder maul, which sets Stun1s.
        /// </summary>
        public DamageType damageType;
        public GameObject hitboxSwingEffect;    // acompanha a hitbox: o trail sai da ponta durante o arco
        public string swingMuzzle;              // mão do arco da hitbox: armas de duas mãos saem do centro
        /// <summary>
        /// Only the colossal blade sets this.
        /// </summary>
        public bool sizeBonus;
        public GameObject swingEffect;
        /// <summary>
        /// Set on the ranged and magic defs; the melee defs leave it null.
        /// </summary>
        public GameObject projectile;
        public float force;
        public float recoil;
        public float bloom;             // bloom da mira enquanto a arma é empunhada
        /// <summary>
        /// Sound strings default to empty rather than null. AddCue treats both empty and null as
        /// absent, so an unset sound adds no cue.
        /// </summary>
        public string attackSound = "";
        public string windupSound = "";         // tocado em windupSoundTime
        public float windupSoundTime;
        public string castSound = "";
        /// <summary>
        /// Defaults to null. Cues places it together with castSound in the single cue at time 0.
        /// </summary>
        public string castSpotanim;     // toca no cast, à vista de todos
        public float castSpotanimHeight;
        // Onde a ponta da arma fica na imagem do spotanim.
        public Vector3? castSpotanimTipAnchor;
        // Onde a ponta da arma fica no modelo. Sem ele o projétil sai do centro da arma.
        public Vector3? projectileTipOffset;
        // De onde sai o projétil: do centro da arma, não da mira. A mira continua sendo onde a tela manda.
        public bool projectileFromWeaponCenter;
        /// <summary>
        /// Among the weapon defs, only Tumeken's shadow sets a crit bonus.
        /// </summary>
        public float critBonus;
        /// <summary>
        /// The four surge defs all load the same magic switch icon.
        /// </summary>
        public Sprite switchIcon;
        /// <summary>
        /// Init does not assign this.
        /// </summary>
        public SkillDef skillDef;
    }

    // Special melee: MeleeSpecAttack lê daqui o modelo, a animação, os golpes e os sons.
    public class AdventurerMeleeSpecDef
    {
        public string name;
        public Weapon model;
        public string sequence;                 // action-set: é a animação dessa arma, não uma genérica
        public int ticks;
        /// <summary>
        /// Its length sets how many per-hit sound cues Cues builds. hitTimes and hitSounds are read
        /// modulo their own lengths, so shorter arrays repeat.
        /// </summary>
        public float[] hitCoefficients;
        public float[] hitTimes;
        /// <summary>
        /// Defaults to an empty array so Cues can test Length without a null check. An empty array,
        /// as on the godsword, means no per-hit sounds.
        /// </summary>
        public string[] hitSounds = new string[0];
        /// <summary>
        /// Seconds subtracted from each hit time to get its sound time. The result is clamped at 0,
        /// so a lead longer than the hit time plays the sound at the start.
        /// </summary>
        public float hitSoundLead;
        public string startSound = "";
        /// <summary>
        /// Left at 0 by the dragon dagger, so its start sound shares time 0 with its spotanim.
        /// </summary>
        public float startSoundTime;
        public string startSpotanim;
        public float startSpotanimHeight;
        public float endTime;
        public string hitboxGroup = "SwordGroup";
        /// <summary>
        /// Defaults to true; only the godsword spec turns it off.
        /// </summary>
        public bool swingEffect = true;
        public float critBonus;
    }

    public static class AdventurerWeapons
    {
        public static AdventurerWeaponDef dragonScimitar;
        public static AdventurerWeaponDef magicShortbow;
        public static AdventurerWeaponDef fireSurge;
        /// <summary>
        /// DefaultSpec reads slot (int)style, so each CombatStyle value passed there needs a slot.
        /// readonly fixes the array reference, not its entries, and Init does not assign any entry.
        /// </summary>
        public static readonly SkillDef[] defaultSpecs = new SkillDef[3];

        public static AdventurerWeaponDef abyssalWhip;
        public static AdventurerWeaponDef elderMaul;
        public static AdventurerWeaponDef toxicBlowpipe;
        public static AdventurerWeaponDef armadylCrossbow;
        public static AdventurerWeaponDef chinchompa;
        public static AdventurerWeaponDef earthSurge;
        public static AdventurerWeaponDef waterSurge;
        public static AdventurerWeaponDef windSurge;

        public static AdventurerMeleeSpecDef dragonClawsSpec;
        public static AdventurerMeleeSpecDef armadylGodswordSpec;
        public static AdventurerMeleeSpecDef dragonDaggerSpec;
        public static AdventurerWeaponDef sanguinestiStaff;
        public static AdventurerWeaponDef tumekensShadow;
        public static AdventurerWeaponDef colossalBlade;

        /// <summary>
        /// Values from AdventurerAssets, AdventurerStaticValues and Load are captured when this
        /// runs. The assets must therefore be ready beforehand, and reassigning them afterwards
        /// does not update these defs. Calling Init again replaces every def with a new instance.
        /// </summary>
        public static void Init()
        {
            dragonScimitar = new AdventurerWeaponDef
            {
                name = "Dragon Scimitar", style = CombatStyle.Melee, model = Weapon.DragonScimitar,
                sequence = "slash", ticks = scimitarTicks, damageCoefficient = swordDamageCoefficient, hitTime = slashHitStart, hitEndTime = slashHitEnd,
                hitboxGroup = "SwordGroup", force = 300f, recoil = 0.5f, attackSound = "OsrsScimitarSlash",
                swingMuzzle = "SwingLeft", switchIcon = Load("icon_switch_to_melee"),
            };

            // The only def that sets hitboxSwingEffect, and the only one using the WhipGroup
            // hitbox group.
            abyssalWhip = new AdventurerWeaponDef
            {
                name = "Abyssal whip", style = CombatStyle.Melee, model = Weapon.AbyssalWhip,
                sequence = "whip", ticks = whipTicks, damageCoefficient = whipDamageCoefficient, hitTime = whipHitStart, hitEndTime = whipHitEnd,
                hitboxGroup = "WhipGroup", hitboxSwingEffect = whipSwingEffect, force = 300f, recoil = 0.5f,
                attackSound = "OsrsWhipAttack", switchIcon = Load("icon_switch_to_abyssal_whip"),
            };

            elderMaul = new AdventurerWeaponDef
            {
                name = "Elder maul", style = CombatStyle.Melee, model = Weapon.ElderMaul,
                sequence = "maul", ticks = maulTicks, damageCoefficient = maulDamageCoefficient, hitTime = maulHitStart, hitEndTime = maulHitEnd,
                hitboxGroup = "SwordGroup", damageType = DamageType.Stun1s, swingEffect = maulSwingEffect,
                swingMuzzle = "SwingCenter",
                force = 600f, recoil = 1f, attackSound = "OsrsMaulAttack",
                switchIcon = Load("icon_switch_to_elder_maul"),
            };

            // The only weapon def with sizeBonus and a windup sound. Cues gives it two sound cues:
            // the windup at colossalWindupSoundTime and the attack at colossalHitStart.
            colossalBlade = new AdventurerWeaponDef
            {
                name = "Colossal Blade", style = CombatStyle.Melee, model = Weapon.ColossalBlade,
                sequence = "colossal", ticks = colossalTicks, damageCoefficient = colossalDamageCoefficient, hitTime = colossalHitStart, hitEndTime = colossalHitEnd,
                hitboxGroup = "SwordGroup", sizeBonus = true, swingEffect = maulSwingEffect,
                swingMuzzle = "SwingCenter",
                force = 600f, recoil = 1f, attackSound = "OsrsColossalAttack",
                windupSound = "OsrsColossalWindup", windupSoundTime = colossalWindupSoundTime,
                switchIcon = Load("icon_switch_to_colossal_blade"),
            };

            magicShortbow = new AdventurerWeaponDef
            {
                name = "Magic Shortbow", style = CombatStyle.Ranged, model = Weapon.MagicShortbow,
                sequence = "bow", ticks = shortbowTicks, damageCoefficient = arrowDamageCoefficient, hitTime = arrowReleaseTime,
                projectile = arrowProjectile, force = 200f, recoil = 1f, bloom = 0.6f,
                attackSound = "OsrsShortbowFire", switchIcon = Load("icon_switch_to_ranged"),
            };

            toxicBlowpipe = new AdventurerWeaponDef
            {
                name = "Toxic blowpipe", style = CombatStyle.Ranged, model = Weapon.ToxicBlowpipe,
                sequence = "blowpipe", ticks = blowpipeTicks, damageCoefficient = blowpipeDamageCoefficient, hitTime = blowpipeReleaseTime,
                projectile = blowpipeProjectile, force = 100f, recoil = 0.5f, bloom = 0.4f,
                attackSound = "OsrsBlowpipeFire", switchIcon = Load("icon_switch_to_toxic_blowpipe"),
            };

            // The crossbow and the chinchompa set projectileFromWeaponCenter; the shortbow and the
            // blowpipe leave it false.
            armadylCrossbow = new AdventurerWeaponDef
            {
                name = "Armadyl crossbow", style = CombatStyle.Ranged, model = Weapon.ArmadylCrossbow,
                sequence = "crossbow", ticks = crossbowTicks, damageCoefficient = crossbowDamageCoefficient, hitTime = crossbowReleaseTime,
                projectile = crossbowProjectile, projectileFromWeaponCenter = true, force = 400f, recoil = 1.5f,
                bloom = 0.6f, attackSound = "OsrsCrossbowFire",
                switchIcon = Load("icon_switch_to_armadyl_crossbow"),
            };

            chinchompa = new AdventurerWeaponDef
            {
                name = "Chinchompa", style = CombatStyle.Ranged, model = Weapon.Chinchompa,
                sequence = "chinchompa", ticks = chinchompaTicks, damageCoefficient = chinchompaDamageCoefficient, hitTime = chinchompaReleaseTime,
                projectile = chinchompaProjectile, projectileFromWeaponCenter = true, force = 200f,
                recoil = 0.5f, bloom = 0.4f, attackSound = "OsrsChinchompaThrow",
                switchIcon = Load("icon_switch_to_chinchompa"),
            };

            // The four surge defs share the wand model, the cast_surge sequence, surgeTicks,
            // surgeReleaseTime and the icon. They differ in coefficient, projectile, cast sound
            // and spotanim. Their empty attackSound means Cues yields one time-0 cue holding both
            // the cast sound and the spotanim.
            fireSurge = new AdventurerWeaponDef
            {
                name = "Fire Surge", style = CombatStyle.Magic, model = Weapon.KodaiWand,
                sequence = "cast_surge", ticks = surgeTicks, damageCoefficient = boltDamageCoefficient, hitTime = surgeReleaseTime,
                projectile = magicBoltProjectile, force = 100f, recoil = 0.1f, bloom = 1f,
                castSound = "OsrsSurgeCast", castSpotanim = "firesurge_casting", castSpotanimHeight = surgeCastSpotanimHeight,
                switchIcon = Load("icon_switch_to_magic"),
            };

            earthSurge = new AdventurerWeaponDef
            {
                name = "Earth Surge", style = CombatStyle.Magic, model = Weapon.KodaiWand,
                sequence = "cast_surge", ticks = surgeTicks, damageCoefficient = earthSurgeDamageCoefficient, hitTime = surgeReleaseTime,
                projectile = earthSurgeProjectile, force = 100f, recoil = 0.1f, bloom = 1f,
                castSound = "OsrsEarthSurgeCast", castSpotanim = "earthsurge_casting", castSpotanimHeight = surgeCastSpotanimHeight,
                switchIcon = Load("icon_switch_to_magic"),
            };

            waterSurge = new AdventurerWeaponDef
            {
                name = "Water Surge", style = CombatStyle.Magic, model = Weapon.KodaiWand,
                sequence = "cast_surge", ticks = surgeTicks, damageCoefficient = waterSurgeDamageCoefficient, hitTime = surgeReleaseTime,
                projectile = waterSurgeProjectile, force = 100f, recoil = 0.1f, bloom = 1f,
                castSound = "OsrsWaterSurgeCast", castSpotanim = "watersurge_casting", castSpotanimHeight = surgeCastSpotanimHeight,
                switchIcon = Load("icon_switch_to_magic"),
            };

            windSurge = new AdventurerWeaponDef
            {
                name = "Wind Surge", style = CombatStyle.Magic, model = Weapon.KodaiWand,
                sequence = "cast_surge", ticks = surgeTicks, damageCoefficient = windSurgeDamageCoefficient, hitTime = surgeReleaseTime,
                projectile = windSurgeProjectile, recoil = 0.1f, bloom = 1f,
                castSound = "OsrsWindSurgeCast", castSpotanim = "windsurge_casting", castSpotanimHeight = surgeCastSpotanimHeight,
                switchIcon = Load("icon_switch_to_magic"),
            };

            // Both tip values derive from sanguinestiStarLift, in opposite directions. The
            // spotanim anchor is the orb center lowered by the lift, and the projectile offset is
            // raised by it. Changing the constant moves both.
            sanguinestiStaff = new AdventurerWeaponDef
            {
                name = "Sanguinesti staff", style = CombatStyle.Magic, model = Weapon.SanguinestiStaff,
                sequence = "sanguinesti", ticks = sanguinestiTicks, damageCoefficient = sanguinestiDamageCoefficient, hitTime = sanguinestiReleaseTime,
                projectile = sanguinestiProjectile, force = 100f, recoil = 0.1f, bloom = 1f,
                castSound = "OsrsShadowCast", castSpotanim = "sanguinesti_casting",
                castSpotanimTipAnchor = sanguinestiOrbCenter - new Vector3(0f, sanguinestiStarLift, 0f),
                projectileTipOffset = new Vector3(0f, sanguinestiStarLift, 0f),
                switchIcon = Load("icon_switch_to_sanguinesti_staff"),
            };

            // The only weapon def with both a cast sound and an attack sound. Cues returns two
            // cues: the cast sound plus spotanim at 0, and the orb sound at
            // tumekensShadowReleaseTime.
            tumekensShadow = new AdventurerWeaponDef
            {
                name = "Tumeken's shadow", style = CombatStyle.Magic, model = Weapon.TumekensShadow,
                sequence = "tumekens_cast", ticks = tumekensShadowTicks, damageCoefficient = tumekensShadowDamageCoefficient, critBonus = tumekensShadowCritBonus,
                hitTime = tumekensShadowReleaseTime, projectile = tumekensShadowProjectile,
                force = 100f, recoil = 0.1f, bloom = 1f, castSound = "OsrsTumekensCast",
                attackSound = "OsrsTumekensOrb", castSpotanim = "tumekens_casting", castSpotanimHeight = tumekensCastSpotanimHeight,
                switchIcon = Load("icon_switch_to_tumekens_shadow"),
            };

            // The second sound is reused as the fourth. Cues pairs hit i with hitSounds[i mod 4],
            // so the number of sound cues follows meleeSpecialHits, not this array.
            dragonClawsSpec = new AdventurerMeleeSpecDef
            {
                name = "Dragon Claws", model = Weapon.DragonClaws, sequence = "claws_spec", ticks = clawsTicks,
                hitCoefficients = meleeSpecialHits, hitTimes = clawsHitTimes,
                hitSounds = new[] { "OsrsClawsSpec1", "OsrsClawsSpec2", "OsrsClawsSpec3", "OsrsClawsSpec2" },
                hitSoundLead = clawsSoundLead,    // o som toca um pouco antes do golpe
            };
            // One hit and no hitSounds, so its cues are the spotanim at 0 and the start sound at
            // agsSpecSoundTime. It is also the only spec that sets endTime, critBonus, or
            // swingEffect off.
            armadylGodswordSpec = new AdventurerMeleeSpecDef
            {
                name = "Armadyl godsword", model = Weapon.ArmadylGodsword, sequence = "ags_spec", ticks = agsSpecTicks,
                hitCoefficients = new[] { agsSpecDamageCoefficient },
                hitTimes = new[] { agsSpecHitTime },
                startSound = "OsrsAgsSpec", startSoundTime = agsSpecSoundTime,
                startSpotanim = "ags_special", startSpotanimHeight = agsSpecSpotanimHeight,
                swingEffect = false, endTime = agsSpecEndTime,
                critBonus = agsSpecCritBonus,
            };
            // With no startSoundTime, the sound and the spotanim both land at time 0 as two
            // separate cues. With no hitSounds, its hits add no cues.
            dragonDaggerSpec = new AdventurerMeleeSpecDef
            {
                name = "Dragon dagger", model = Weapon.DragonDagger, sequence = "dds_spec", ticks = ddsSpecTicks,
                hitCoefficients = ddsSpecHits, hitTimes = ddsSpecHitTimes,
                startSound = "OsrsDdsSpec", startSpotanim = "dds_special", startSpotanimHeight = ddsSpecSpotanimHeight,
            };
        }

        /// <summary>
        /// Any style other than Ranged or Magic falls through to the scimitar. Returns null if Init
        /// has not run.
        /// </summary>
        public static AdventurerWeaponDef Default(CombatStyle style)
        {
            if (style == CombatStyle.Ranged) return magicShortbow;  // Ranged começa com a shortbow
            if (style == CombatStyle.Magic) return fireSurge;       // Magic começa com a fire surge
            return dragonScimitar;                                  // Melee começa com a scimitar mesmo
        }

        /// <summary>
        /// Returns null for any slot nothing has assigned.
        /// </summary>
        public static SkillDef DefaultSpec(CombatStyle style) => defaultSpecs[(int)style];

        // Os marcos de som e spotanim de cada ação, em ordem de tempo.
        public static AdventurerActionCue[] Cues(AdventurerWeaponDef weapon)
        {
            // Example: the dragon scimitar has no cast sound, spotanim or windup, so AddCue drops
            // the first two calls and the result is one cue, its attack sound at slashHitStart.
            var list = new List<AdventurerActionCue>();
            // The cast cue is pinned to time 0 and is the only cue that carries a tip anchor.
            AddCue(list, 0f, weapon.castSound, weapon.castSpotanim, weapon.castSpotanimHeight, weapon.castSpotanimTipAnchor);
            AddCue(list, weapon.windupSoundTime, weapon.windupSound, null, 0f);
            AddCue(list, weapon.hitTime, weapon.attackSound, null, 0f);
            return Sorted(list);
        }

        public static AdventurerActionCue[] Cues(AdventurerMeleeSpecDef spec)
        {
            var list = new List<AdventurerActionCue>();
            // The spotanim cue passes no sound and the start-sound cue passes no spotanim, so a
            // spec with both gets two separate cues.
            AddCue(list, 0f, null, spec.startSpotanim, spec.startSpotanimHeight);
            AddCue(list, spec.startSoundTime, spec.startSound, null, 0f);
            if (spec.hitSounds.Length > 0)
            {
                // Um som por golpe, adiantado de hitSoundLead.
                for (int i = 0; i < spec.hitCoefficients.Length; i++)
                {
                    // Example: a hit at 0.30 s with a 0.10 s lead sounds at 0.20 s. With a 0.40 s
                    // lead the time would be negative, so it is clamped to 0.
                    float time = Mathf.Max(0f, spec.hitTimes[i % spec.hitTimes.Length] - spec.hitSoundLead);
                    // Sounds cycle: with four sounds, a fifth hit would reuse the first.
                    AddCue(list, time, spec.hitSounds[i % spec.hitSounds.Length], null, 0f);
                }
            }
            return Sorted(list);
        }

        /// <summary>
        /// Also used by BallistaSpecial.LobbyCues. A cue is kept only when it has a sound or a
        /// spotanim.
        /// </summary>
        public static void AddCue(List<AdventurerActionCue> cues, float time, string sound, string spotanim, float spotanimHeight, Vector3? spotanimTipAnchor = null)
        {
            if (string.IsNullOrEmpty(sound) && string.IsNullOrEmpty(spotanim)) return;
            cues.Add(new AdventurerActionCue { time = time, sound = sound, spotanim = spotanim, spotanimHeight = spotanimHeight, spotanimTipAnchor = spotanimTipAnchor });
        }

        /// <summary>
        /// Sorts the caller's list in place by time, then copies it to an array. List.Sort is not
        /// stable, so cues that share a time, like the dagger's two time-0 cues, may come out in
        /// either order.
        /// </summary>
        public static AdventurerActionCue[] Sorted(List<AdventurerActionCue> cues)
        {
            cues.Sort((a, b) => a.time.CompareTo(b.time));
            return cues.ToArray();
        }
    }
}
