/*
 * Moves a piercing ballista bolt's hits on the server by sweeping the segment it travelled each
 * physics tick. A world raycast cuts the segment short at terrain. A capsule overlap along what
 * remains finds hurtboxes, and each health component is damaged at most once per bolt. Reaching
 * terrain plays an impact effect and destroys the bolt. Damage values come from the projectile's
 * own ProjectileController and ProjectileDamage.
 */
using System.Collections.Generic;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerBallistaBolt : MonoBehaviour
    {
        public float radius = AdventurerStaticValues.ballistaRadius;
        /// <summary>
        /// Lets the bolt pierce through enemies while hitting each one only once, even though its
        /// capsule overlaps them over several ticks.
        /// </summary>
        private readonly HashSet<HealthComponent> alreadyHit = new HashSet<HealthComponent>();
        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private Vector3 lastPosition;
        private bool stopped;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
        }

        /// <summary>
        /// Start runs after spawn placement, so the first sweep begins where the bolt appeared
        /// rather than at the origin.
        /// </summary>
        private void Start()
        {
            lastPosition = transform.position;
        }

        private void FixedUpdate()
        {
            if (stopped || !NetworkServer.active || !controller || !projectileDamage)
            {
                return;
            }
            Vector3 from = lastPosition;
            Vector3 to = transform.position;
            Vector3 delta = to - from;
            float distance = delta.magnitude;
            bool worldHit = false;
            Vector3 hitNormal = -transform.forward;
            // The world is hit-tested first so enemies behind a wall on the same tick's segment
            // are not damaged.
            if (distance > 0.001f && Physics.Raycast(from, delta / distance, out RaycastHit hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                to = hit.point;
                hitNormal = hit.normal;
                worldHit = true;
            }
            HitEnemies(from, to);
            // After a world hit lastPosition is the hit point, but the bolt is destroyed at once
            // anyway.
            lastPosition = to;
            if (worldHit)
            {
                stopped = true;
                EffectManager.SimpleImpactEffect(FirePistol2.hitEffectPrefab, to, hitNormal, true);
                Destroy(gameObject);
            }
        }

        private void HitEnemies(Vector3 from, Vector3 to)
        {
            GameObject owner = controller.owner;
            TeamIndex team = controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
            // Knockback follows the travel direction; on a zero-length tick, such as the first, it
            // falls back to the bolt's forward axis.
            Vector3 movement = (to - from).sqrMagnitude > 0.0001f ? (to - from).normalized : transform.forward;
            // Triggers are included, since precise entity hurtboxes can be trigger colliders.
            Collider[] colliders = Physics.OverlapCapsule(from, to, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider collider in colliders)
            {
                HurtBox hurtBox = collider ? collider.GetComponent<HurtBox>() : null;
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!victim || !victim.alive || alreadyHit.Contains(victim))
                {
                    continue;
                }
                if (owner && victim.gameObject == owner)
                {
                    continue;
                }
                if (!FriendlyFireManager.ShouldDirectHitProceed(victim, team))
                {
                    continue;
                }
                // The victim is recorded before damage is applied, so a second hurtbox of the same
                // body found later in this loop is skipped.
                alreadyHit.Add(victim);

                Vector3 position = victim.body ? victim.body.corePosition : hurtBox.transform.position;
                DamageInfo info = new DamageInfo
                {
                    damage = projectileDamage.damage,
                    attacker = owner,
                    inflictor = gameObject,
                    force = movement * projectileDamage.force,
                    crit = projectileDamage.crit,
                    procCoefficient = controller.procCoefficient,
                    position = position,
                    damageColorIndex = projectileDamage.damageColorIndex,
                    damageType = projectileDamage.damageType,
                    procChainMask = controller.procChainMask,
                    inflictedHurtbox = hurtBox
                };
                victim.TakeDamage(info);
                // Proc events need an attacker, so ownerless bolts deal damage but trigger no
                // on-hit effects.
                if (owner)
                {
                    GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
                }
                EffectManager.SimpleImpactEffect(FirePistol2.hitEffectPrefab, position, -movement, true);
            }
        }
    }
}
