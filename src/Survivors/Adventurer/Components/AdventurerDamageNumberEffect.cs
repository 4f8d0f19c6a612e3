using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // Dano fixo dentro do efeito: o valor cai no hitsplat de dano fixo com a cor e o time que o efeito carrega.
    public class AdventurerDamageNumberEffect : MonoBehaviour {

        private EffectComponent effect;
        private EffectData shown;

        /// <summary>
        /// Team in the low byte and damage color in the next one, so both fit in genericUInt.
        /// </summary>
        public static uint Pack(TeamIndex team, DamageColorIndex color) {
            return (byte)team | ((uint)(byte)color << 8);
        }

        private void Awake() {
            effect = GetComponent<EffectComponent>();
        }

        private void Update() {
            // Each EffectData is handled once; a reused effect shows its number again only when it
            // gets new data.
            if (!effect || effect.effectData == null || effect.effectData == shown) {
                return;
            }
            shown = effect.effectData;
            if (shown.genericFloat <= 0f || !SettingsConVars.enableDamageNumbers.value || !DamageNumberManager.instance) {
                return;
            }
            // The byte goes through sbyte so that TeamIndex.None (-1), packed as 0xFF, comes back
            // as -1.
            TeamIndex team = (TeamIndex)(sbyte)(byte)(shown.genericUInt & 0xFF);
            DamageColorIndex color = (DamageColorIndex)(byte)((shown.genericUInt >> 8) & 0xFF);
            // Se os hitsplats aceitam o valor, o numero sai por eles.
            if (AdventurerHitsplats.AddFixed(shown.genericFloat, shown.origin, team)) {
                return;
            }
            // Senao o numero sai na hora.
            DamageNumberManager.instance.SpawnDamageNumber(shown.genericFloat, shown.origin, false, team, color);
        }
    }
}
