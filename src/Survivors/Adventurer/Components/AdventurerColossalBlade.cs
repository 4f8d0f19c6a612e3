/*
 * Scales incoming damage by target size for hits marked as Colossal Blade attacks. Mark writes
 * colossalIdentity into a DamageTypeCombo's attackIdentityIndex through reflection. The
 * TakeDamageProcess hook reads that field back and, when it matches, multiplies the damage by
 * SizeMultiplier before the game's own processing. Hook must run before any marked hit, so that
 * the hull values are resolved and the hook is in place.
 */
using RoR2;
using System;
using System.Reflection;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    public static class AdventurerColossalBlade {

        /// <summary>
        /// Marker value compared by IsColossal; only equality with it matters.
        /// </summary>
        private const uint colossalIdentity = 1330860546u;

        // "de arma colossal": +20% contra alvo de tamanho Golem, +40% contra criatura grande (beetle queen) ou campeao.
        private static HullClassification golemHull;
        private static HullClassification largeHull;

        /// <summary>
        /// Looked up once by name. If the field is not found, Mark does nothing and IsColossal is
        /// always false, so no hit gets the bonus.
        /// </summary>
        private static readonly FieldInfo identityField = typeof(DamageTypeCombo).GetField("attackIdentityIndex");

        public static void Hook() {
            // Hull values are parsed from their names here; Enum.Parse throws if a name does not
            // exist.
            golemHull = (HullClassification)Enum.Parse(typeof(HullClassification), "Golem");
            largeHull = (HullClassification)Enum.Parse(typeof(HullClassification), "BeetleQueen");
            if (identityField == null) {
                Log.Warning("Colossal Blade: DamageTypeCombo sem attackIdentityIndex, golpe sem o bonus pelo tamanho do alvo");
            }
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }

        public static void Mark(ref DamageTypeCombo damageType) {
            if (identityField == null) {
                return;
            }
            // The struct is boxed so that FieldInfo.SetValue changes the boxed copy, which is then
            // unboxed back into the ref argument; setting it on the unboxed value would only
            // change a temporary copy.
            object boxed = damageType;
            identityField.SetValue(boxed, Enum.ToObject(identityField.FieldType, colossalIdentity));
            damageType = (DamageTypeCombo)boxed;
        }

        public static float SizeMultiplier(CharacterBody body) {
            if (!body) {
                return 1f;
            }
            // Champions and the BeetleQueen hull are checked first, so a champion with a Golem
            // hull still gets the large multiplier.
            if (body.isChampion || body.hullClassification == largeHull) {
                return AdventurerStaticValues.colossalLargeMultiplier;
            }
            if (body.hullClassification == golemHull) {
                return AdventurerStaticValues.colossalGolemMultiplier;
            }
            return 1f;
        }

        // Aplica o bonus antes do processamento original do dano.
        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo) {
            // Scaling happens before orig, so everything orig does with the damage works on the
            // scaled value.
            if (damageInfo != null && self && self.body && IsColossal(damageInfo.damageType)) {
                damageInfo.damage *= SizeMultiplier(self.body);
            }
            orig.Invoke(self, damageInfo);
        }

        private static bool IsColossal(DamageTypeCombo damageType) {
            return identityField != null && Convert.ToUInt32(identityField.GetValue(damageType)) == colossalIdentity;
        }
    }
}
