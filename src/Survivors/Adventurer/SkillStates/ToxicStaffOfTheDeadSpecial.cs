/*
 * A skill state for the staff's special, which plays its sound, spotanim and model action, and on
 * the server grants a timed power-of-death buff. It deals no damage itself. The state lasts until
 * the end time that the model action gives for a duration shortened by attack speed, and then the
 * authority returns the machine to its main state.
 */
using EntityStates;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class ToxicStaffOfTheDeadSpecial : BaseSkillState
    {
        public const string castSpotanim = "power_of_death";
        public const string castSound = "OsrsPowerOfDeath";
        public static float baseDuration = 1.2f;
        private float exitTime;

        /// <summary>
        /// The lobby preview gets one cue at time zero, pairing the cast sound and spotanim.
        /// </summary>
        public static AdventurerActionCue[] LobbyCues()
        {
            var cues = new System.Collections.Generic.List<AdventurerActionCue>();
            AdventurerWeapons.AddCue(cues, 0f, castSound, castSpotanim, AdventurerStaticValues.powerOfDeathSpotanimHeight);
            return AdventurerWeapons.Sorted(cues);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed divides the duration; for example, 1.2 s at attack speed 2 becomes 0.6
            // s before the action timing is applied.
            float duration = baseDuration / attackSpeedStat;
            exitTime = AdventurerOsrsModel.ActionEnd("sotd_spec", duration);
            Util.PlaySound(castSound, base.gameObject);
            Transform model = GetModelTransform();
            AdventurerSpotanim.PlayOnModel(model, castSpotanim, AdventurerStaticValues.powerOfDeathSpotanimHeight, AdventurerOsrsModel.ActionSpeed("sotd_spec", duration));
            AdventurerOsrsModel.PlayAction(model, "sotd_spec", duration, AdventurerOsrsModel.Weapon.ToxicStaffOfTheDead);
            if (NetworkServer.active)
            {
                base.characterBody.AddTimedBuff(AdventurerBuffs.powerOfDeathBuff, AdventurerStaticValues.powerOfDeathDuration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge < exitTime)
            {
                return;
            }
            if (base.isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// PrioritySkill blocks lower-priority interrupts until the cast ends.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
