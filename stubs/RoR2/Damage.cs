// Stand-in for the game's damage model: teams, damage types, DamageInfo/DamageReport, HealthComponent
// (armour, crits, death, heals, force; TakeDamageProcess and HandleDamageDealt go through the On. hook
// chains), GlobalEventManager's damage events and hit procs, damage numbers, damage over time
// (Burn, Blight) and stun/freeze on hurt. Written from the mod's calls.
using System;
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

    public struct TeamMask
    {
        public byte a;
        public bool HasTeam(TeamIndex team) => team >= 0 && (a & (1 << (int)team)) != 0;
        public void RemoveTeam(TeamIndex team) { if (team >= 0) a &= (byte)~(1 << (int)team); }
        public static TeamMask all => new TeamMask { a = 0x1F };
        public static TeamMask GetEnemyTeams(TeamIndex team) { TeamMask mask = all; mask.RemoveTeam(team); mask.RemoveTeam(TeamIndex.Neutral); return mask; }
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, Stun1s = 0x20,
        IgniteOnHit = 0x80, Freeze2s = 0x100, BlightOnHit = 0x800, DoT = 0x10000, AOE = 0x20000
    }

    public enum DamageTypeExtended : uint { Generic = 0 }
    public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2 }
    public enum AttackIdentity : uint { None = 0 }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public AttackIdentity attackIdentityIndex;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType; this.damageSource = damageSource; attackIdentityIndex = AttackIdentity.None;
        }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo combo, DamageType damageType) { combo.damageType |= damageType; return combo; }
    }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Fragile, Poison, Burn, Nearby, WeakPoint, DeathMark, CritHeal, SuperBleed, Void }

    public struct ProcChainMask { public uint mask; }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public HurtBox inflictedHurtbox;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody, attackerBody;
        public readonly CharacterMaster attackerMaster;
        public readonly TeamIndex attackerTeamIndex;
        public readonly GameObject attacker;
        public readonly float damageDealt, combinedHealthBeforeDamage;
        public readonly DotController.DotIndex dotType;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attacker = damageInfo.attacker;
            victimBody = victim ? victim.body : null;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
            dotType = damageInfo.dotIndex;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public struct ItemCounts { public int armorPlate, bear, minHealthPercentage; }

        public float health;
        public bool godMode;
        public float ospTimer;
        public float adaptiveArmorValue;
        public ItemCounts itemCounts;
        public bool isRepairing => false;
        public CharacterBody body { get; private set; }
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullCombinedHealth => fullHealth;
        /// <summary>
        /// In this stub, combinedHealth is health alone and fullCombinedHealth is fullHealth. In
        /// the game, both combined values also count shield, and the current one also counts
        /// barrier.
        /// </summary>
        public float combinedHealth => health;
        public float combinedHealthFraction => combinedHealth / Mathf.Max(1f, fullCombinedHealth);

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || godMode || damageInfo == null) return;
            On.RoR2.HealthComponent.CallTakeDamageProcess(this, damageInfo);
        }

        /// The damage taken: crit, armour, health, death, then the damage events and the damage message.
        internal void TakeDamageProcessImpl(DamageInfo damageInfo)
        {
            if (!alive || damageInfo.rejected) return;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            // The stub's damage path skips barrier, shield, one-shot protection and item effects,
            // all of which the game's damage process applies.
            float damage = damageInfo.damage;
            // A crit doubles the damage here. The game instead multiplies by the attacker body's
            // crit multiplier, which is 2 by default.
            if (damageInfo.crit) damage *= 2f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = body ? body.armor + adaptiveArmorValue : 0f;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            // Armour never takes a hit below 1.
            if (damage > 0f && (damageInfo.damageType.damageType & DamageType.BypassArmor) == 0) damage = Mathf.Max(1f, damage);
            float before = combinedHealth;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0) damage = Mathf.Min(damage, health - 1f);
            health = Mathf.Max(0f, health - damage);
            if (damageInfo.force != Vector3.zero) TakeDamageForce(damageInfo);
            var report = new DamageReport(damageInfo, this, damage, before);
            GlobalEventManager.ServerDamageDealt(report);
            SetStateOnHurt hurt = GetComponent<SetStateOnHurt>();
            if (hurt && alive) hurt.OnTakeDamageServer(report);
            if (!alive) GlobalEventManager.instance.OnCharacterDeath(report);
            SendDamageDealt(report);
        }

        /// <summary>
        /// Here the message is written and read back in-process. The game sends it from the server
        /// to clients over the network.
        /// </summary>
        static void SendDamageDealt(DamageReport report)
        {
            var message = new DamageDealtMessage
            {
                victim = report.victim.gameObject,
                damage = report.damageDealt,
                attacker = report.attacker,
                position = report.damageInfo.position,
                crit = report.damageInfo.crit,
                damageType = report.damageInfo.damageType,
                damageColorIndex = report.damageInfo.damageColorIndex,
            };
            var writer = new NetworkWriter();
            message.Serialize(writer);
            On.RoR2.HealthComponent.CallHandleDamageDealt(new NetworkMessage { reader = new NetworkReader(writer.ToArray()) });
        }

        internal static void HandleDamageDealtImpl(NetworkMessage netMsg)
        {
            var message = new DamageDealtMessage();
            message.Deserialize(netMsg.reader);
            // The number first, then the client's damage event.
            CharacterBody victimBody = message.victim ? message.victim.GetComponent<CharacterBody>() : null;
            Vector3 at = victimBody ? victimBody.corePosition : message.position;
            if (message.victim && DamageNumberManager.instance)
                DamageNumberManager.instance.SpawnDamageNumber(message.damage, at, message.crit, TeamComponent.GetObjectTeam(message.attacker), message.damageColorIndex);
            GlobalEventManager.ClientDamageNotified(message);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            // The stub heals the plain amount. The game also scales heals by the target's
            // healing-boost items.
            float healed = Mathf.Min(amount, fullHealth - health);
            health += healed;
            if (nonRegen) HealLog.Healed(this, healed);
            return healed;
        }

        public void TakeDamageForce(DamageInfo damageInfo, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
            => TakeDamageForce(damageInfo.force, alwaysApply, disableAirControlUntilCollision);

        public void TakeDamageForce(PhysForceInfo forceInfo)
        {
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (!motor) return;
            if (forceInfo.resetVelocity) motor.velocity = Vector3.zero;
            // A mass-independent force is the velocity change itself.
            motor.ApplyForce(forceInfo.massIsOne ? forceInfo.force * Mathf.Max(1f, motor.mass) : forceInfo.force);
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor) motor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
        }
    }

    /// Stand-in plumbing: heals done through HealthComponent.Heal, for the host to read.
    public static class HealLog
    {
        public static event Action<HealthComponent, float> onHealed;
        internal static void Healed(HealthComponent target, float amount) => onHealed?.Invoke(target, amount);
    }

    public class DamageDealtMessage
    {
        public GameObject victim, attacker;
        public float damage;
        public Vector3 position;
        public bool crit, delayedHit, firstDelayedHit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(victim); writer.Write(damage); writer.Write(attacker); writer.Write(position); writer.Write(crit);
            writer.Write((uint)damageType.damageType); writer.Write((uint)damageType.damageSource); writer.Write((uint)damageType.attackIdentityIndex);
            writer.Write((byte)damageColorIndex);
        }

        public void Deserialize(NetworkReader reader)
        {
            victim = reader.ReadGameObject(); damage = reader.ReadSingle(); attacker = reader.ReadGameObject(); position = reader.ReadVector3(); crit = reader.ReadBoolean();
            damageType = new DamageTypeCombo((DamageType)reader.ReadUInt32(), DamageTypeExtended.Generic, (DamageSource)reader.ReadUInt32())
                { attackIdentityIndex = (AttackIdentity)reader.ReadUInt32() };
            damageColorIndex = (DamageColorIndex)reader.ReadByte();
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance { get; private set; }
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageDealtMessage> onClientDamageNotified;
        public static event Action<CharacterBody> onCharacterLevelUp;

        void Awake() { instance = this; }

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        internal static void ClientDamageNotified(DamageDealtMessage message) => onClientDamageNotified?.Invoke(message);
        internal static void LevelUp(CharacterBody body) => onCharacterLevelUp?.Invoke(body);

        /// The on-hit procs of the damage type: burn, blight and slow.
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            // Only the damage-type dots are inflicted here. The game's version also runs the procs
            // of the attacker's items.
            if (!victim || damageInfo.procCoefficient <= 0f || !damageInfo.attacker) return;
            DamageType type = damageInfo.damageType.damageType;
            if ((type & DamageType.IgniteOnHit) != 0) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Burn, 4f * damageInfo.procCoefficient);
            if ((type & DamageType.BlightOnHit) != 0) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Blight, 5f * damageInfo.procCoefficient);
        }

        /// <summary>
        /// The body is empty in this stub. In the game this method runs the procs that fire on any
        /// hit, such as item explosions.
        /// </summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }

        internal void OnCharacterDeath(DamageReport report)
        {
            CharacterDeathBehavior death = report.victim.GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            if (report.victimBody) Destroy(report.victimBody.gameObject, 0.1f);
        }
    }

    public static class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam)
            => victim && TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeam;
    }

    /// Shows damage numbers; the stand-in keeps the ones it was asked to show.
    public class DamageNumberManager : MonoBehaviour
    {
        public static DamageNumberManager instance { get; private set; }
        public readonly List<(float amount, Vector3 position, bool crit, TeamIndex team, DamageColorIndex color)> shown = new List<(float, Vector3, bool, TeamIndex, DamageColorIndex)>();

        void Awake() { instance = this; }

        public void SpawnDamageNumber(float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex damageColorIndex)
            => On.RoR2.DamageNumberManager.CallSpawnDamageNumber(this, amount, position, crit, teamIndex, damageColorIndex);

        internal void SpawnDamageNumberImpl(float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex damageColorIndex)
            => shown.Add((amount, position, crit, teamIndex, damageColorIndex));
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject, attackerObject;
        public HurtBox hitHurtBox;
        public DotController.DotIndex dotIndex;
        public float duration, damageMultiplier, totalDamage;
    }

    public static class StrengthenBurnUtils
    {
        // The item that strengthens burns is not in the stand-in game: nothing changes.
        public static void CheckDotForUpgrade(Inventory inventory, ref InflictDotInfo dotInfo) { }
    }

    /// Damage over time on a victim: each stack ticks the attacker's damage × coefficient × multiplier.
    public class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn, Poison, Blight }

        public class DotDef
        {
            public float interval, damageCoefficient;
            public DamageColorIndex damageColorIndex;
        }

        /// <summary>
        /// Only Burn and Blight are defined in this stub, so InflictDot drops every other dot
        /// index. The game defines all of them.
        /// </summary>
        static readonly Dictionary<DotIndex, DotDef> defs = new Dictionary<DotIndex, DotDef>
        {
            { DotIndex.Burn, new DotDef { interval = 0.2f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Burn } },
            { DotIndex.Blight, new DotDef { interval = 0.333f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Poison } },
        };

        public static DotDef GetDotDef(DotIndex index) => defs.TryGetValue(index, out DotDef def) ? def : null;

        class DotStack { public DotIndex index; public GameObject attacker; public float damagePerTick, timer, remaining; }
        readonly List<DotStack> stacks = new List<DotStack>();
        HealthComponent victim;

        void Awake() { victim = GetComponent<HealthComponent>(); }

        /// <summary>
        /// This stub ignores maxStacksFromAttacker. The game uses it to cap how many stacks one
        /// attacker keeps on the victim.
        /// </summary>
        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration = 0f, float damageMultiplier = 1f, uint? maxStacksFromAttacker = null)
        {
            var info = new InflictDotInfo { victimObject = victimObject, attackerObject = attackerObject, dotIndex = dotIndex, duration = duration, damageMultiplier = damageMultiplier };
            InflictDot(ref info);
        }

        /// With totalDamage set, the duration is what deals that total at the dot's rate.
        public static void InflictDot(ref InflictDotInfo info)
        {
            DotDef def = GetDotDef(info.dotIndex);
            HealthComponent victim = info.victimObject ? info.victimObject.GetComponent<HealthComponent>() : null;
            CharacterBody attacker = info.attackerObject ? info.attackerObject.GetComponent<CharacterBody>() : null;
            if (def == null || !victim || !victim.alive) return;
            float perTick = (attacker ? attacker.damage : 0f) * def.damageCoefficient * info.damageMultiplier;
            if (perTick <= 0f) return;
            float duration = info.duration;
            if (info.totalDamage > 0f) duration = info.totalDamage / perTick * def.interval;
            DotController controller = info.victimObject.GetComponent<DotController>() ?? info.victimObject.AddComponent<DotController>();
            controller.stacks.Add(new DotStack { index = info.dotIndex, attacker = info.attackerObject, damagePerTick = perTick, timer = def.interval, remaining = duration });
        }

        void FixedUpdate()
        {
            for (int i = stacks.Count - 1; i >= 0 && victim && victim.alive; i--)
            {
                DotStack stack = stacks[i];
                DotDef def = GetDotDef(stack.index);
                stack.timer -= Time.fixedDeltaTime;
                while (stack.timer <= 0f && stack.remaining > 0f && victim.alive)
                {
                    float part = Mathf.Min(1f, stack.remaining / def.interval);
                    stack.timer += def.interval;
                    stack.remaining -= def.interval;
                    victim.TakeDamage(new DamageInfo
                    {
                        damage = stack.damagePerTick * part, attacker = stack.attacker, inflictor = gameObject, position = transform.position,
                        damageType = DamageType.DoT, damageColorIndex = def.damageColorIndex, procCoefficient = 0f, dotIndex = stack.index
                    });
                }
                if (stack.remaining > 0f) continue;
                stacks.RemoveAt(i);
            }
        }

        public bool HasDotActive(DotIndex index) => stacks.Exists(s => s.index == index);
    }

    /// Stuns or freezes its body when a hit carries Stun1s or Freeze2s.
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true, canBeFrozen = true;
        public float stunTimer { get; private set; }
        public float frozenTimer { get; private set; }
        public bool isStunned => stunTimer > 0f;
        public bool isFrozen => frozenTimer > 0f;

        internal void OnTakeDamageServer(DamageReport report)
        {
            DamageType type = report.damageInfo.damageType.damageType;
            // Only these two damage types act in this stub. The game also puts the body into a
            // hurt state when a hit exceeds a fraction of its health.
            if ((type & DamageType.Freeze2s) != 0 && canBeFrozen) SetFrozen(2f * report.damageInfo.procCoefficient);
            else if ((type & DamageType.Stun1s) != 0 && canBeStunned) SetStun(1f);
        }

        public void SetStun(float duration)
        {
            stunTimer = Mathf.Max(stunTimer, duration);
            Interrupt();
        }

        public void SetFrozen(float duration)
        {
            frozenTimer = Mathf.Max(frozenTimer, duration);
            Interrupt();
        }

        void Interrupt()
        {
            // The stub sends the machines to Idle. The game instead puts them into its stun or
            // frozen state for the length of the timer.
            foreach (EntityStateMachine machine in idleStateMachine) if (machine) machine.SetNextState(new EntityStates.Idle());
            if (targetStateMachine) targetStateMachine.SetNextState(new EntityStates.Idle());
        }

        void FixedUpdate()
        {
            bool held = isStunned || isFrozen;
            stunTimer = Mathf.Max(0f, stunTimer - Time.fixedDeltaTime);
            frozenTimer = Mathf.Max(0f, frozenTimer - Time.fixedDeltaTime);
            if (held && !isStunned && !isFrozen && targetStateMachine) targetStateMachine.SetNextStateToMain();
        }
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        /// <summary>
        /// This stub ignores effectOriginMaster. The game uses that master's luck in the roll.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
            => percentChance > 0f && (percentChance >= 100f || UnityEngine.Random.value * 100f < percentChance);

        /// <summary>
        /// This stub ignores luck. The game rerolls by it, keeping the better roll for positive
        /// luck and the worse roll for negative luck.
        /// </summary>
        public static bool CheckRoll(float percentChance, float luck, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, effectOriginMaster);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static float ConvertAmplificationPercentageIntoReductionPercentage(float amplificationPercentage)
            => (1f - 100f / (100f + amplificationPercentage)) * 100f;
    }
}

/// Stand-in for the sound engine the game posts events to: nothing is heard, every post is recorded.
public static class AkSoundEngine
{
    public static readonly List<string> posted = new List<string>();
    public static event Action<string, GameObject> onPosted;
    static uint nextId = 1;

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        posted.Add(eventName);
        onPosted?.Invoke(eventName, gameObject);
        return nextId++;
    }
}
