/*
 * Adds splash damage to projectiles that carry this component, working only through two static
 * handlers that Hook subscribes. When such a projectile deals damage on the server, the hit is
 * copied into a shared static queue. On the next fixed update the queue is emptied, and each entry
 * damages the other enemies around the original victim. The component itself only holds per-prefab
 * settings. It is read at hit time through the damage's inflictor.
 */
using OldSchoolRain.Survivors.Adventurer;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //Attached to projectile prefabs. When such a projectile deals damage on the server, a share of
    //that damage is queued at the victim's position, and on the next fixed update it is dealt to
    //the other enemies within the radius around that position.
    public class AdventurerSplash : MonoBehaviour
    {
        /// <summary>
        /// A radius of zero or less turns splash off for this prefab.
        /// </summary>
        public float radius;
        /// <summary>
        /// Share of the hit given to each splashed enemy; for example, a 100 damage hit with
        /// fraction 0.25 deals 25 to every other enemy in range.
        /// </summary>
        public float fraction;
        public float procCoefficient;
        //Played at each splashed victim
        public GameObject effect;

        //Queued when the hit lands, processed on the next fixed update
        private struct PendingSplash
        {
            public HealthComponent victim;
            public GameObject attacker;
            public TeamIndex team;
            public float damage;
            public bool crit;
            public Vector3 position;
            public float radius;
            public float procCoefficient;
            public GameObject effect;
        }

        /// <summary>
        /// Shared by every projectile: OnServerDamageDealt appends to it and OnFixedUpdate empties
        /// it.
        /// </summary>
        private static readonly List<PendingSplash> pending = new List<PendingSplash>();

        /// <summary>
        /// Both subscriptions are needed, since one handler fills the queue and only the other
        /// empties it.
        /// </summary>
        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RoR2Application.onFixedUpdate += OnFixedUpdate;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            if (damageInfo == null || !damageInfo.inflictor || !report.victim)
                return;

            AdventurerSplash splashComponent = damageInfo.inflictor.GetComponent<AdventurerSplash>();
            if (!splashComponent)
                return;

            float damage = damageInfo.damage * splashComponent.fraction;
            if (damage <= 0f || splashComponent.radius <= 0f)
                return;

            // The component's values are copied now, so the splash still happens with these
            // settings if the projectile is gone by the next fixed update.
            pending.Add(new PendingSplash
            {
                victim = report.victim,
                attacker = damageInfo.attacker,
                team = report.attackerTeamIndex,
                damage = damage,
                crit = damageInfo.crit,
                position = report.victimBody ? report.victimBody.corePosition : damageInfo.position,
                radius = splashComponent.radius,
                procCoefficient = splashComponent.procCoefficient,
                effect = splashComponent.effect
            });
        }

        private static void OnFixedUpdate()
        {
            //Damage is server-authoritative: anywhere else, drop any queue rather than let it grow
            if (!NetworkServer.active)
            {
                pending.Clear();
                return;
            }
            if (pending.Count == 0)
                return;

            // The queue is copied and cleared before dealing damage. Handlers reached from the
            // damage below can then add entries without touching the array being walked, and those
            // entries run on a later tick.
            PendingSplash[] splashes = pending.ToArray();
            pending.Clear();

            for (int i = 0; i < splashes.Length; i++)
                Splash(splashes[i]);
        }

        private static void Splash(PendingSplash splash)
        {
            //Every enemy within the radius, except the victim of the original hit
            HurtBox[] hurtBoxes = new SphereSearch
            {
                origin = splash.position,
                radius = splash.radius,
                mask = LayerIndex.entityPrecise.mask
            }.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(splash.team)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes();

            for (int i = 0; i < hurtBoxes.Length; i++)
            {
                HealthComponent victim = hurtBoxes[i].healthComponent;
                // The original victim already took the full hit. Dead or missing health components
                // are skipped as well.
                if (!victim || victim == splash.victim || !victim.alive)
                    continue;

                // The inflictor is null, so this damage never finds an AdventurerSplash and cannot
                // start a further splash chain.
                DamageInfo damageInfo = new DamageInfo
                {
                    damage = splash.damage,
                    attacker = splash.attacker,
                    inflictor = null,
                    force = Vector3.zero,
                    crit = splash.crit,
                    procCoefficient = splash.procCoefficient,
                    position = hurtBoxes[i].transform.position,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary
                };
                // A fresh proc chain mask, so procs from the splash start their own chain.
                damageInfo.procChainMask = default;
                victim.TakeDamage(damageInfo);

                // TakeDamage alone does not run on-hit item effects, so these calls fire them for
                // every splashed enemy.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);

                if (splash.effect)
                    EffectManager.SpawnEffect(splash.effect, new EffectData
                    {
                        origin = damageInfo.position,
                        scale = 1f
                    }, true);
            }
        }
    }
}
