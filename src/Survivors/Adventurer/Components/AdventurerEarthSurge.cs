using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // A pulsacao especial pressiona o chao: os inimigos atingidos pela onda perdem armadura por 4 s.
    public class AdventurerEarthSurge : MonoBehaviour {

        public static void Hook() {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        // So o dano cujo inflictor carrega este componente aplica o debuff, e so em alvo vivo.
        private static void OnServerDamageDealt(DamageReport report) {
            DamageInfo damageInfo = report.damageInfo;
            // The check is on the inflictor object, not on the attacker, so only projectiles or
            // objects that carry this component apply the debuff.
            if (damageInfo == null || !damageInfo.inflictor || !damageInfo.inflictor.GetComponent<AdventurerEarthSurge>()) {
                return;
            }
            if (!report.victim || !report.victim.alive || !report.victimBody || !AdventurerBuffs.earthSurgeDebuff) {
                return;
            }
            // AddTimedBuff is a server call; this runs from onServerDamageDealt, which fires only
            // on the server.
            report.victimBody.AddTimedBuff(AdventurerBuffs.earthSurgeDebuff, AdventurerStaticValues.earthSurgeDebuffDuration);
        }
    }
}
