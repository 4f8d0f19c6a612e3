/*
 * heals the attacker on some hits whose inflictor carries this component, by the smaller of a
 * share of the damage dealt and a share of the attacker's full health, then spawns an effect at
 * the attacker's feet. It runs from the server's damage-dealt event, so only damage the report
 * records is counted.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //chance to heal a share of the damage dealt, capped at a share of max health
    public class AdventurerSanguinestiHeal : MonoBehaviour
    {
        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(RoR2.DamageReport report)
        {
            RoR2.DamageInfo damageInfo = report.damageInfo;
            if (damageInfo == null || !damageInfo.inflictor
                || !damageInfo.inflictor.GetComponent<AdventurerSanguinestiHeal>())
                return;
            RoR2.CharacterBody attackerBody = report.attackerBody;
            // dead attackers and hits that dealt nothing are skipped before the roll.
            if (!attackerBody || !attackerBody.healthComponent || !attackerBody.healthComponent.alive
                || report.damageDealt <= 0f)
                return;
            if (!Util.CheckRoll(AdventurerStaticValues.sanguinestiHealChance, report.attackerMaster))
                return;
            RoR2.HealthComponent attackerHealth = attackerBody.healthComponent;
            // for example, 200 damage from an attacker with 1000 full health heals min(200 × heal
            // fraction, 1000 × max fraction).
            float healAmount = Mathf.Min(report.damageDealt * AdventurerStaticValues.sanguinestiHealFraction, attackerHealth.fullHealth * AdventurerStaticValues.sanguinestiHealMaxFraction);
            attackerHealth.Heal(healAmount, default(ProcChainMask), true);
            if (AdventurerAssets.sanguinestiHealEffect)
            {
                EffectData effectData = new EffectData();
                effectData.origin = attackerBody.footPosition;
                effectData.scale = 1f;
                EffectManager.SpawnEffect(AdventurerAssets.sanguinestiHealEffect, effectData, true);
            }
        }
    }
}
