/*
 * Runs a spec-driven melee special. OnEnter turns the spec's tick length into a duration scaled by
 * attack speed, then maps every hit, swing sound and the start sound into state time. FixedUpdate
 * plays due sounds and hits in order, each tracked by its own counter. The authority ends the
 * state once all hits are done and the exit time has passed. The visual part of a hit plays on
 * every copy, but the damaging OverlapAttack is built only on the authority.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Melee specials (dragon dagger, dragon claws): timed hits from the spec's hit list, a swing
    // sound ahead of each hit, and an optional start sound and start spotanim.
    public abstract class MeleeSpecAttack : BaseSkillState
    {
        protected abstract AdventurerMeleeSpecDef Spec { get; }

        private AdventurerMeleeSpecDef spec;
        private float duration;
        private float exitTime;
        private float[] hitTimes;
        private int hitsDone;
        private float[] soundTimes;
        private int soundsDone;
        private float startSoundAt;
        private bool startSoundDone;

        public override void OnEnter()
        {
            base.OnEnter();
            // Read once into a field, so the whole cast uses one definition.
            spec = Spec;
            // Ticks × tickSeconds ÷ attack speed: a 4-tick spec at attack speed 2 lasts as long as
            // 2 ticks.
            duration = spec.ticks * AdventurerStaticValues.tickSeconds / attackSpeedStat;
            // One hit per hitCoefficients entry, which must not be empty; spec.hitTimes must not
            // be empty either and is cycled when shorter.
            int hits = spec.hitCoefficients.Length;
            hitTimes = new float[hits];
            soundTimes = new float[hits];
            for (int i = 0; i < hits; i++)
            {
                float animTime = spec.hitTimes[i % spec.hitTimes.Length];
                hitTimes[i] = AdventurerOsrsModel.ActionTime(spec.sequence, animTime, duration);
                // The swing sound plays hitSoundLead seconds ahead of its hit.
                soundTimes[i] = Mathf.Max(0f, hitTimes[i] - spec.hitSoundLead);
            }
            // The state never ends before its last hit.
            exitTime = Mathf.Max(AdventurerOsrsModel.ActionEnd(spec.sequence, duration), hitTimes[hits - 1]);
            startSoundAt = AdventurerOsrsModel.ActionTime(spec.sequence, spec.startSoundTime, duration);
            // Also called here so a start sound timed at 0 plays on entry rather than one tick
            // late.
            PlayStartSound();
            if (!string.IsNullOrEmpty(spec.startSpotanim))
                AdventurerSpotanim.PlayOnModel(base.GetModelTransform(), spec.startSpotanim, spec.startSpotanimHeight,
                    AdventurerOsrsModel.ActionSpeed(spec.sequence, duration));

            base.StartAimMode(exitTime + 0.5f);
            AdventurerOsrsModel.PlayAction(base.GetModelTransform(), spec.sequence, duration, spec.model,
                spec.endTime);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            PlayStartSound();
            while (soundsDone < soundTimes.Length && base.fixedAge >= soundTimes[soundsDone])
            {
                // Each loop catches up every due event in one tick; with no hitSounds the counter
                // still advances so hits aren't held back.
                if (spec.hitSounds.Length > 0)
                    Util.PlaySound(spec.hitSounds[soundsDone % spec.hitSounds.Length], base.gameObject);
                soundsDone++;
            }
            while (hitsDone < hitTimes.Length && base.fixedAge >= hitTimes[hitsDone])
            {
                DoHit(hitsDone);
                hitsDone++;
            }
            if (hitsDone >= hitTimes.Length && base.fixedAge >= exitTime && base.isAuthority)
                outer.SetNextStateToMain();
        }

        // Plays the start sound once per cast, when its time is reached.
        private void PlayStartSound()
        {
            if (startSoundDone || base.fixedAge < startSoundAt)
                return;
            startSoundDone = true;
            if (!string.IsNullOrEmpty(spec.startSound))
                Util.PlaySound(spec.startSound, base.gameObject);
        }

        private void DoHit(int index)
        {
            // Even hits use the SwingLeft muzzle and Slash1, odd hits SwingRight and Slash2.
            string swingMuzzle = index % 2 == 0 ? "SwingLeft" : "SwingRight";
            base.PlayCrossfade("Gesture, Override", "Slash" + (1 + (index % 2)),
                "Slash.playbackRate", 0.4f, 0.05f);
            if (spec.swingEffect && AdventurerAssets.swordSwingEffect)
                EffectManager.SimpleMuzzleFlash(AdventurerAssets.swordSwingEffect, base.gameObject, swingMuzzle, false);

            // Other copies stop after the visuals, so each hit is dealt once, by the authority.
            if (!base.isAuthority)
                return;

            bool isCrit = base.RollCrit();
            float hitDamage = spec.hitCoefficients[index] * this.damageStat;
            // A crit adds critBonus scaled by crit chance, capped at 100%: critBonus 1 at 50% crit
            // gives ×1.5.
            if (isCrit && spec.critBonus > 0f)
                hitDamage *= 1f + spec.critBonus * Mathf.Clamp01(base.characterBody.crit / 100f);
            new OverlapAttack
            {
                damageType = DamageTypeCombo.GenericSecondary,
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                damage = hitDamage,
                procCoefficient = 1f,
                hitEffectPrefab = AdventurerAssets.swordHitImpactEffect,
                forceVector = Vector3.zero,
                pushAwayForce = 200f,
                hitBoxGroup = base.FindHitBoxGroup(spec.hitboxGroup),
                isCrit = isCrit,
                impactSound = AdventurerAssets.SwordHitSound
            }.Fire();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
