/*
 * Deals server-side damage over time on a victim. Inflict attaches one component per victim and
 * adds a stack that splits a total damage across ticks spaced by the Blight DoT interval, or 0.333
 * s when that is unavailable. FixedUpdate runs Tick once per elapsed interval. Tick merges all
 * stacks from the same attacker into one damage instance, counts down and drops expired stacks,
 * syncs the debuff count to the stacks left, then applies the merged damage. Ticks are tagged
 * through reflection with a fixed identity value so IsVenom can recognize them. The component
 * destroys itself once no stacks remain, the victim dies or the server is inactive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerVenom : MonoBehaviour
    {
        /// <summary>
        /// One application: its per-tick damage stays fixed while ticksLeft counts down to removal.
        /// </summary>
        private struct Stack
        {
            public GameObject attacker;
            public HurtBox hurtBox;
            public float damagePerTick;
            public int ticksLeft;
        }

        /// <summary>
        /// Written into the damage type's identity field and compared against in IsVenom.
        /// </summary>
        private const uint venomIdentity = 0x4F535201u;
        private const float fallbackInterval = 0.333f;

        /// <summary>
        /// Looked up by name; when absent, ticks carry plain DoT and IsVenom always returns false.
        /// </summary>
        private static readonly FieldInfo identityField =
            typeof(DamageTypeCombo).GetField("attackIdentityIndex");

        /// <summary>
        /// Built once on first use and reused for every tick.
        /// </summary>
        private static DamageTypeCombo? venomDamageType;

        private readonly List<Stack> stacks = new();
        /// <summary>
        /// Per-attacker merge buffer, cleared and refilled on every Tick.
        /// </summary>
        private readonly List<Stack> pending = new();

        private HealthComponent health;
        private CharacterBody body;
        private float interval;
        private float tickTimer;

        /// <summary>
        /// Ignored off the server, for non-positive damage, or for a missing or dead victim.
        /// </summary>
        public static void Inflict(GameObject attacker, GameObject victim, HurtBox hurtBox, float totalDamage, float duration)
        {
            if (!NetworkServer.active || totalDamage <= 0f || !victim)
            {
                return;
            }

            HealthComponent victimHealth = victim.GetComponent<HealthComponent>();
            if (!victimHealth || !victimHealth.alive)
            {
                return;
            }

            AdventurerVenom venom = victim.GetComponent<AdventurerVenom>();
            if (!venom)
            {
                // AddComponent runs Awake at once, so interval is already set when the tick count
                // is computed below.
                venom = victim.AddComponent<AdventurerVenom>();
            }

            // Example with the fallback interval: 3 s / 0.333 rounds to 9 ticks, so 90 total
            // damage gives 10 per tick. Very short durations still get 1 tick.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(duration / venom.interval));
            venom.stacks.Add(new Stack
            {
                attacker = attacker,
                hurtBox = hurtBox,
                damagePerTick = totalDamage / ticks,
                ticksLeft = ticks
            });

            venom.UpdateDebuff();
        }

        public static bool IsVenom(DamageTypeCombo damageType)
        {
            // GetValue boxes the struct, and Convert handles the field being enum-typed.
            return identityField != null && Convert.ToUInt32(identityField.GetValue(damageType)) == venomIdentity;
        }

        private static DamageTypeCombo VenomDamageType()
        {
            if (!venomDamageType.HasValue)
            {
                DamageTypeCombo damageType = DamageType.DoT;
                if (identityField != null)
                {
                    // The struct is boxed so SetValue edits the boxed copy, which is then unboxed
                    // back; setting it on the unboxed value would be lost.
                    object boxed = damageType;
                    identityField.SetValue(boxed, Enum.ToObject(identityField.FieldType, venomIdentity));
                    damageType = (DamageTypeCombo)boxed;
                }
                else
                {
                    Log.Warning("venom: DamageTypeCombo sem attackIdentityIndex, o tique sai com o hitsplat de poison");
                }

                venomDamageType = damageType;
            }

            return venomDamageType.Value;
        }

        private void Awake()
        {
            health = GetComponent<HealthComponent>();
            body = GetComponent<CharacterBody>();

            DotController.DotDef def = DotController.GetDotDef(DotController.DotIndex.Blight);
            // Falls back when the Blight definition is missing or has a non-positive interval.
            interval = def != null && def.interval > 0f ? def.interval : fallbackInterval;
            // The first tick lands one full interval after the component is added.
            tickTimer = interval;
        }

        private void FixedUpdate()
        {
            // Also removes the component at once on clients.
            if (!NetworkServer.active || !health || !health.alive || stacks.Count == 0)
            {
                Destroy(this);
                return;
            }

            tickTimer -= Time.fixedDeltaTime;
            // Catches up when a frame spans several intervals, and += keeps the leftover so timing
            // does not drift.
            while (tickTimer <= 0f && stacks.Count > 0 && health && health.alive)
            {
                tickTimer += interval;
                Tick();
            }
        }

        private void Tick()
        {
            pending.Clear();
            // Merges stacks by attacker: A with 5 and 3 per tick plus B with 4 yields A 8 and B 4.
            // A merged entry keeps the first stack's hurtbox.
            for (int i = 0; i < stacks.Count; i++)
            {
                Stack stack = stacks[i];

                int existing = 0;
                while (existing < pending.Count && pending[existing].attacker != stack.attacker)
                {
                    existing++;
                }

                if (existing < pending.Count)
                {
                    Stack merged = pending[existing];
                    merged.damagePerTick += stack.damagePerTick;
                    pending[existing] = merged;
                }
                else
                {
                    pending.Add(stack);
                }

                // Decremented after being counted, so a stack's last tick still deals damage.
                stack.ticksLeft--;
                if (stack.ticksLeft <= 0)
                {
                    stacks.RemoveAt(i);
                    // Steps back so the element shifted into this slot is not skipped.
                    i--;
                }
                else
                {
                    stacks[i] = stack;
                }
            }

            // Updated before dealing damage, so the count already reflects expired stacks even if
            // this tick kills.
            UpdateDebuff();

            // Stops applying the remaining attackers' damage once the victim dies mid-loop.
            for (int i = 0; i < pending.Count && health && health.alive; i++)
            {
                Stack stack = pending[i];
                // Proc coefficient 0 keeps ticks from triggering on-hit items, with no crit and no
                // force.
                DamageInfo damageInfo = new()
                {
                    attacker = stack.attacker,
                    inflictor = null,
                    crit = false,
                    damage = stack.damagePerTick,
                    force = Vector3.zero,
                    position = body ? body.corePosition : transform.position,
                    procChainMask = default,
                    procCoefficient = 0f,
                    damageColorIndex = DamageColorIndex.Poison,
                    damageType = VenomDamageType(),
                    inflictedHurtbox = stack.hurtBox
                };

                health.TakeDamage(damageInfo);
            }
        }

        private void UpdateDebuff()
        {
            if (body && AdventurerBuffs.venomDebuff)
            {
                body.SetBuffCount(AdventurerBuffs.venomDebuff.buffIndex, stacks.Count);
            }
        }

        /// <summary>
        /// Clearing first makes UpdateDebuff set the buff count to zero on a still-living victim.
        /// </summary>
        private void OnDestroy()
        {
            stacks.Clear();
            if (NetworkServer.active && health && health.alive)
            {
                UpdateDebuff();
            }
        }
    }
}
