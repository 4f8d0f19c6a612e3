// Stand-in for the game's projectiles (RoR2.Projectile) and orbs (RoR2.Orbs): projectiles fly forward,
// home on a target where they have a finder and a steer, and hit what their collider sweeps into
// (hurtboxes of other teams, or the world), handing the impact to every IProjectileImpactBehavior.
// Orbs arrive after their duration. Written from the mod's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    /// <summary>
    /// Imitates the game's projectiles and orbs with a small fixed-step simulation.
    /// ProjectileManager, a singleton set in Awake, instantiates the prefab and copies the fire
    /// info onto its controller, team filter, damage and target components. The team comes from the
    /// owner. Each fixed step, ProjectileSimple moves the projectile forward until its lifetime
    /// passes, and ProjectileController sweeps its collider from the last position to the current
    /// one. It passes the nearest hit to every impact behaviour, skipping hurtboxes without health,
    /// the owner's own hurtboxes and those of its own team, while world colliders still count. The
    /// directional finder and the steer component share the target holder, and the ghost copies the
    /// projectile's pose. OrbManager begins each added orb, ages it every fixed step and removes it
    /// and calls OnArrival once its age reaches its duration.
    /// </summary>
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
    }

    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance { get; private set; }
        void Awake() { instance = this; }

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            GameObject projectile = Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.procChainMask = info.procChainMask;
            }
            TeamFilter team = projectile.GetComponent<TeamFilter>();
            if (team) team.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            ProjectileTargetComponent target = projectile.GetComponent<ProjectileTargetComponent>();
            if (target && info.target) target.target = info.target.transform;
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
        }
    }

    [RequireComponent(typeof(TeamFilter))]
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string startSound;
        public LoopSoundDef flightSoundLoop;
        public float procCoefficient = 1f;
        public GameObject owner { get; set; }
        public ProcChainMask procChainMask;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        public ProjectileGhostController ghost { get; private set; }
        Vector3 lastPosition;

        void Start()
        {
            lastPosition = transform.position;
            Util.PlaySound(startSound, gameObject);
            if (ghostPrefab)
            {
                ghost = Instantiate(ghostPrefab, transform.position, transform.rotation).GetComponent<ProjectileGhostController>();
                if (ghost) ghost.authorityTransform = transform;
            }
        }

        /// Sweeps the collider over the last tick's movement and hands the first hit to the impact behaviours.
        void FixedUpdate()
        {
            Vector3 from = lastPosition, to = transform.position;
            lastPosition = to;
            Collider own = GetComponent<Collider>();
            float distance = (to - from).magnitude;
            if (!own || distance <= 0f) return;
            float radius = own is SphereCollider sphere ? sphere.radius : 0.1f;
            TeamIndex team = teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            foreach (RaycastHit hit in Physics.SphereCastAll(new Ray(from, to - from), radius, distance, LayerIndex.CommonMasks.bullet, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
            {
                HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox && (!hurtBox.healthComponent || hurtBox.healthComponent.gameObject == owner || hurtBox.teamIndex == team)) continue;
                transform.position = hit.point;
                var info = new ProjectileImpactInfo { collider = hit.collider, estimatedPointOfImpact = hit.point };
                foreach (IProjectileImpactBehavior behaviour in GetComponents<IProjectileImpactBehavior>()) behaviour.OnProjectileImpact(info);
                return;
            }
        }

        void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        public bool updateAfterFiring;
        float stopwatch;

        void FixedUpdate()
        {
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }
    }

    /// Damages the hurtbox it hits with the projectile's damage, plays its effect and ends the projectile.
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyOnWorld, destroyWhenNotAlive = true;
        public GameObject impactEffect;
        public string hitSoundString;
        bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
            if (victim)
            {
                if (controller && damage && victim.alive)
                    Hits.Deal(victim, new DamageInfo
                    {
                        attacker = controller.owner, inflictor = gameObject, damage = damage.damage, crit = damage.crit, force = transform.forward * damage.force,
                        procCoefficient = controller.procCoefficient, procChainMask = controller.procChainMask, damageType = damage.damageType,
                        damageColorIndex = damage.damageColorIndex, position = impactInfo.estimatedPointOfImpact, inflictedHurtbox = hurtBox
                    });
            }
            else if (!destroyOnWorld) return;
            Util.PlaySound(hitSoundString, gameObject);
            if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, impactInfo.estimatedPointOfImpact, -transform.forward, true);
            alive = false;
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// This stub only carries the two effect fields and does not react to impacts, unlike the
    /// game's class, which detonates an explosion when the projectile hits.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect, explosionEffect;
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    /// Looks for a target in a cone ahead and hands it to the ProjectileTargetComponent.
    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange, lookCone, targetSearchInterval = 0.1f;
        public bool onlySearchIfNoTarget, allowTargetLoss, testLoS, ignoreAir;
        float searchTimer;

        void FixedUpdate()
        {
            ProjectileTargetComponent holder = GetComponent<ProjectileTargetComponent>();
            if (!holder) return;
            if (holder.target && allowTargetLoss)
            {
                HurtBox held = holder.target.GetComponent<HurtBox>();
                if (held && (!held.healthComponent || !held.healthComponent.alive)) holder.target = null;
            }
            searchTimer -= Time.fixedDeltaTime;
            if (searchTimer > 0f || (onlySearchIfNoTarget && holder.target)) return;
            searchTimer = targetSearchInterval;
            TeamFilter team = GetComponent<TeamFilter>();
            var search = new BullseyeSearch
            {
                searchOrigin = transform.position, searchDirection = transform.forward, maxDistanceFilter = lookRange, maxAngleFilter = lookCone,
                filterByLoS = testLoS, sortMode = BullseyeSearch.SortMode.Angle,
                teamMaskFilter = team ? TeamMask.GetEnemyTeams(team.teamIndex) : TeamMask.all
            };
            search.RefreshCandidates();
            HurtBox found = search.GetResults().FirstOrDefault(b => b.healthComponent.alive);
            if (found) holder.target = found.transform;
            else if (allowTargetLoss) holder.target = null;
        }
    }

    /// Turns the projectile toward its target at rotationSpeed degrees a second.
    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed;
        public bool yAxisOnly;

        void FixedUpdate()
        {
            ProjectileTargetComponent holder = GetComponent<ProjectileTargetComponent>();
            if (!holder || !holder.target) return;
            Vector3 to = holder.target.position - transform.position;
            if (yAxisOnly) to.y = 0f;
            if (to.sqrMagnitude < 1e-6f) return;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), rotationSpeed * Time.fixedDeltaTime);
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        void Update()
        {
            if (!authorityTransform) return;
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        public float age { get; internal set; }
        public float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    /// Keeps the orbs in flight and makes each arrive once its duration has passed.
    public class OrbManager : MonoBehaviour
    {
        public static OrbManager instance { get; private set; }
        readonly List<Orb> orbs = new List<Orb>();

        void Awake() { instance = this; }

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orbs.Add(orb);
        }

        void FixedUpdate()
        {
            foreach (Orb orb in orbs.ToArray())
            {
                orb.age += Time.fixedDeltaTime;
                if (orb.age < orb.duration) continue;
                orbs.Remove(orb);
                orb.OnArrival();
            }
        }
    }
}
