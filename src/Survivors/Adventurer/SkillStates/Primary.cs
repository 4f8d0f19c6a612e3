/*
 * Runs the adventurer's primary attacks as entity states whose numbers all come from an
 * AdventurerWeaponDef. A melee base fills BaseMeleeAttack's fields from the weapon, and a
 * projectile base fills GenericProjectileBaseState's; both time hits and effects on the OSRS
 * model's action timeline, scaled to the attack's duration. Both share two helpers. PrimaryTimer
 * stamps the style controller with when the next primary may begin, and the two skill defs check
 * that in CanExecute. SpecQueue holds a secondary press until the hit frame, then fires the
 * secondary while the lowered interrupt priority lets it take over. QuickPrayers is a StylePrayer
 * with its own duration, sounds and server hook.
 */
using System.Collections.Generic;
using OldSchoolRain.Modules.BaseStates;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2.Projectile;
using RoR2.Skills;
using EntityStates;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // the weapon carries its own hitbox window, sound, damage type and style (AdventurerWeaponDef),
    // so the three weapons don't need three state classes; only mechanically different moves (special attacks) do
    public abstract class PrimaryMeleeAttack : BaseMeleeAttack
	{
		/// <summary>
		/// Supplied by each concrete attack; read in OnEnter and again later for sounds, effects,
		/// crit bonus and animation.
		/// </summary>
		protected abstract AdventurerWeaponDef Weapon { get; }
		/// <summary>
		/// Seconds into the state at which a queued secondary may fire and the interrupt priority
		/// drops from PrioritySkill to Skill.
		/// </summary>
		private float specOpenTime;
		/// <summary>
		/// Holds a buffered secondary press between fixed updates on the authority.
		/// </summary>
		private bool specQueued;

        public override void OnEnter()
		{
            AdventurerWeaponDef weapon = Weapon;
            hitboxGroupName = weapon.hitboxGroup;
            // Starts from the generic primary combo and ORs in the weapon's own flags, so the
            // weapon adds to the primary tag instead of replacing it.
            damageType = DamageTypeCombo.GenericPrimary;
            damageType.damageType |= weapon.damageType;
			if (weapon.sizeBonus)
			{
				// The combo is passed by reference, so the mark lands on the damage type this
				// swing uses.
				AdventurerColossalBlade.Mark(ref damageType);
			}
            damageCoefficient = weapon.damageCoefficient;
            procCoefficient = 1f;
            pushForce = weapon.force;
            bonusForce = Vector3.zero;
            // Base length in game ticks: a weapon of n ticks lasts n times tickSeconds before the
            // base class turns it into duration.
            baseDuration = weapon.ticks * AdventurerStaticValues.tickSeconds;
			earlyExitPercentTime = 1f;
			hitStopDuration = 0.012f;
			attackRecoil = weapon.recoil;
            hitHopVelocity = 4f;

            swingSoundString = weapon.attackSound;
            hitSoundString = "";
            // Weapons without their own muzzle alternate by combo step: an even swingIndex gives
            // SwingLeft and an odd one gives SwingRight.
            muzzleString = !string.IsNullOrEmpty(weapon.swingMuzzle) ? weapon.swingMuzzle
                : (swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight");
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = weapon.swingEffect != null ? weapon.swingEffect : AdventurerAssets.swordSwingEffect;
            hitEffectPrefab = AdventurerAssets.swordHitImpactEffect;
            impactSound = AdventurerAssets.SwordHitSound;

            base.OnEnter();
			// Maps the weapon's hit start and end times on its sequence into state seconds, then
			// into fractions of duration: a hit at 0.3 s of a 0.6 s state gives 0.5. This uses
			// duration, so it follows base.OnEnter.
			attackStartPercentTime = AdventurerOsrsModel.ActionTime(weapon.sequence, weapon.hitTime, duration) / duration;
			attackEndPercentTime = AdventurerOsrsModel.ActionTime(weapon.sequence, weapon.hitEndTime, duration) / duration;

			// The spec window opens when the hit ends, clamped by SpecQueue.OpenTime to at least
			// one fixed step before the state ends.
			specOpenTime = SpecQueue.OpenTime(attackEndPercentTime * duration, duration);
            // Records when this attack ends, so the skill defs refuse a new primary until then.
            PrimaryTimer.Start(gameObject, duration);

            // A weapon without a windup sound counts as already done. Otherwise the sound plays
            // once, the first time fixedAge reaches its mapped time, checked here and on each
            // fixed update.
            windupSoundDone = string.IsNullOrEmpty(weapon.windupSound);
            windupSoundAt = AdventurerOsrsModel.ActionTime(weapon.sequence, weapon.windupSoundTime, duration);
            PlayWindupSound();
        }

        private float windupSoundAt;
        private bool windupSoundDone;

		public override void FixedUpdate()
		{
			base.FixedUpdate();
            PlayWindupSound();
			// Only the authority keeps a queue; on other peers Update always returns false.
			specQueued = SpecQueue.Update(isAuthority, inputBank, skillLocator, specQueued, stopwatch >= specOpenTime);
		}

        private void PlayWindupSound()
		{
            if (windupSoundDone || fixedAge < windupSoundAt) return;
            windupSoundDone = true;
            Util.PlaySound(Weapon.windupSound, gameObject);
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Before the window only PrioritySkill can interrupt the swing; from then on Skill
			// can, which lets the queued secondary replace it.
			return stopwatch < specOpenTime ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
		}

        protected override void PlaySwingEffect()
        {
            GameObject effect = Weapon.hitboxSwingEffect;
            // The weapon's hitbox effect is used only when the group has at least one hitbox;
            // without the effect or a hitbox it falls back to the base swing effect.
            HitBoxGroup group = effect != null ? FindHitBoxGroup(hitboxGroupName) : null;
            HitBox hitbox = group != null && group.hitBoxes != null && group.hitBoxes.Length > 0 ? group.hitBoxes[0] : null;
            if (hitbox == null)
            {
                base.PlaySwingEffect();
                return;
            }
            Transform t = hitbox.transform;
            // Half of lossyScale.z is half the box depth, so the origin sits on the rear face: a 4
            // m deep box puts it 2 m behind its centre.
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = t.position - t.forward * (t.lossyScale.z * 0.5f),
                rotation = t.rotation
            }, false);
        }

        protected override void PlayAttackAnimation()
        {
            // Plays the rig's SlashN gesture, numbered swingIndex plus 1, with a crossfade of a
            // tenth of duration, together with the OSRS model action for the weapon's sequence.
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.1f * duration);
            AdventurerOsrsModel.PlayAction(GetModelTransform(), Weapon.sequence, duration);
        }
	}

	public abstract class PrimaryProjectileAttack : GenericProjectileBaseState
	{
		protected abstract AdventurerWeaponDef Weapon { get; }
		private float specOpenTime;
		private bool specQueued;
		/// <summary>
		/// How far ahead along the aim the target point must lie, measured from the spawn point,
		/// before the shot is turned toward it.
		/// </summary>
		private const float minAimDistance = 1f;

        public override void OnEnter()
		{
            AdventurerWeaponDef weapon = Weapon;
            projectilePrefab = weapon.projectile;
            attackSoundString = weapon.attackSound;
            baseDuration = weapon.ticks * AdventurerStaticValues.tickSeconds;
			// Zero here; after base.OnEnter the real delay is set from the weapon's hit time.
			baseDelayBeforeFiringProjectile = 0f;
			damageCoefficient = weapon.damageCoefficient;
			force = weapon.force;
			recoilAmplitude = weapon.recoil;
			bloom = weapon.bloom;

			base.OnEnter();
			if (!string.IsNullOrEmpty(weapon.castSound))
			{
				Util.PlaySound(weapon.castSound, gameObject);
			}

			if (!string.IsNullOrEmpty(weapon.castSpotanim))
			{
				// Plays at the sequence's action speed for this duration, so the cast effect stays
				// in step with the animation.
				AdventurerSpotanim.PlayCast(GetModelTransform(), weapon.castSpotanim, weapon.castSpotanimHeight, weapon.castSpotanimTipAnchor,
					AdventurerOsrsModel.ActionSpeed(weapon.sequence, duration));
			}

			// Fires on the sequence's hit frame mapped into state seconds; the spec window opens
			// at that same moment.
			delayBeforeFiringProjectile = AdventurerOsrsModel.ActionTime(weapon.sequence, weapon.hitTime, duration);
			specOpenTime = SpecQueue.OpenTime(delayBeforeFiringProjectile, duration);
            PrimaryTimer.Start(gameObject, duration);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			specQueued = SpecQueue.Update(isAuthority, inputBank, skillLocator, specQueued, stopwatch >= specOpenTime);
		}

		public override void ModifyProjectileInfo(ref FireProjectileInfo fireProjectileInfo)
		{
            base.ModifyProjectileInfo(ref fireProjectileInfo);
			// Every shot is tagged as a generic primary, whatever the prefab carries.
			fireProjectileInfo.damageTypeOverride = DamageTypeCombo.GenericPrimary;
			float critBonus = Weapon.critBonus;
			// Crits gain extra damage scaled by crit chance, which is clamped to 100%. For
			// example, critBonus 0.5 at 40% crit multiplies damage by 1 + 0.5 × 0.4 = 1.2.
			if (fireProjectileInfo.crit && critBonus > 0f)
			{
				fireProjectileInfo.damage *= 1f + critBonus * Mathf.Clamp01(characterBody.crit / 100f);
			}
			// Keeps the base position and rotation when there is no weapon origin, or when world
			// geometry lies between the aim origin and the weapon origin.
			if (!WeaponOrigin(out Vector3 start))
			{
				return;
			}
			Ray aimRay = GetAimRay();
			if (Physics.Linecast(aimRay.origin, start, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				return;
			}
			// Otherwise the shot moves to the weapon and turns toward the point where the original
			// aim lands, within the projectile's range.
			Vector3 aimed = fireProjectileInfo.rotation * Vector3.forward;
			Vector3 direction = AimPoint(new Ray(aimRay.origin, aimed), ProjectileRange(), healthComponent) - start;
			fireProjectileInfo.position = start;
			// Turns only if the target is more than minAimDistance ahead along the aim. A nearer
			// point, or one behind, keeps the original rotation.
			if (Vector3.Dot(direction, aimed) > minAimDistance)
			{
				fireProjectileInfo.rotation = Util.QuaternionSafeLookRotation(direction);
			}
		}

		private bool WeaponOrigin(out Vector3 start)
		{
			AdventurerWeaponDef weapon = Weapon;
			// A tip offset takes precedence. Failing that, weapons flagged to fire from their
			// centre use the model's weapon centre, and all other weapons report no origin.
			if (weapon.projectileTipOffset is Vector3 tipOffset)
			{
				return AdventurerOsrsModel.TryGetWeaponTip(GetModelTransform(), tipOffset, out start);
			}
			if (!weapon.projectileFromWeaponCenter || !AdventurerOsrsModel.TryGetWeaponCenter(GetModelTransform(), out start))
			{
				start = Vector3.zero;
				return false;
			}
			// Logs once per weapon name, through the static set. It gives the spawn point and the
			// aim origin relative to the feet, rotated into the body's flat facing.
			if (characterBody && loggedWeaponCenter.Add(weapon.name))
			{
				Ray aimRay = GetAimRay();
				Vector3 facing = characterDirection ? characterDirection.forward : aimRay.direction;
				facing.y = 0f;
				Quaternion toBody = facing.sqrMagnitude > 1e-6f ? Quaternion.Inverse(Quaternion.LookRotation(facing)) : Quaternion.identity;
				Log.Info(weapon.name + ": projetil sai da arma em "
					+ (toBody * (start - characterBody.footPosition)).ToString("F2") + " (m, pes do corpo); mira em "
					+ (toBody * (aimRay.origin - characterBody.footPosition)).ToString("F2"));
			}
			return true;
		}

		private float ProjectileRange()
		{
			// Range is speed times lifetime for a ProjectileSimple prefab: 80 m/s for 2 s gives
			// 160. Other prefabs, or zero values, fall back to 280.
			ProjectileSimple simple = projectilePrefab ? projectilePrefab.GetComponent<ProjectileSimple>() : null;
			return simple && simple.desiredForwardSpeed > 0f && simple.lifetime > 0f
				? simple.desiredForwardSpeed * simple.lifetime
				: 280f;
		}

		/// <summary>
		/// Returns the nearest bullet-layer hit along the ray that is not one of the shooter's own
		/// hurtboxes, or the point at full range when nothing is hit.
		/// </summary>
		public static Vector3 AimPoint(Ray aimRay, float range, HealthComponent self)
		{
			Vector3 point = aimRay.GetPoint(range);
			float nearest = float.MaxValue;
			// RaycastAll gives hits in no set order, so the loop keeps the smallest distance.
			foreach (RaycastHit hit in Physics.RaycastAll(aimRay, range, LayerIndex.CommonMasks.bullet, QueryTriggerInteraction.Ignore))
			{
				HurtBox hurt = hit.collider.GetComponent<HurtBox>();
				if (hurt && hurt.healthComponent && hurt.healthComponent == self)
				{
					continue;
				}
				if (hit.distance < nearest)
				{
					nearest = hit.distance;
					point = hit.point;
				}
			}
			return point;
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return stopwatch < specOpenTime ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
		}

		public override void PlayAnimation(float duration)
		{
			if (GetModelAnimator())
			{
				// Magic weapons use the ThrowBomb gesture and all other styles use the left-arm
				// ShootGun. The OSRS model action plays in both cases.
				if (Weapon.style == CombatStyle.Magic)
				{
					PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", this.duration);
				}
				else
				{
					PlayAnimation("LeftArm, Override", "ShootGun", "ShootGun.playbackRate", this.duration);
				}
			}
			AdventurerOsrsModel.PlayAction(GetModelTransform(), Weapon.sequence, this.duration);
		}

        /// <summary>
        /// Shared by every projectile attack and never cleared, so each weapon logs once per
        /// session.
        /// </summary>
        private static readonly HashSet<string> loggedWeaponCenter = new HashSet<string>();
	}

	internal static class PrimaryTimer
	{
        /// <summary>
        /// Writes an absolute fixedTime deadline to the style controller; bodies without one are
        /// skipped.
        /// </summary>
        public static void Start(GameObject body, float duration)
		{
            AdventurerStyleController stance = body.GetComponent<AdventurerStyleController>();
            if (stance)
            {
                stance.nextPrimaryTime = Time.fixedTime + duration;
            }
		}

        public static bool Ready(GenericSkill skillSlot)
		{
			AdventurerStyleController stance = skillSlot.characterBody ? skillSlot.characterBody.GetComponent<AdventurerStyleController>() : null;
			// Allows a start one fixed step early: with a 10.00 deadline and 0.02 s steps, the
			// primary is ready at 9.98. With no controller it is always ready.
			return !stance || Time.fixedTime + Time.fixedDeltaTime >= stance.nextPrimaryTime;
		}
	}

	internal static class SpecQueue
	{
		/// <summary>
		/// Returns the new queued flag. A secondary press sets it; once the window is open the
		/// secondary is tried and the flag clears whether or not it ran. Without authority, input
		/// or a secondary slot, the flag clears.
		/// </summary>
		public static bool Update(bool isAuthority, InputBankTest inputBank, SkillLocator skillLocator, bool queued, bool windowOpen)
		{
			if (!isAuthority || !inputBank || !skillLocator || !skillLocator.secondary)
			{
				return false;
			}
			if (inputBank.skill2.justPressed)
			{
				queued = true;
			}
			if (queued && windowOpen)
			{
				skillLocator.secondary.ExecuteIfReady();
				return false;
			}
			return queued;
		}

		public static float OpenTime(float attackTime, float duration)
		{
			// Clamps into the range from 0 to duration minus one step: attackTime 0.5 in a 0.4 s
			// state with 0.02 s steps opens at 0.38, so the window opens before the state ends.
			return Mathf.Max(0f, Mathf.Min(attackTime, duration - Time.fixedDeltaTime));
		}
	}

	// CanExecute runs before the state is built, so the timer gate lives on the skill, not in OnEnter
    public class PrimarySkillDef : SkillDef, IAdventurerWeaponSkill
	{
		public AdventurerWeaponDef weapon { get; set; }

		public override bool CanExecute(GenericSkill skillSlot)
		{
			return base.CanExecute(skillSlot) && PrimaryTimer.Ready(skillSlot);
		}
	}

    public class SteppedPrimarySkillDef : SteppedSkillDef, IAdventurerWeaponSkill
	{
		public AdventurerWeaponDef weapon { get; set; }

		public override bool CanExecute(GenericSkill skillSlot)
		{
			// Same gate as PrimarySkillDef: base readiness plus the primary deadline.
			return base.CanExecute(skillSlot) && PrimaryTimer.Ready(skillSlot);
		}
	}

	public class QuickPrayers : StylePrayer
	{
		/// <summary>
		/// Uses the quick-prayer duration and protect sounds by style. On the server it applies the
		/// quick prayers after the base has cleared old prayers and added the style buff.
		/// </summary>
		protected override float PrayerDuration => AdventurerStaticValues.quickPrayerDuration;

		protected override string ActivationSound(CombatStyle style)
		{
			if (style == CombatStyle.Ranged) return "OsrsProtectMissiles";
			if (style == CombatStyle.Magic) return "OsrsProtectMagic";
			return "OsrsProtectMelee";
		}

		protected override void OnPrayerServer()
		{
			AdventurerQuickPrayers.Apply(characterBody, prayerStyle, PrayerDuration);
		}
	}
}
