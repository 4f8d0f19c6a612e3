/*
 * Runs the heavy ballista special as a timed state. OnEnter divides the base duration by attack
 * speed, takes the fire and exit times from the ballista_spec action, and starts the charge sound,
 * cast spotanim and action. FixedUpdate fires once when fixedAge reaches fireTime. Every instance
 * plays the shot animation and sound, but only the authority adds recoil and spawns the
 * projectile. The authority returns to the main state after exitTime. ShotOrigin uses the weapon
 * center when the model provides one, and Fire then re-aims from there toward the crosshair point.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using static OldSchoolRain.Survivors.Adventurer.Components.AdventurerOsrsModel;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Heavy ballista: carrega, dispara uma bolt do centro da arma em direção à mira e volta ao estado principal.
    public class BallistaSpecial : EntityStates.BaseSkillState
    {
        public const string chargeSound = "OsrsBallistaCharge";
        public const string shotSound = "OsrsBallistaShot";

        public static float baseDuration = 3.6f;
        public static float recoil = 3f;
        public static float force = 1500f;
        /// <summary>
        /// Static and shared by all instances, so the origin is logged only on the first shot that
        /// finds a weapon center.
        /// </summary>
        static bool loggedOrigin;

        float duration;
        float fireTime;
        float exitTime;
        bool fired;
        /// <summary>
        /// Fire keeps the weapon-to-target direction only when the target lies more than this many
        /// metres ahead along the aim direction.
        /// </summary>
        const float minAimDistance = 1f;

        // Sons e spotanim para a prévia, em frações da ação, sem depender do attackSpeedStat.
        public static AdventurerActionCue[] LobbyCues()
        {
            var list = new System.Collections.Generic.List<AdventurerActionCue>();
            AdventurerWeapons.AddCue(list, 0f, chargeSound, "ballista_spec_cast", AdventurerStaticValues.ballistaCastHeight);
            AdventurerWeapons.AddCue(list, AdventurerStaticValues.ballistaReleaseTime, shotSound, null, 0f);
            return AdventurerWeapons.Sorted(list);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: an attackSpeedStat of 1.5 gives 3.6 / 1.5 = 2.4 s.
            duration = baseDuration / attackSpeedStat;
            fireTime = ActionTime("ballista_spec", AdventurerStaticValues.ballistaReleaseTime, duration);
            // Clamping to fireTime keeps the exit check, which also waits for fired, from coming
            // due before the shot.
            exitTime = Mathf.Max(ActionEnd("ballista_spec", duration), fireTime);
            characterBody.SetAimTimer(exitTime + 0.5f);
            Util.PlaySound(chargeSound, gameObject);
            var modelTransform = GetModelTransform();
            AdventurerSpotanim.PlayOnModel(modelTransform, "ballista_spec_cast", AdventurerStaticValues.ballistaCastHeight, ActionSpeed("ballista_spec", duration));
            PlayAction(modelTransform, "ballista_spec", duration, Weapon.HeavyBallista);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!fired && fixedAge >= fireTime)
            {
                fired = true;
                Fire();
            }

            if (fired && fixedAge >= exitTime && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        void Fire()
        {
            PlayAnimation("LeftArm, Override", "ShootGun", "ShootGun.playbackRate", 0.3f, 0f);
            Util.PlaySound(shotSound, gameObject);

            // Everything above plays on every instance. Recoil and the projectile are
            // authority-only, so the bolt is spawned once.
            if (!isAuthority) return;

            var aimRay = GetAimRay();
            // With recoil 3, this passes -3, -6, -1.5 and 1.5.
            AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);

            if (AdventurerAssets.ballistaProjectile)
            {
                Vector3 origin = ShotOrigin(aimRay);
                Vector3 direction = aimRay.direction;
                if (origin != aimRay.origin)
                {
                    // Saindo da arma, a bolt vai até o ponto da mira, desde que ele esteja à frente.
                    Vector3 toTarget = PrimaryProjectileAttack.AimPoint(aimRay, AdventurerStaticValues.ballistaRange, healthComponent) - origin;
                    // Example: if the aim point is only 0.5 m ahead of the weapon along the aim
                    // ray, the dot is below 1, so the bolt flies along the plain aim direction.
                    if (Vector3.Dot(toTarget, aimRay.direction) > minAimDistance)
                    {
                        direction = toTarget;
                    }
                }
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = AdventurerAssets.ballistaProjectile,
                    position = origin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = AdventurerStaticValues.ballistaSpecDamageCoefficient * damageStat,
                    force = force,
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                    damageTypeOverride = DamageTypeCombo.GenericSecondary,
                });
            }
        }

        // A bolt sai do centro da arma no modelo.
        Vector3 ShotOrigin(Ray aimRay)
        {
            if (!TryGetWeaponCenter(GetModelTransform(), out Vector3 weaponCenter))
            {
                return aimRay.origin;  // modelo sem as âncoras: atira da mira
            }
            if (!loggedOrigin && characterBody)
            {
                loggedOrigin = true;
                Vector3 bodyForward = characterDirection ? characterDirection.forward : aimRay.direction;
                // Flattening and inverting the body's facing expresses both offsets from the feet
                // in a body frame, with forward along z. The sqrMagnitude check avoids calling
                // LookRotation on a zero vector when the facing is vertical.
                bodyForward.y = 0f;
                Quaternion toBody = bodyForward.sqrMagnitude > 1e-6f
                    ? Quaternion.Inverse(Quaternion.LookRotation(bodyForward)) : Quaternion.identity;
                Log.Info($"Heavy ballista: dardo sai da ballista em {toBody * (weaponCenter - characterBody.footPosition):F2} (m, pes do corpo); mira em {toBody * (aimRay.origin - characterBody.footPosition):F2}");
            }
            return weaponCenter;
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
