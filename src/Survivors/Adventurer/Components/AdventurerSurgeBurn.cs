using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //Attached to projectile prefabs. When such a projectile deals damage on the server, the victim
    //gets a burn totalling that damage, with the multiplier raised so the burn's own rate over its
    //duration reaches at least that total.
    public class AdventurerSurgeBurn : MonoBehaviour
    {
        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            if (damageInfo == null || !damageInfo.inflictor || !report.victim ||
                !damageInfo.inflictor.GetComponent<AdventurerSurgeBurn>())
                return;

            float amount = damageInfo.damage;
            float mult = 1f;

            DotController.DotDef burnDef = DotController.GetDotDef(DotController.DotIndex.Burn);
            CharacterBody attackerBody = report.attackerBody;
            // Without a usable attacker or burn definition, the multiplier stays at 1.
            if (burnDef != null && attackerBody && attackerBody.damage > 0f && burnDef.damageCoefficient > 0f)
            {
                float burnDamageRate = attackerBody.damage * burnDef.damageCoefficient / burnDef.interval;
                // Four seconds of burn at the base rate. For example, base damage 12 with
                // coefficient 0.5 and interval 0.25 gives 24 per second, and a 192 hit gives a
                // multiplier of 2.
                mult = Mathf.Max(1f, amount / (burnDamageRate * AdventurerStaticValues.surgeBurnDuration));
            }

            InflictDotInfo info = new InflictDotInfo
            {
                attackerObject = damageInfo.attacker,
                victimObject = report.victim.gameObject,
                hitHurtBox = damageInfo.inflictedHurtbox,
                dotIndex = DotController.DotIndex.Burn,
                totalDamage = amount,
                damageMultiplier = mult,
            };
            if (report.attackerMaster && report.attackerMaster.inventory)
                StrengthenBurnUtils.CheckDotForUpgrade(report.attackerMaster.inventory, ref info);
            DotController.InflictDot(ref info);
        }
    }
}
