/*
 * Deals splash damage on the server: when a hit from an inflictor carrying this component lands, a
 * fraction of its damage is queued, and on the next fixed update that amount is dealt to each
 * other living enemy near the victim. Hook subscribes both static handlers, and the static pending
 * list is the only state they share. Splash hits carry no inflictor, so they never queue further
 * splashes.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerWaterSplash : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every instance: filled by damage events, emptied each fixed tick.
        /// </summary>
        private static readonly List<PendingSplash> pending = new List<PendingSplash>();

        private struct PendingSplash
        {
            public HealthComponent victim;
            public GameObject attacker;
            public TeamIndex team;
            public float damage;
            public bool crit;
            public Vector3 position;
        }

        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RoR2Application.onFixedUpdate += OnFixedUpdate;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            if (damageInfo == null || !damageInfo.inflictor || !report.victim || !damageInfo.inflictor.GetComponent<AdventurerWaterSplash>())
            {
                return;
            }

            // With a fraction of 0.25, a 40-damage hit would give 10 damage to each splash target.
            float damage = damageInfo.damage * AdventurerStaticValues.waterSplashFraction;
            // Skips zero or negative results, such as those from a zero fraction or a zero-damage
            // hit.
            if (damage <= 0f)
            {
                return;
            }

            // The splash centre is the victim's core position, or the hit position when the victim
            // has no body.
            pending.Add(new PendingSplash
            {
                victim = report.victim,
                attacker = damageInfo.attacker,
                team = report.attackerTeamIndex,
                damage = damage,
                crit = damageInfo.crit,
                position = report.victimBody ? report.victimBody.corePosition : damageInfo.position
            });
        }

        private static void OnFixedUpdate()
        {
            if (!NetworkServer.active)
            {
                // Without an active server nothing is dealt, so queued entries are dropped instead
                // of firing later.
                pending.Clear();
                return;
            }

            if (pending.Count == 0)
            {
                return;
            }

            // Taking a copy and then clearing means any splash queued while these are dealt goes
            // into the list for the next tick, not into the one being walked.
            PendingSplash[] splashes = pending.ToArray();
            pending.Clear();
            for (int i = 0; i < splashes.Length; i++)
            {
                Splash(splashes[i]);
            }
        }

        private static void Splash(PendingSplash splash)
        {
            // Only enemy teams are kept, and each entity is kept once even if several of its
            // hurtboxes are in range.
            HurtBox[] hurtBoxes = new SphereSearch
            {
                origin = splash.position,
                radius = AdventurerStaticValues.waterSplashRadius,
                mask = LayerIndex.entityPrecise.mask
            }.RefreshCandidates()
             .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(splash.team))
             .FilterCandidatesByDistinctHurtBoxEntities()
             .GetHurtBoxes();

            for (int i = 0; i < hurtBoxes.Length; i++)
            {
                HealthComponent healthComponent = hurtBoxes[i].healthComponent;
                // Skips the original victim, which already took the full hit, and any entity that
                // is already dead.
                if (!healthComponent || healthComponent == splash.victim || !healthComponent.alive)
                {
                    continue;
                }

                // The null inflictor stops OnServerDamageDealt from queueing another splash from
                // this damage.
                DamageInfo damageInfo = new DamageInfo
                {
                    damage = splash.damage,
                    attacker = splash.attacker,
                    inflictor = null,
                    force = Vector3.zero,
                    crit = splash.crit,
                    procCoefficient = AdventurerStaticValues.waterSplashProcCoefficient,
                    position = hurtBoxes[i].transform.position,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary,
                    procChainMask = default(ProcChainMask)
                };

                healthComponent.TakeDamage(damageInfo);
                // Fires the on-hit events so on-hit effects can react, scaled by the splash proc
                // coefficient.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);
                // The effect is optional: damage is still dealt when no asset is loaded.
                if (AdventurerAssets.waterSplashEffect)
                {
                    EffectManager.SpawnEffect(AdventurerAssets.waterSplashEffect, new EffectData
                    {
                        origin = damageInfo.position,
                        scale = 1f
                    }, true);
                }
            }
        }
    }
}
