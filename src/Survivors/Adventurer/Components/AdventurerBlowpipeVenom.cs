/*
 * Works both as a marker component and as a static helper. When a damage report's inflictor
 * carries this component and the victim survives, venom is applied, worth a fixed fraction of the
 * hit's damage. InflictBlight applies a blight damage-over-time whose total matches a requested
 * amount, by scaling the damage multiplier. Hook must be called to subscribe the handler.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerBlowpipeVenom : MonoBehaviour
    {
        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo info = report.damageInfo;
            if (info == null || !info.inflictor || !report.victim || !info.inflictor.GetComponent<AdventurerBlowpipeVenom>())
            {
                return;
            }
            // Venom goes only on victims that survived the hit.
            if (!report.victim.alive)
            {
                return;
            }
            AdventurerVenom.Inflict(info.attacker, report.victim.gameObject, info.inflictedHurtbox, info.damage * AdventurerStaticValues.blowpipeVenomFraction, AdventurerStaticValues.blowpipeVenomDuration);
        }

        public static void InflictBlight(GameObject attacker, CharacterBody attackerBody, GameObject victim, HurtBox hurtBox, float totalDamage, float duration)
        {
            if (totalDamage <= 0f || !victim)
            {
                return;
            }
            // Blight's damage per second is attackerDamage × coefficient ÷ interval, and the
            // multiplier scales it so that rate × duration equals totalDamage. For example, 10
            // damage with coefficient 0.5 and interval 0.5 gives 10 per second; a total of 60 over
            // 3 seconds then needs a multiplier of 2. Without a usable def or attacker body, the
            // multiplier stays 1.
            float multiplier = 1f;
            DotController.DotDef blightDef = DotController.GetDotDef(DotController.DotIndex.Blight);
            if (blightDef != null && attackerBody && attackerBody.damage > 0f && blightDef.damageCoefficient > 0f)
            {
                float blightDamageRate = attackerBody.damage * blightDef.damageCoefficient / blightDef.interval;
                multiplier = totalDamage / (blightDamageRate * duration);
            }
            InflictDotInfo info = new InflictDotInfo
            {
                attackerObject = attacker,
                victimObject = victim,
                hitHurtBox = hurtBox,
                dotIndex = DotController.DotIndex.Blight,
                totalDamage = totalDamage,
                damageMultiplier = multiplier
            };
            DotController.InflictDot(ref info);
        }
    }
}
