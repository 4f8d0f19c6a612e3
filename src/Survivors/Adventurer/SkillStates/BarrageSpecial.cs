/*
 * Runs a barrage special whose subclass only chooses the element and the cast sound; the element
 * indexes AdventurerAssets.barrageProjectiles. OnEnter divides the duration by attack speed and
 * takes the cast and exit times from the cast_barrage action. FixedUpdate fires the barrage once
 * at castTime on the authority, and the authority then returns to main after exitTime. FireBarrage
 * finds the aimed point and spawns the projectile above it, pointing straight down. It lowers the
 * spawn height when a ceiling lies within barrageFallHeight.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Base da barrage: a magia cai de cima sobre o ponto da mira, limitada pelo teto acima dele.
    public abstract class BarrageSpecial : EntityStates.BaseSkillState
    {
        public static float damageCoefficient = AdventurerStaticValues.magicSpecialDamageCoefficient;
        public static float maxDistance = AdventurerStaticValues.magicSpecialMaxDistance;
        public static float baseDuration = 3f;

        protected abstract BarrageElement Element { get; }
        protected abstract string CastSound { get; }

        // Cada spell toca o próprio som no cast.
        protected static AdventurerActionCue[] CastCues(string sound)
        {
            return new[] { new AdventurerActionCue { time = 0f, sound = sound } };
        }

        /// <summary>
        /// Virtual so a subclass can change the damage type; BloodBarrageSpecial keeps this
        /// default.
        /// </summary>
        protected virtual DamageTypeCombo SpellDamageType() => DamageTypeCombo.GenericSecondary;

        float duration;
        float castTime;
        float exitTime;
        bool hasCast;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            StartAimMode(duration + 0.5f, false);
            castTime = AdventurerOsrsModel.ActionTime("cast_barrage", AdventurerStaticValues.barrageCastTime, duration);
            // Clamping to castTime means the exit check, which also needs hasCast, cannot come due
            // before the cast.
            exitTime = Mathf.Max(AdventurerOsrsModel.ActionEnd("cast_barrage", duration), castTime);
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0f);
            Util.PlaySound(CastSound, gameObject);
            AdventurerOsrsModel.PlayAction(GetModelTransform(), "cast_barrage", duration);
        }

        void FireBarrage()
        {
            var barrageProjectile = AdventurerAssets.barrageProjectiles[(int)Element];
            // Without a prefab nothing spawns, but hasCast is already set, so the state still
            // exits normally.
            if (!barrageProjectile) return;

            Vector3 target = FindTargetPoint();
            float height = AdventurerStaticValues.barrageFallHeight;
            // Starting 0.1 m above the target keeps the upward ray from beginning on the ground
            // surface.
            if (Physics.Raycast(target + Vector3.up * 0.1f, Vector3.up, out RaycastHit ceiling, height, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Example: a ceiling 4 m up spawns the spell at 3.5 m. A ceiling 1.2 m up gives
                // 0.7 m, which is raised to the 1 m minimum.
                height = Mathf.Max(1f, ceiling.distance - 0.5f);
            }
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = barrageProjectile,
                position = target + Vector3.up * height,
                rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                owner = gameObject,
                damage = damageCoefficient * damageStat,
                force = 0f,
                crit = RollCrit(), damageColorIndex = DamageColorIndex.Default, damageTypeOverride = SpellDamageType(),
            });
        }

        Vector3 FindTargetPoint()
        {
            Ray aimRay = GetAimRay();
            Vector3 target = aimRay.GetPoint(maxDistance);
            float best = float.MaxValue;
            // RaycastAll returns hits in no set order, so the loop tracks the nearest hit itself.
            // Hits without a HurtBox, such as world geometry, also count as targets.
            foreach (var hit in Physics.RaycastAll(aimRay, maxDistance, LayerIndex.CommonMasks.bullet, QueryTriggerInteraction.Ignore))
            {
                var hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent == healthComponent)
                {
                    continue;  // ignora o próprio corpo
                }
                if (hit.distance < best)
                {
                    best = hit.distance;
                    target = hit.point;
                }
            }
            // If nothing was hit, the far point drops to the floor within 200 m. If there is no
            // floor, the spell targets the midair point.
            if (best == float.MaxValue && Physics.Raycast(target, Vector3.down, out RaycastHit floor, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                target = floor.point;
            }
            return target;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasCast && fixedAge >= castTime)
            {
                hasCast = true;
                if (isAuthority)
                {
                    FireBarrage();
                }
            }

            if (hasCast && fixedAge >= exitTime && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }

    public class BloodBarrageSpecial : BarrageSpecial
    {
        public const string castSound = "OsrsBloodCast";

        /// <summary>
        /// The lobby preview is one cue that plays the blood cast sound at time 0.
        /// </summary>
        public static AdventurerActionCue[] LobbyCues() => CastCues(castSound);

        protected override BarrageElement Element => BarrageElement.Blood;
        protected override string CastSound => castSound;
    }
}
