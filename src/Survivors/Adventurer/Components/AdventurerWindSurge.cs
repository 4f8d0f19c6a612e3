/*
 * Adds area stun and knockback to hits from any inflictor carrying this component, which holds no
 * state and serves only as a marker found with GetComponent. Hook subscribes a static server
 * damage handler; each call adds another subscription. For each matching hit, AreaEffects stuns
 * every live enemy within a radius of the victim and knocks back those other than the victim with
 * scaled speed and lift. The victim is then knocked using corpse values if the hit killed it.
 * Knock pushes away from the attacker, falls back to the inflictor's forward direction when the
 * two positions coincide, and skips champion bodies.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerWindSurge : MonoBehaviour
    {
        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            if (damageInfo == null || !damageInfo.inflictor || !damageInfo.inflictor.GetComponent<AdventurerWindSurge>())
            {
                return;
            }

            // Without an attacker body, the push originates from the inflictor itself.
            Vector3 attackerPosition = report.attackerBody ? report.attackerBody.corePosition : damageInfo.inflictor.transform.position;
            Vector3 fallbackDirection = damageInfo.inflictor.transform.forward;
            AreaEffects(report, attackerPosition, fallbackDirection);

            if (report.victim && report.victimBody)
            {
                // A killed victim gets the separate corpse speed and lift.
                bool victimDied = !report.victim.alive;
                Knock(report.victim, report.victimBody, attackerPosition, fallbackDirection,
                    victimDied ? AdventurerStaticValues.windSurgeCorpseSpeed : AdventurerStaticValues.windSurgeKnockSpeed, victimDied ? AdventurerStaticValues.windSurgeCorpseLift : AdventurerStaticValues.windSurgeKnockLift);
            }
        }

        private static void AreaEffects(DamageReport report, Vector3 attackerPosition, Vector3 fallbackDirection)
        {
            // Centers on the victim's body when present, else on the recorded hit position.
            Vector3 origin = report.victimBody ? report.victimBody.corePosition : report.damageInfo.position;
            // Keeps only enemies of the attacker's team, one hurtbox per entity, so no target is
            // stunned or knocked twice.
            HurtBox[] hurtBoxes = new SphereSearch
            {
                origin = origin,
                radius = AdventurerStaticValues.windSurgeStunRadius,
                mask = LayerIndex.entityPrecise.mask
            }.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(report.attackerTeamIndex)).FilterCandidatesByDistinctHurtBoxEntities()
                .GetHurtBoxes();

            float knockbackMultiplier = AdventurerStaticValues.windSurgeAreaKnockScale;

            for (int i = 0; i < hurtBoxes.Length; i++)
            {
                HealthComponent health = hurtBoxes[i].healthComponent;
                if (!health || !health.alive)
                {
                    continue;
                }

                SetStateOnHurt stateOnHurt = health.GetComponent<SetStateOnHurt>();
                if (stateOnHurt)
                {
                    // The victim, if inside the radius, is stunned here too but knocked separately
                    // afterwards.
                    stateOnHurt.SetStun(AdventurerStaticValues.windSurgeStunDuration);
                }

                if (health != report.victim && health.body)
                {
                    Knock(health, health.body, attackerPosition, fallbackDirection, AdventurerStaticValues.windSurgeKnockSpeed * knockbackMultiplier, AdventurerStaticValues.windSurgeKnockLift * knockbackMultiplier);
                }
            }
        }

        /// <summary>
        /// Speed sets the horizontal push and lift adds upward velocity; both are used only for
        /// non-champion bodies.
        /// </summary>
        private static void Knock(HealthComponent victim, CharacterBody victimBody, Vector3 from, Vector3 fallbackDirection, float speed, float lift)
        {
            if (victimBody.isChampion)
            {
                return;
            }

            CharacterMotor motor = victimBody.characterMotor;
            Vector3 direction = victimBody.corePosition - from;
            if (motor)
            {
                // Bodies with a motor are pushed horizontally and raised by lift alone; bodies
                // without one are pushed along the full 3D direction.
                direction.y = 0f;
            }

            // Under 0.01 units apart the direction is unreliable, so the inflictor's facing is
            // used; if that is degenerate too, no knock is applied.
            if (direction.sqrMagnitude < 0.0001f)
            {
                direction = fallbackDirection;
                if (motor)
                {
                    direction.y = 0f;
                }

                if (direction.sqrMagnitude < 0.0001f)
                {
                    return;
                }
            }

            Vector3 impulse = direction.normalized * speed;
            if (motor)
            {
                impulse.y += lift;
            }

            PhysForceInfo forceInfo = PhysForceInfo.Create();
            forceInfo.force = impulse;
            // With these flags the impulse is applied independent of mass and replaces the current
            // velocity, so speed is the resulting launch speed.
            forceInfo.massIsOne = true;
            forceInfo.resetVelocity = true;
            forceInfo.ignoreGroundStick = true;
            forceInfo.disableAirControlUntilCollision = true;
            victim.TakeDamageForce(forceInfo);
        }
    }
}
