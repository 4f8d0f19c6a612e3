/*
 * A base entity state for one melee swing, driven by the state machine's FixedUpdate. OnEnter
 * scales the duration by attack speed and builds one OverlapAttack. FixedUpdate then advances a
 * stopwatch, opens the swing once, fires the attack on every step while the window is open, and
 * hands back to the main state at the end. OnEnter reads the protected fields when it builds the
 * attack, so subclasses must set them before base.OnEnter runs. The combo step arrives through
 * SetStep and travels with the state in OnSerialize and OnDeserialize.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Modules.BaseStates
{
    // One melee swing: the hitbox group fires between attackStartPercentTime and attackEndPercentTime
    // of the duration, each enemy once; a hit pauses the swing for the hit-stop and hops an airborne
    // body. The combo step comes from the stepped skill that started it.
    public abstract class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Zero-based combo step. PlayAttackAnimation adds one, so step 0 plays "Slash1" and step 1
        /// plays "Slash2".
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";

        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 3.5f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        /// <summary>
        /// Swing length at attack speed 1. OnEnter divides it by attackSpeedStat, so 1 s at attack
        /// speed 2 gives a duration of 0.5 s.
        /// </summary>
        protected float baseDuration = 1f;

        /// <summary>
        /// Fractions of duration. With duration 0.5 s, the hitbox group is live from 0.1 s to 0.2 s
        /// of stopwatch time.
        /// </summary>
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;

        /// <summary>
        /// From this fraction of duration on, GetMinimumInterruptPriority lets any state interrupt
        /// the swing.
        /// </summary>
        protected float earlyExitPercentTime = 0.4f;

        /// <summary>
        /// Seconds of hit-stop at attack speed 1. ApplyHitstop divides this by attack speed.
        /// </summary>
        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        private bool hasFired;
        private float hitPauseTimer;
        /// <summary>
        /// Fire is called on this one instance at every step of the window. Its record of earlier
        /// hits is what keeps each enemy to a single hit per swing.
        /// </summary>
        private OverlapAttack attack;
        protected bool inHitPause;
        private bool hasHopped;
        /// <summary>
        /// Seconds of swing time elapsed, excluding time spent in hit-stop.
        /// </summary>
        protected float stopwatch;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            StartAimMode(0.5f + duration, false);

            PlayAttackAnimation();

            // Damage, crit roll and team are fixed at this point, so stat changes during the swing
            // do not alter this attack.
            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
        }

        protected virtual void PlayAttackAnimation()
        {
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        protected virtual void PlaySwingEffect()
        {
            EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, false);
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);

            if (!hasHopped)
            {
                // Only a body in the air hops, once per swing.
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    SmallHop(characterMotor, hitHopVelocity);
                }
                hasHopped = true;
            }

            ApplyHitstop();
        }

        protected void ApplyHitstop()
        {
            if (!inHitPause && hitStopDuration > 0f)
            {
                // Scaled by attack speed: 0.012 s at attack speed 2 pauses for 0.006 s. A hit
                // during a pause does not restart the timer.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void FireAttack()
        {
            // Only the authority checks for hits. Fire returning true means at least one target
            // was hit on this call, which triggers the hop and hit-stop.
            if (isAuthority && attack.Fire())
            {
                OnHitEnemyAuthority();
            }
        }

        private void EnterAttack()
        {
            hasFired = true;
            Util.PlaySound(swingSoundString, gameObject);
            PlaySwingEffect();
            if (isAuthority)
            {
                AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Outside a pause the timer keeps falling below zero. Only inHitPause decides whether
            // the swing clock runs.
            hitPauseTimer -= Time.fixedDeltaTime;
            if (hitPauseTimer <= 0f && inHitPause)
            {
                inHitPause = false;
            }

            // The swing's clock stands still during the hit-stop.
            if (!inHitPause)
            {
                stopwatch += Time.fixedDeltaTime;
            }
            else if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }

            // The second clause catches a stopwatch that jumps past both bounds in one step. With
            // duration 0.1 s the window is 0.02 to 0.04 s. A step from 0.015 s to 0.045 s makes
            // both flags true while hasFired is false, so the swing still enters and fires once.
            bool fireStarted = stopwatch >= duration * attackStartPercentTime;
            bool fireEnded = stopwatch >= duration * attackEndPercentTime;

            // A window shorter than one step still fires once.
            if ((fireStarted && !fireEnded) || (fireStarted && fireEnded && !hasFired))
            {
                if (!hasFired)
                {
                    // EnterAttack sets hasFired, so the sound, swing effect and recoil happen once
                    // per swing.
                    EnterAttack();
                }
                FireAttack();
            }

            // Only the authority returns the machine to its main state once the stopwatch reaches
            // duration.
            if (stopwatch >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written here and read in OnDeserialize in the same order. This lets copies of the
            // state elsewhere know the step and play the same Slash animation.
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }

        /// <summary>
        /// Called by the stepped skill with the combo step. PlayAttackAnimation reads the step to
        /// pick the animation.
        /// </summary>
        public void SetStep(int i)
        {
            swingIndex = i;
        }
    }
}
