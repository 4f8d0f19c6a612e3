// Stand-in for the game's attacks and searches: layers, OverlapAttack (hurtboxes inside hitbox boxes),
// BulletAttack (rays through hurtboxes and world), BlastAttack (a sphere), BullseyeSearch and
// SphereSearch over the run's hurtboxes. Written from the mod's calls; geometry through the engine's Physics.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
        }
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    internal static class Hits
    {
        /// Deals a hit as the game's attacks do: damage, then the on-hit procs.
        public static void Deal(HealthComponent victim, DamageInfo info)
        {
            // Runs at once wherever it is called; the game deals these hits on the server only and
            // has clients report theirs over the network.
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
        }

        public static bool CanHit(HealthComponent victim, GameObject attacker, TeamIndex team, AttackerFiltering filtering = AttackerFiltering.Default)
        {
            if (!victim || !victim.alive) return false;
            if (attacker && victim.gameObject == attacker) return filtering == AttackerFiltering.AlwaysHitSelf || filtering == AttackerFiltering.AlwaysHit;
            return FriendlyFireManager.ShouldDirectHitProceed(victim, team);
        }

        public static HurtBox HurtBoxOf(Collider collider) => collider ? collider.GetComponent<HurtBox>() : null;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public HitBoxGroup hitBoxGroup;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null) => On.RoR2.OverlapAttack.CallFire(this, hitResults);

        /// Each health component is hit once per attack, however many times Fire runs.
        internal bool FireImpl(List<HurtBox> hitResults)
        {
            if (!hitBoxGroup) return false;
            bool hitAny = false;
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
            {
                if (!hitBox || !hitBox.gameObject.activeInHierarchy) continue;
                Transform box = hitBox.transform;
                foreach (Collider collider in Physics.OverlapBox(box.position, box.lossyScale * 0.5f, box.rotation, LayerIndex.entityPrecise.mask))
                {
                    HurtBox hurtBox = Hits.HurtBoxOf(collider);
                    HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                    // The attackerFiltering field is not read here; the game's OverlapAttack
                    // consults it when deciding whether to hit its own attacker.
                    if (!Hits.CanHit(victim, attacker, teamIndex, AttackerFiltering.NeverHitSelf) || ignored.Contains(victim)) continue;
                    ignored.Add(victim);
                    hitAny = true;
                    hitResults?.Add(hurtBox);
                    Vector3 away = victim.transform.position - (attacker ? attacker.transform.position : box.position);
                    away.y = 0f;
                    Hits.Deal(victim, new DamageInfo
                    {
                        attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient,
                        damageType = damageType, damageColorIndex = damageColorIndex, position = hurtBox.transform.position,
                        force = forceVector + away.normalized * pushAwayForce, procChainMask = procChainMask, inflictedHurtbox = hurtBox
                    });
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, hurtBox.transform.position, -away, true);
                    if (impactSound != NetworkSoundEventIndex.Invalid) EffectManager.SimpleSoundEffect(impactSound, hurtBox.transform.position, true);
                }
            }
            return hitAny;
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public struct BulletHit
        {
            public Vector3 direction, point, surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public static readonly HitCallback defaultHitCallback = (BulletAttack b, ref BulletHit h) => On.RoR2.BulletAttack.CallDefaultHitCallback(b, ref h);

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, force, procCoefficient = 1f, maxDistance = 200f, radius;
        public uint bulletCount = 1;
        public bool isCrit, smartCollision;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask hitMask = LayerIndex.CommonMasks.bullet, stopperMask = LayerIndex.CommonMasks.bullet;
        public HitCallback hitCallback = defaultHitCallback;
        public ProcChainMask procChainMask;

        public static bool DefaultHitCallbackImplementation(BulletAttack bulletAttack, ref BulletHit hitInfo) => defaultHitCallback(bulletAttack, ref hitInfo);

        internal static bool DefaultHitCallbackImpl(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            HealthComponent victim = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (bulletAttack.hitEffectPrefab) EffectManager.SimpleImpactEffect(bulletAttack.hitEffectPrefab, hitInfo.point, hitInfo.surfaceNormal, true);
            if (!Hits.CanHit(victim, bulletAttack.owner, TeamComponent.GetObjectTeam(bulletAttack.owner))) return false;
            Hits.Deal(victim, new DamageInfo
            {
                attacker = bulletAttack.owner, inflictor = bulletAttack.weapon, damage = bulletAttack.damage, crit = bulletAttack.isCrit,
                procCoefficient = bulletAttack.procCoefficient, damageType = bulletAttack.damageType, damageColorIndex = bulletAttack.damageColorIndex,
                position = hitInfo.point, force = hitInfo.direction * bulletAttack.force, procChainMask = bulletAttack.procChainMask, inflictedHurtbox = hitInfo.hitHurtBox
            });
            return true;
        }

        /// Each bullet goes along the aim, hitting what it meets in order until something stops it.
        public void Fire()
        {
            // Spread, falloff, tracers and smart collision are ignored in this stub, so every
            // bullet goes exactly along the aim at full damage; the game's bullets spread between
            // minSpread and maxSpread, lose damage with distance under DefaultBullet and draw
            // tracers.
            Vector3 direction = aimVector.normalized;
            for (uint i = 0; i < bulletCount; i++)
            {
                var ray = new Ray(origin, direction);
                RaycastHit[] hits = radius > 0f ? Physics.SphereCastAll(ray, radius, maxDistance, hitMask, QueryTriggerInteraction.Ignore)
                    : Physics.RaycastAll(ray, maxDistance, hitMask, QueryTriggerInteraction.Ignore);
                var seen = new HashSet<HealthComponent>();
                foreach (RaycastHit hit in hits.OrderBy(h => h.distance))
                {
                    HurtBox hurtBox = Hits.HurtBoxOf(hit.collider);
                    if (hurtBox && hurtBox.healthComponent && (hurtBox.healthComponent.gameObject == owner || !seen.Add(hurtBox.healthComponent))) continue;
                    var info = new BulletHit
                    {
                        direction = direction, point = hit.point, surfaceNormal = hit.normal, distance = hit.distance, collider = hit.collider,
                        hitHurtBox = hurtBox
                    };
                    hitCallback(this, ref info);
                    if ((stopperMask.value & (1 << hit.collider.gameObject.layer)) != 0) break;
                }
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public struct HitPoint
        {
            public HurtBox hurtBox;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float baseDamage, baseForce, radius, procCoefficient = 1f;
        public Vector3 position, bonusForce;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;

        /// Every enemy with a hurtbox within the radius is hit once.
        public Result Fire()
        {
            var points = new List<HitPoint>();
            var seen = new HashSet<HealthComponent>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = Hits.HurtBoxOf(collider);
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!Hits.CanHit(victim, attacker, teamIndex, attackerFiltering) || !seen.Add(victim)) continue;
                Vector3 at = collider.ClosestPoint(position);
                float distance = Vector3.Distance(at, position);
                float falloff = falloffModel == FalloffModel.Linear ? Mathf.Clamp01(1f - distance / Mathf.Max(radius, 0.01f)) * 0.75f + 0.25f : 1f;
                Vector3 away = (at - position).normalized;
                Hits.Deal(victim, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, procCoefficient = procCoefficient,
                    damageType = damageType | DamageType.AOE, damageColorIndex = damageColorIndex, position = at,
                    force = away * baseForce * falloff + bonusForce, procChainMask = procChainMask, inflictedHurtbox = hurtBox
                });
                points.Add(new HitPoint { hurtBox = hurtBox });
            }
            return new Result { hitCount = points.Count, hitPoints = points.ToArray() };
        }
    }

    /// Picks hurtboxes in a cone from an origin, as homing and target searches do.
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true, filterByDistinctEntity;
        public SortMode sortMode = SortMode.Distance;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            var found = new List<(HurtBox box, float distance, float angle)>();
            // Every hurtbox in the scene is a candidate here; the game's search looks only at
            // bullseye hurtboxes.
            foreach (HurtBox hurtBox in UnityEngine.Object.FindObjectsOfType<HurtBox>())
            {
                if (!hurtBox.healthComponent || !teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 to = hurtBox.transform.position - searchOrigin;
                float distance = to.magnitude;
                float angle = searchDirection == Vector3.zero ? 0f : Vector3.Angle(searchDirection, to);
                if (distance > maxDistanceFilter || angle > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, hurtBox.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                found.Add((hurtBox, distance, angle));
            }
            IEnumerable<(HurtBox box, float distance, float angle)> sorted = sortMode == SortMode.Distance ? found.OrderBy(f => f.distance)
                : sortMode == SortMode.Angle ? found.OrderBy(f => f.angle) : sortMode == SortMode.DistanceAndAngle ? found.OrderBy(f => f.angle * f.distance) : found;
            candidates = sorted.Select(f => f.box).ToList();
            if (filterByDistinctEntity) candidates = candidates.GroupBy(b => b.healthComponent).Select(g => g.First()).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(b => b.healthComponent && b.healthComponent.gameObject == gameObject);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    /// Collects the hurtboxes within a sphere.
    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction).Select(Hits.HurtBoxOf).Where(b => b && b.healthComponent).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(b => !teamMask.HasTeam(b.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(b => b.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }
}
