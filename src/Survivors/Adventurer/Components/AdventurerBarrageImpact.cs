/*
 * Handles a barrage projectile, which explodes on impact or when its lifetime runs out, whichever
 * comes first, and only on the server. The explosion is a flat-damage blast, followed by area and
 * sound effects chosen by element, and the projectile is then destroyed. After that, each body hit
 * gets a marker effect, and each living one gets its element's rider: a scepter freeze for Ice, a
 * debuff for Shadow, blight for Smoke. Blood heals the owner from the blast's total damage. That
 * total is counted by a static damage-dealt hook, which Hook must subscribe once, and which sums
 * only while this projectile's blast is firing.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    [RequireComponent(typeof(ProjectileController))]
    public class AdventurerBarrageImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public float radius = AdventurerStaticValues.magicSpecialRadius;
        public float lifetime = AdventurerStaticValues.barrageLifetime;
        public BarrageElement element;
        /// <summary>
        /// Non-null only while a Blood barrage's Fire call runs; damage reports with this inflictor
        /// add to summedDamage. Both fields are static and shared by every instance.
        /// </summary>
        private static GameObject summingInflictor;
        private static float summedDamage;
        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private TeamFilter teamFilter;
        private float age;
        private bool detonated;

        public static void Hook()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!summingInflictor || report.damageInfo == null)
            {
                return;
            }
            if (report.damageInfo.inflictor == summingInflictor)
            {
                summedDamage += report.damageDealt;
            }
        }

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            teamFilter = GetComponent<TeamFilter>();
        }

        /// <summary>
        /// Impact and lifetime expiry both go to Detonate, which the detonated flag limits to a
        /// single explosion.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            Detonate(impactInfo.estimatedPointOfImpact);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            age += Time.fixedDeltaTime;
            if (age >= lifetime)
            {
                Detonate(transform.position);
            }
        }

        private void Detonate(Vector3 point)
        {
            if (detonated || !NetworkServer.active)
            {
                return;
            }
            detonated = true;

            // FalloffModel.None gives every target in the radius full damage; NeverHitSelf keeps
            // the owner out.
            BlastAttack blastAttack = new BlastAttack
            {
                attacker = controller.owner,
                inflictor = gameObject,
                teamIndex = teamFilter ? teamFilter.teamIndex : TeamIndex.None,
                baseDamage = projectileDamage ? projectileDamage.damage : 0f,
                baseForce = 0f,
                position = point,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = projectileDamage && projectileDamage.crit,
                procCoefficient = controller.procCoefficient,
                procChainMask = controller.procChainMask,
                damageColorIndex = projectileDamage ? projectileDamage.damageColorIndex : DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            if (projectileDamage)
            {
                blastAttack.damageType = projectileDamage.damageType;
            }

            CharacterBody ownerBody = controller.owner
                ? controller.owner.GetComponent<CharacterBody>()
                : null;
            // The scepter factor scales the heal cap, the freeze time and the blight damage, and a
            // factor above 1 turns on the Ice freeze and the stronger Shadow debuff.
            float scepter = AdventurerScepter.BarrageMultiplier(ownerBody);
            summingInflictor = element == BarrageElement.Blood ? gameObject : null;
            summedDamage = 0f;
            BlastAttack.Result result;
            // The finally block always clears the inflictor, even if Fire throws, so damage from
            // other sources is never summed into a later heal.
            try
            {
                result = blastAttack.Fire();
            }
            finally
            {
                summingInflictor = null;
            }
            if (element == BarrageElement.Blood)
            {
                HealOwner(ownerBody, summedDamage, scepter);
            }

            // Effect and sound arrays are indexed by the element's integer value, and null entries
            // are skipped.
            GameObject areaEffect = AdventurerAssets.barrageAreaEffects[(int)element];
            if (areaEffect)
            {
                EffectManager.SpawnEffect(areaEffect, new EffectData { origin = point, scale = radius }, true);
            }
            NetworkSoundEventDef hitSound = AdventurerAssets.barrageHitSounds[(int)element];
            if (hitSound)
            {
                EffectManager.SimpleSoundEffect(hitSound.index, point, true);
            }

            GameObject targetEffect = AdventurerAssets.barrageTargetEffects[(int)element];
            if (result.hitPoints != null)
            {
                // Both hitCount and the array length bound the loop, so a longer buffer with stale
                // entries is not read past the real hits.
                for (int i = 0; i < result.hitCount && i < result.hitPoints.Length; i++)
                {
                    HurtBox hurtBox = result.hitPoints[i].hurtBox;
                    HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                    CharacterBody body = victim ? victim.body : null;
                    if (!body)
                    {
                        continue;
                    }
                    // Target markers spawn even on bodies the blast killed; the status riders
                    // below need a living victim.
                    if (targetEffect)
                    {
                        SpawnTargetEffect(targetEffect, body);
                    }
                    if (!victim.alive)
                    {
                        continue;
                    }
                    if (element == BarrageElement.Ice && scepter > 1f)
                    {
                        SetStateOnHurt freeze = body.GetComponent<SetStateOnHurt>();
                        // Freeze time is scaled by the proc coefficient, and a coefficient near
                        // zero skips it entirely.
                        if (freeze && freeze.canBeFrozen && blastAttack.procCoefficient > Mathf.Epsilon)
                        {
                            freeze.SetFrozen(AdventurerStaticValues.iceBarrageFreezeTime * scepter * blastAttack.procCoefficient);
                        }
                    }
                    else if (element == BarrageElement.Shadow)
                    {
                        BuffDef shadowDebuff = scepter > 1f ? AdventurerBuffs.shadowBarrageScepterDebuff : AdventurerBuffs.shadowBarrageDebuff;
                        if (shadowDebuff)
                        {
                            // With the scepter, the regular Shadow debuff is removed first, so a
                            // body does not carry both versions.
                            if (scepter > 1f && AdventurerBuffs.shadowBarrageDebuff)
                            {
                                body.ClearTimedBuffs(AdventurerBuffs.shadowBarrageDebuff);
                            }
                            body.AddTimedBuff(shadowDebuff, AdventurerStaticValues.shadowBarrageDebuffDuration);
                        }
                    }
                    else if (element == BarrageElement.Smoke)
                    {
                        // Blight totals baseDamage times the poison fraction times the scepter
                        // factor, spread over the fixed duration.
                        AdventurerBlowpipeVenom.InflictBlight(controller.owner, ownerBody, body.gameObject, hurtBox, blastAttack.baseDamage * AdventurerStaticValues.smokeBarragePoisonFraction * scepter, AdventurerStaticValues.smokeBarragePoisonDuration);
                    }
                }
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// The heal is the lesser of a share of the damage dealt and a share of the owner's full
        /// health, scaled by the scepter. For example, with a fraction of 0.1, 500 damage gives 50,
        /// but for an owner with 200 full health and a cap of 0.2, the heal is capped at 40.
        /// </summary>
        private static void HealOwner(CharacterBody owner, float totalDamage, float scepter)
        {
            if (!owner || !owner.healthComponent || !owner.healthComponent.alive || totalDamage <= 0f)
            {
                return;
            }
            HealthComponent health = owner.healthComponent;
            float heal = Mathf.Min(totalDamage * AdventurerStaticValues.bloodBarrageHealFraction, health.fullHealth * AdventurerStaticValues.bloodBarrageHealMaxFraction * scepter);
            health.Heal(heal, default(ProcChainMask), true);
        }

        private static void SpawnTargetEffect(GameObject effect, CharacterBody body)
        {
            EffectData data = new EffectData
            {
                origin = body.footPosition,
                scale = Mathf.Clamp(body.radius / AdventurerStaticValues.barrageTargetBaseRadius, 1f, 5f)
            };
            data.SetNetworkedObjectReference(body.gameObject);
            EffectManager.SpawnEffect(effect, data, true);
        }
    }
}
