/*
 * A variant of the nightmare staff special, defined only through property overrides: its model,
 * damage coefficient, spotanim, impact effect, crit bonus and impact timing. Its damage
 * coefficient grows linearly with character level through LevelMultiplier.
 */
using OldSchoolRain.Survivors.Adventurer;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class VolatileNightmareStaffSpecial : NightmareStaffSpecial
    {
        public const string castSpotanim = "volatile_casting";
        public const string hitSound = "OsrsVolatileExplosion";

        public static AdventurerActionCue[] LobbyCues()
        {
            // The lobby preview has no cast sound, only the spotanim and the hit sound.
            return CastCues(null, castSpotanim, hitSound);
        }

        protected override AdventurerOsrsModel.Weapon Model
        {
            get { return AdventurerOsrsModel.Weapon.VolatileNightmareStaff; }
        }

        protected override float DamageCoefficient
        {
            get { return AdventurerStaticValues.volatileSpecDamageCoefficient * LevelMultiplier(characterBody); }
        }

        protected override string CastSpotanim
        {
            get { return castSpotanim; }
        }

        protected override GameObject ImpactEffect
        {
            get { return AdventurerAssets.volatileImpactEffect; }
        }

        protected override float CritBonus
        {
            get { return AdventurerStaticValues.volatileSpecCritBonus; }
        }

        protected override float ImpactBurstTime
        {
            get { return AdventurerStaticValues.volatileImpactBurstTime; }
        }

        protected override float ImpactLead
        {
            get { return AdventurerStaticValues.volatileImpactLead; }
        }

        /// <summary>
        /// Returns 1 at level 1, or with no body, and rises linearly to 1 + bonus at the bonus
        /// level, with no cap above it. For example, with a bonus of 0.5 and a bonus level of 11,
        /// level 6 gives 1 + 0.5 × 5 / 10 = 1.25. The Max with 1 stops a division by zero when the
        /// bonus level is 1 or less.
        /// </summary>
        public static float LevelMultiplier(CharacterBody body)
        {
            if (!body)
            {
                return 1f;
            }
            float levels = Mathf.Max(body.level - 1f, 0f);
            return 1f + AdventurerStaticValues.volatileLevelBonus * levels / Mathf.Max(AdventurerStaticValues.volatileLevelBonusLevel - 1f, 1f);
        }
    }
}
