/*
 * Fires a set number of arrows as the ranged special. Each arrow leaves at a release time on the
 * bow animation, mapped onto a duration scaled by attack speed. The state leaves once the last
 * shot is out and the bow action has ended. Every peer runs the shot timing for sound and gesture,
 * but only the authority spawns projectiles. LobbyCues exposes the same release times and sounds
 * as action cues.
 */
using System.Collections.Generic;
using OldSchoolRain.Survivors.Adventurer.Components;
using UnityEngine;
using EntityStates;
using RoR2;
using RoR2.Projectile;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class RangedSpecial : BaseSkillState
	{
		public static float damageCoefficient = AdventurerStaticValues.rangedSpecialDamageCoefficient;
		public static float baseDuration = 2.4f;
		public static int shotCount = 2;
		public static float recoil = 1f;
		public static float force = 600f;
		private float duration;
		private float exitTime;
		private float[] shotTimes;
		private int shotsFired;
		public static readonly string[] fireSounds = { "OsrsVenatorFire1", "OsrsVenatorFire2" };

		public static AdventurerActionCue[] LobbyCues()
		{
			List<AdventurerActionCue> cues = new List<AdventurerActionCue>();
			for (int shot = 0; shot < shotCount; shot++)
			{
				// Cue times are in animation time, not state seconds: shot n comes at
				// arrowReleaseTime plus n times the second-shot delay.
				AdventurerWeapons.AddCue(cues, ShotAnimTime(shot), fireSounds[shot % fireSounds.Length], null, 0f);
			}
			return AdventurerWeapons.Sorted(cues);
		}

		private static float ShotAnimTime(int index)
		{
			return AdventurerStaticValues.arrowReleaseTime + index * AdventurerStaticValues.venatorSecondShotDelay;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// Attack speed 2 turns 2.4 s into 1.2 s, and the shot times below scale with it.
			duration = baseDuration / attackSpeedStat;
			shotTimes = new float[shotCount];
			for (int shot = 0; shot < shotCount; shot++)
			{
				shotTimes[shot] = AdventurerOsrsModel.ActionTime("bow", ShotAnimTime(shot), duration);
			}
			// Exit waits for the later of the bow action's end and the last shot.
			exitTime = Mathf.Max(AdventurerOsrsModel.ActionEnd("bow", duration), shotTimes[shotCount - 1]);
			// Keeps the body aiming for one second past the move.
			characterBody.SetAimTimer(duration + 1f);
			AdventurerOsrsModel.PlayAction(GetModelTransform(), "bow", duration, AdventurerOsrsModel.Weapon.VenatorBow);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// A while loop, so a tick that passes several release times fires all of them in
			// order.
			while (shotsFired < shotCount && fixedAge >= shotTimes[shotsFired])
			{
				FireShot(shotsFired);
				shotsFired++;
			}
			if (shotsFired >= shotCount && fixedAge >= exitTime && isAuthority)
			{
				outer.SetNextStateToMain();
			}
		}

		private void FireShot(int index)
		{
			PlayAnimation("LeftArm, Override", "ShootGun", "ShootGun.playbackRate", 0.3f);
			Util.PlaySound(fireSounds[index % fireSounds.Length], gameObject);
			// On non-authority peers, or with no projectile prefab, the shot stops after the
			// gesture and sound.
			if (!isAuthority || !AdventurerAssets.venatorProjectile)
			{
				return;
			}
			Ray aimRay = GetAimRay();
			AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);
			ProjectileManager.instance.FireProjectile(new FireProjectileInfo
			{
				projectilePrefab = AdventurerAssets.venatorProjectile,
				position = aimRay.origin,
				rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
				owner = gameObject,
				damage = damageCoefficient * damageStat,
				force = force,
				crit = RollCrit(),
				damageColorIndex = DamageColorIndex.Default,
				damageTypeOverride = DamageTypeCombo.GenericSecondary
			});
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
