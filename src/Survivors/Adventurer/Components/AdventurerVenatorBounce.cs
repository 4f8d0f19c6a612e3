/*
 * Makes a projectile chain damage on its first qualifying impact, from the struck enemy to up to
 * bounceCount further enemies. OnProjectileImpact runs on the server and at most once per
 * projectile, guarded by the bounced flag. Bounce then loops: FindBounceTarget picks the nearest
 * live, visible enemy within bounceRange of the previous target's center, and Bounce deals it a
 * fraction of the projectile's damage, raises the global hit events and spawns impact, sound and
 * tracer effects. An alreadyHit list, seeded with the first target, keeps any enemy from being
 * struck twice in one chain.
 */
using System.Collections.Generic;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerVenatorBounce : MonoBehaviour, IProjectileImpactBehavior
    {
        public int bounceCount = AdventurerStaticValues.venatorBounceCount;
        public float bounceRange = AdventurerStaticValues.venatorBounceRange;
        /// <summary>
        /// Applied to the projectile's base damage on every hop, not compounded: with 30 damage
        /// each bounce deals 20.
        /// </summary>
        public float bounceDamageFraction = 0.6666667f;

        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        /// <summary>
        /// Set before the chain runs, so later impacts of the same projectile do nothing even when
        /// the chain found no targets.
        /// </summary>
        private bool bounced;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Damage is only dealt on the server, and a projectile missing either component cannot
            // bounce.
            if (bounced || !NetworkServer.active || !controller || !projectileDamage)
            {
                return;
            }

            HurtBox firstTarget = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            GameObject owner = controller.owner;
            if (!firstTarget || !firstTarget.healthComponent || !owner)
            {
                return;
            }

            TeamIndex team = controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
            // If the direct hit itself is not allowed against this team, no chain starts.
            if (!FriendlyFireManager.ShouldDirectHitProceed(firstTarget.healthComponent, team))
            {
                return;
            }

            bounced = true;
            Bounce(firstTarget, owner, team);
        }

        private void Bounce(HurtBox firstTarget, GameObject owner, TeamIndex team)
        {
            // Seeded with the first target so the search can never return to it.
            List<HealthComponent> alreadyHit = new() { firstTarget.healthComponent };
            Vector3 from = Center(firstTarget);

            // Ends early as soon as no unhit target is in range, so fewer than bounceCount hops
            // may occur.
            for (int i = 0; i < bounceCount; i++)
            {
                HurtBox next = FindBounceTarget(from, alreadyHit, owner, team);
                if (!next)
                {
                    return;
                }

                HealthComponent nextHealth = next.healthComponent;
                alreadyHit.Add(nextHealth);

                Vector3 to = Center(next);
                Vector3 direction = to - from;

                // Proc coefficient 1 lets each bounce trigger on-hit items like a normal hit.
                DamageInfo damageInfo = new()
                {
                    damage = projectileDamage.damage * bounceDamageFraction,
                    attacker = owner,
                    inflictor = gameObject,
                    force = direction.normalized * projectileDamage.force,
                    crit = projectileDamage.crit,
                    procCoefficient = 1f,
                    position = to,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericSecondary
                };

                nextHealth.TakeDamage(damageInfo);
                // Calling TakeDamage directly raises no hit events, so they are fired here to make
                // each bounce count as a hit.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, nextHealth.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, nextHealth.gameObject);

                // The impact normal points back toward the previous target, the direction the
                // bounce came from.
                EffectManager.SimpleImpactEffect(FirePistol2.hitEffectPrefab, to, -direction, true);
                SpawnBounceTracer(from, to, i);

                // The next search starts from this target, so the chain walks outward hop by hop.
                from = to;
            }
        }

        /// <summary>
        /// Uses the body's core position when one exists, otherwise the hurtbox's own transform.
        /// </summary>
        private static Vector3 Center(HurtBox hurtBox)
        {
            CharacterBody body = hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
            return body ? body.corePosition : hurtBox.transform.position;
        }

        private static void SpawnBounceTracer(Vector3 from, Vector3 to, int bounceIndex)
        {
            NetworkSoundEventDef[] sounds = AdventurerAssets.venatorBounceSounds;
            if (sounds != null && sounds.Length > 0)
            {
                // Sounds cycle by bounce index: with 3 sounds, the fourth bounce (index 3) plays
                // the first again.
                EffectManager.SimpleSoundEffect(sounds[bounceIndex % sounds.Length].index, to, true);
            }

            if (!AdventurerAssets.venatorTracerEffect)
            {
                return;
            }

            EffectData tracerData = new()
            {
                start = from,
                origin = to
            };

            EffectManager.SpawnEffect(AdventurerAssets.venatorTracerEffect, tracerData, true);
        }

        /// <summary>
        /// Pointing up with a 180 degree angle filter accepts any direction, so this is a sphere
        /// search. With line-of-sight, distinct-entity filtering and distance sorting, the first
        /// live, unhit result is the nearest valid enemy. The owner is excluded, and null is
        /// returned when nothing qualifies.
        /// </summary>
        private HurtBox FindBounceTarget(Vector3 origin, List<HealthComponent> alreadyHit, GameObject owner, TeamIndex team)
        {
            BullseyeSearch search = new()
            {
                searchOrigin = origin,
                searchDirection = Vector3.up,
                maxAngleFilter = 180f,
                maxDistanceFilter = bounceRange,
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Distance
            };

            search.RefreshCandidates();
            search.FilterOutGameObject(owner);

            foreach (HurtBox candidate in search.GetResults())
            {
                if (candidate && candidate.healthComponent && candidate.healthComponent.alive && !alreadyHit.Contains(candidate.healthComponent))
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
