using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // Toda disparada do Dark Bow cria um orb: o dano so cai quando ele chega no alvo.
    public class AdventurerDarkBowOrb : Orb {

        public float damageValue;
        public GameObject attacker;
        public bool isCrit;
        public float force;
        // Qual tiro da disparada este orb representa: os seguintes ao 0 voam com um atraso.
        public uint shotIndex;

        // Onde o alvo estava no inicio do voo: se ele sumir o impacto cai ali.
        private Vector3 lastTargetPosition;

        public override void Begin() {
            // The tracer gets the same duration so that its visual reaches the target together
            // with the damage.
            duration = FlightTime(distanceToTarget, shotIndex);
            lastTargetPosition = TargetPosition();
            if (!AdventurerAssets.darkBowTracerEffect) {
                return;
            }
            // Rastro do orb: o efeito do tracer ate o alvo, com a duracao do voo e o indice do tiro.
            EffectData effectData = new EffectData {
                start = origin,
                origin = target ? target.transform.position : origin,
                genericFloat = duration,
                genericUInt = shotIndex
            };
            effectData.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(AdventurerAssets.darkBowTracerEffect, effectData, transmit: true);
        }

        public override void OnArrival() {
            HealthComponent targetHealth = target ? target.healthComponent : null;
            if (!targetHealth || !targetHealth.alive) {
                // A target that is destroyed falls back to the position stored at launch; a dead
                // target that still exists uses its current position.
                SpawnImpact(target ? TargetPosition() : lastTargetPosition);
                return;
            }
            Vector3 hitPosition = TargetPosition();
            DamageTypeCombo damageType = DamageTypeCombo.GenericSecondary;
            // The shot ignores armor, so armor changes on the target do not change its damage.
            damageType.damageType |= DamageType.BypassArmor;
            DamageInfo damageInfo = new DamageInfo {
                damage = damageValue,
                attacker = attacker,
                inflictor = attacker,
                force = (hitPosition - origin).normalized * force,
                crit = isCrit,
                procCoefficient = 1f,
                position = hitPosition,
                damageColorIndex = DamageColorIndex.Default,
                damageType = damageType,
                procChainMask = default,
                inflictedHurtbox = target
            };
            targetHealth.TakeDamage(damageInfo);
            // TakeDamage does not fire on-hit procs for a hand-built DamageInfo, so they are
            // raised here.
            GlobalEventManager.instance.OnHitEnemy(damageInfo, targetHealth.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, targetHealth.gameObject);
            SpawnImpact(hitPosition);
        }

        private Vector3 TargetPosition() {
            if (!target) {
                return origin;
            }
            HealthComponent targetHealth = target.healthComponent;
            if (!targetHealth || !targetHealth.body) {
                return target.transform.position;
            }
            return targetHealth.body.corePosition;
        }

        private static void SpawnImpact(Vector3 position) {
            if (!AdventurerAssets.darkBowImpactEffect) {
                return;
            }
            EffectManager.SpawnEffect(AdventurerAssets.darkBowImpactEffect, new EffectData {
                origin = position,
                scale = 1f
            }, transmit: true);
        }

        /// <summary>
        /// Only the delay is added, not a multiple of the index: every shot after the first lands
        /// 0.2 s after the first one.
        /// </summary>
        public static float FlightTime(float distance, uint shotIndex) {
            return BaseFlightTime(distance) + (shotIndex > 0 ? LineDelay : 0f);
        }

        // Atraso dos tiros depois do primeiro.
        private const float LineDelay = AdventurerStaticValues.darkBowSecondFlightExtra;

        // Tempo de voo a partir da distancia, entre 0,5 s e 3,5 s.
        private static float BaseFlightTime(float distance) {
            const float speedUpTime = AdventurerStaticValues.darkBowSpeedUpTime;
            // Logarithmic growth: at 20 m the time is 0.6·ln(1+20/4.8) ≈ 0.99 s, and the clamp
            // keeps it between 0.5 and 3.5 s.
            return Mathf.Clamp(speedUpTime * Mathf.Log(1f + Mathf.Max(distance, 0f) / (AdventurerStaticValues.darkBowStartSpeed * speedUpTime)), AdventurerStaticValues.darkBowMinFlightTime, AdventurerStaticValues.darkBowMaxFlightTime);
        }
    }
}
