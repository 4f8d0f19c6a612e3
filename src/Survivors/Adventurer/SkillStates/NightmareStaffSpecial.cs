/*
 * Base for the nightmare-staff specials. Subclasses supply the model, damage, sounds, spotanim and
 * impact effect. OnEnter scales the swing to attack speed and maps the hit into state time.
 * Shortly before the hit, the server locks a target and starts the impact effect early. At the hit
 * time, the server either damages the locked target directly or fires a straight bullet along the
 * aim, and each enemy struck calls OnHitEnemy. A cast cut short on the server still lands its hit
 * from OnExit, and CastCues gives the lobby the same timeline.
 */
using EntityStates;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Shared nightmare-staff special: a two-handed swing whose damage lands at the hit time,
    // on the aimed target or, failing that, as a straight bullet along the aim.
    public abstract class NightmareStaffSpecial : BaseSkillState
    {
        /// <summary>
        /// Cast length at attack speed 1; OnEnter divides it by attack speed.
        /// </summary>
        public static float baseDuration = 3f;

        protected abstract AdventurerOsrsModel.Weapon Model { get; }
        protected abstract float DamageCoefficient { get; }
        protected virtual float CritBonus => 0f;
        protected virtual string CastSound => null;
        protected abstract string CastSpotanim { get; }
        // How far ahead of the hit the target is locked, and where the impact effect's clock starts.
        protected virtual float ImpactLead => 0f;
        protected virtual float ImpactBurstTime => 0f;
        protected abstract GameObject ImpactEffect { get; }

        private float duration;
        private float hitTime;
        private float exitTime;
        private bool fired;
        /// <summary>
        /// Set once the server has searched and started the impact; never reset, so a cast locks at
        /// most once.
        /// </summary>
        private bool locked;
        private HurtBox target;
        /// <summary>
        /// Body that LockTarget already gave an impact effect, so HitTarget doesn't add a second
        /// one on it.
        /// </summary>
        private CharacterBody impactBody;

        /// <summary>
        /// Preview timeline: cast sound and spotanim at 0, and the hit sound at the unscaled
        /// nightmareSpecHitTime, in time order.
        /// </summary>
        protected static AdventurerActionCue[] CastCues(string sound, string spotanim, string hitSound)
        {
            var cues = new List<AdventurerActionCue>();
            AdventurerWeapons.AddCue(cues, 0f, sound, spotanim, AdventurerStaticValues.nightmareCastSpotanimHeight);
            AdventurerWeapons.AddCue(cues, AdventurerStaticValues.nightmareSpecHitTime, hitSound, null, 0f);
            return AdventurerWeapons.Sorted(cues);
        }

        /// <summary>
        /// Called after damage lands on an enemy, by direct hit or bullet; empty unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual void OnHitEnemy()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = NightmareStaffSpecial.baseDuration / this.attackSpeedStat;
            hitTime = AdventurerOsrsModel.ActionTime("nightmare_spec", AdventurerStaticValues.nightmareSpecHitTime, duration);
            // The state never ends before the hit.
            exitTime = Mathf.Max(
                AdventurerOsrsModel.ActionEnd("nightmare_spec", duration), hitTime);

            base.characterBody.SetAimTimer(exitTime + 0.5f);
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration);
            if (!string.IsNullOrEmpty(CastSound))
                Util.PlaySound(CastSound, base.gameObject);
            var model = base.GetModelTransform();
            AdventurerSpotanim.PlayOnModel(model, CastSpotanim, AdventurerStaticValues.nightmareCastSpotanimHeight,
                AdventurerOsrsModel.ActionSpeed("nightmare_spec", duration));
            AdventurerOsrsModel.PlayAction(model, "nightmare_spec", duration, Model);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The server locks the target ImpactLead ahead of the hit so the impact can lead in.
            if (!locked && NetworkServer.active && base.fixedAge >= hitTime - ImpactLead)
                LockTarget(ImpactBurstTime - Mathf.Max(hitTime - base.fixedAge, 0f));
            // fired flips on every copy so the exit check can pass, but only the server deals
            // damage.
            if (!fired && base.fixedAge >= hitTime)
            {
                fired = true;
                if (NetworkServer.active)
                    ServerHit();
            }
            // Only the authority ends the state; other copies follow.
            if (fired && base.fixedAge >= exitTime && base.isAuthority)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // On the server, a cast cut short still lands its hit unless the state machine is
            // being destroyed or the body is dead.
            if (!fired && NetworkServer.active && !base.isAuthority && !this.outer.destroying && healthComponent && healthComponent.alive)
            {
                // Set before ServerHit so the hit can't land a second time.
                fired = true;
                ServerHit();
            }
            base.OnExit();
        }

        /// <summary>
        /// startAge sets how far along the impact effect's clock begins. With ImpactLead and
        /// ImpactBurstTime both 0.5 and hitTime 1.0, a lock at age 0.52 passes 0.5 − 0.48 = 0.02,
        /// so the burst peaks at the hit. A lock at or after hitTime passes the full
        /// ImpactBurstTime.
        /// </summary>
        private void LockTarget(float startAge)
        {
            // Set first, so an empty search still counts as locked and isn't repeated every tick.
            locked = true;
            target = FindTarget(base.GetAimRay());
            var body = target && target.healthComponent ? target.healthComponent.body : null;
            if (!body)
                return;
            impactBody = body;
            SpawnImpact(body.corePosition, body, startAge);
        }

        private void ServerHit()
        {
            // A cast ended before the lead time never locked, so it locks now with the full burst
            // time.
            if (!locked)
                LockTarget(ImpactBurstTime);
            Ray aimRay = base.GetAimRay();
            // Searches again if the locked target died or vanished before the hit.
            if (!target || !target.healthComponent || !target.healthComponent.alive)
                target = FindTarget(aimRay);
            bool isCrit = base.RollCrit();
            float damage = DamageCoefficient * this.damageStat;
            // A crit adds CritBonus scaled by crit chance, capped at 100%: CritBonus 1 at 50% crit
            // gives ×1.5.
            if (isCrit && CritBonus > 0f)
                damage *= 1f + CritBonus * Mathf.Clamp01(base.characterBody.crit / 100f);

            HealthComponent targetHealth = target ? target.healthComponent : null;
            // Only a live target that friendly-fire rules allow is hit directly; anything else
            // becomes a straight bullet.
            if (targetHealth && targetHealth.alive && FriendlyFireManager.ShouldDirectHitProceed(targetHealth, TeamComponent.GetObjectTeam(base.gameObject)))
            {
                HitTarget(target, damage, isCrit, aimRay.origin);
                return;
            }

            // Miss: a straight bullet along the aim.
            FireStraight(aimRay, damage, isCrit);
        }

        /// <summary>
        /// Deals the damage to the hurtbox's health component, pushing it with force 1000 along the
        /// line from the caster to the body's core.
        /// </summary>
        private void HitTarget(HurtBox hurtBox, float damage, bool crit, Vector3 from)
        {
            HealthComponent targetHealth = hurtBox.healthComponent;
            CharacterBody targetBody = targetHealth.body;
            Vector3 impactPoint = targetBody ? targetBody.corePosition : hurtBox.transform.position;
            DamageInfo damageInfo = new DamageInfo
            {
                damage = damage,
                attacker = base.gameObject,
                inflictor = base.gameObject,
                force = (impactPoint - from).normalized * 1000f,
                crit = crit,
                procCoefficient = 1f,
                position = impactPoint,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericSecondary,
                procChainMask = default,
                inflictedHurtbox = hurtBox
            };
            // Damage goes in first, then the global hit events, so on-hit and on-any-hit effects
            // fire as for a normal attack.
            targetHealth.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, targetHealth.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, targetHealth.gameObject);
            // An impact is added only when LockTarget didn't already put one on this body, for
            // example after a retarget.
            if (!targetBody || targetBody != impactBody)
                SpawnImpact(impactPoint, targetBody, ImpactBurstTime);
            OnHitEnemy();
        }

        /// <summary>
        /// One bullet with no spread and no falloff, limited to nightmareStaffRange; it has no
        /// tracer or hit effect, so its impact visual comes from OnBulletHit.
        /// </summary>
        private void FireStraight(Ray aimRay, float damage, bool crit)
        {
            new BulletAttack
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damage,
                force = 1000f,
                isCrit = crit,
                procCoefficient = 1f,
                damageType = DamageTypeCombo.GenericSecondary,
                damageColorIndex = DamageColorIndex.Default,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = AdventurerStaticValues.nightmareStaffRange,
                radius = AdventurerStaticValues.nightmareStaffRadius,
                hitMask = LayerIndex.CommonMasks.bullet,
                stopperMask = LayerIndex.CommonMasks.bullet,
                smartCollision = true,
                hitEffectPrefab = null,
                tracerEffectPrefab = null,
                hitCallback = OnBulletHit
            }.Fire();
        }

        /// <summary>
        /// Returns the live enemy hurtbox nearest in angle to the aim, within
        /// nightmareStaffSearchCone and nightmareStaffRange, in line of sight; null if there is
        /// none.
        /// </summary>
        private HurtBox FindTarget(Ray aimRay)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                maxAngleFilter = AdventurerStaticValues.nightmareStaffSearchCone,
                maxDistanceFilter = AdventurerStaticValues.nightmareStaffRange,
                teamMaskFilter = TeamMask.GetEnemyTeams(TeamComponent.GetObjectTeam(base.gameObject)),
                filterByLoS = true,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            foreach (HurtBox result in search.GetResults())
            {
                if (result && result.healthComponent && result.healthComponent.alive)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Checks for an enemy hit before the default callback applies damage, because that damage
        /// may kill the target. The default result is returned unchanged, so the bullet stops as it
        /// otherwise would.
        /// </summary>
        private bool OnBulletHit(BulletAttack attack, ref BulletAttack.BulletHit hit)
        {
            HurtBox hurtBox = hit.hitHurtBox;
            HealthComponent hitHealth = hurtBox ? hurtBox.healthComponent : null;
            bool enemyHit = hitHealth && hitHealth.alive && hitHealth != base.healthComponent &&
                hurtBox.teamIndex != TeamComponent.GetObjectTeam(base.gameObject);
            bool result = BulletAttack.defaultHitCallback(attack, ref hit);
            // Every bullet hit gets an impact at the hit point; only an enemy hit attaches it to
            // the enemy's body.
            SpawnImpact(hit.point, enemyHit ? hitHealth.body : null, ImpactBurstTime);
            if (enemyHit)
                OnHitEnemy();
            return result;
        }

        // startAge starts the effect's clock mid-burst; a live target body sets the position and
        // is referenced over the network.
        private void SpawnImpact(Vector3 point, CharacterBody targetBody, float startAge)
        {
            var effect = ImpactEffect;
            // Subclasses without an impact effect show nothing.
            if (!effect)
                return;
            var data = new EffectData
            {
                origin = point,
                scale = 1f,
                genericFloat = startAge
            };
            // A live body moves the effect to its feet and sends a network reference to the body
            // along with it.
            if (targetBody)
            {
                data.origin = targetBody.footPosition;
                data.SetNetworkedObjectReference(targetBody.gameObject);
            }
            EffectManager.SpawnEffect(effect, data, true);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
