// Stand-in for the game's character body and its parts: CharacterBody (base stats, level, buffs,
// stats recomputed with R2API's stat event), input bank, motor, direction, model locator, team,
// inventory, hurtboxes and hitboxes. Written from the mod's calls; plain where nothing depends on it.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class CharacterBody : MonoBehaviour
    {

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject preferredPodPrefab, defaultCrosshairPrefab;
        public HullClassification hullClassification;
        public bool isChampion, isPlayerControlled;
        public float baseMaxHealth = 100f, baseRegen = 1f, baseMaxShield, baseMoveSpeed = 7f, baseJumpPower = 15f,
            baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor, baseJumpCount = 1;
        public float levelMaxHealth, levelRegen, levelDamage, levelArmor;
        /// <summary>
        /// Not read in this stub; in the game a true value makes the body derive its per-level
        /// stats from its base stats.
        /// </summary>
        public bool autoCalculateLevelStats;
        public Transform coreTransform;

        public float level = 1f;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float jumpPower { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        public float radius { get; private set; } = 0.5f;
        public bool isBoss => master && master.isBoss;
        /// <summary>
        /// Always true in this stub; the game's body answers from network authority, so on a client
        /// it can be false.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public CharacterMaster master { get; set; }
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public ModelLocator modelLocator { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public HurtBox mainHurtBox { get; private set; }
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position + Vector3.up;
        public Vector3 footPosition => transform.position;
        public Vector3 aimOrigin => corePosition + Vector3.up * 0.5f;
        public string GetDisplayName() => Language.GetString(baseNameToken);

        int[] buffs = new int[0];
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        class TimedBuff { public BuffIndex buffIndex; public float timer; }
        bool statsDirty = true;

        void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            skillLocator = GetComponent<SkillLocator>();
            modelLocator = GetComponent<ModelLocator>();
            characterMotor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            teamComponent = GetComponent<TeamComponent>();
            RecalculateStats();
            Collider collider = GetComponent<Collider>();
            if (collider is CapsuleCollider capsule) radius = capsule.radius;
            else if (collider is SphereCollider sphere) radius = sphere.radius;
        }

        void Start()
        {
            Transform model = modelLocator ? modelLocator.modelTransform : null;
            HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
            if (group) mainHurtBox = group.mainHurtBox;
            RecalculateStats();
            if (healthComponent) healthComponent.health = maxHealth;
        }

        void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff t = timedBuffs[i];
                t.timer -= Time.fixedDeltaTime;
                if (t.timer > 0f) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(t.buffIndex);
            }
            if (statsDirty) RecalculateStats();
            if (healthComponent && healthComponent.alive && regen != 0f) healthComponent.Heal(regen * Time.fixedDeltaTime, default, false);
        }

        /// <summary>
        /// Reads no items and only some of R2API's arguments, and leaves attack speed and jump
        /// power at base; the game's method also folds in items, sprinting and many more terms.
        /// </summary>
        public void RecalculateStats()
        {
            statsDirty = false;
            float lvl = level - 1f;
            var args = new RecalculateStatsAPI.StatHookEventArgs();
            RecalculateStatsAPI.Raise(this, args);
            maxHealth = baseMaxHealth + levelMaxHealth * lvl;
            regen = baseRegen + levelRegen * lvl;
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            jumpPower = baseJumpPower;
            damage = (baseDamage + levelDamage * lvl) * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed;
            crit = baseCrit + args.critAdd;
            armor = baseArmor + levelArmor * lvl + args.armorAdd;
            if (skillLocator)
                foreach (GenericSkill skill in skillLocator.allSkills) skill.cooldownScale = args.allSkills.cooldownMultiplier;
            if (healthComponent) healthComponent.health = Mathf.Min(healthComponent.health, maxHealth);
        }

        /// <summary>
        /// Does nothing here; the game's body keeps turning to face its aim for the given time.
        /// </summary>
        public void SetAimTimer(float duration) { }

        // ---- buffs ----
        public int GetBuffCount(BuffIndex index) => (int)index >= 0 && (int)index < buffs.Length ? buffs[(int)index] : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
        public bool HasBuff(BuffDef def) => def && HasBuff(def.buffIndex);
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }

        public void AddBuff(BuffIndex index)
        {
            BuffDef def = BuffCatalog.GetBuffDef(index);
            if (!def) return;
            SetBuffCount(index, def.canStack || GetBuffCount(index) == 0 ? GetBuffCount(index) + 1 : 1);
        }

        public void RemoveBuff(BuffIndex index)
        {
            if (GetBuffCount(index) > 0) SetBuffCount(index, GetBuffCount(index) - 1);
        }

        public void SetBuffCount(BuffIndex index, int count)
        {
            if ((int)index < 0) return;
            if (buffs.Length <= (int)index) Array.Resize(ref buffs, Math.Max((int)index + 1, BuffCatalog.buffCount));
            buffs[(int)index] = Math.Max(0, count);
            statsDirty = true;
        }

        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (!def) return;
            TimedBuff existing = timedBuffs.FirstOrDefault(t => t.buffIndex == def.buffIndex);
            if (existing != null && !def.canStack) { existing.timer = Mathf.Max(existing.timer, duration); return; }
            timedBuffs.Add(new TimedBuff { buffIndex = def.buffIndex, timer = duration });
            AddBuff(def);
        }

        public void ClearTimedBuffs(BuffDef def)
        {
            if (!def) return;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].buffIndex == def.buffIndex) { timedBuffs.RemoveAt(i); RemoveBuff(def); }
        }

    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump;
        public Vector3 moveVector;
        Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection { get => _aimDirection; set => _aimDirection = value.normalized; }
        public Vector3 aimOrigin
        {
            get { CharacterBody body = GetComponent<CharacterBody>(); return body ? body.aimOrigin : transform.position; }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    /// Moves the body over the ground plane of the run: walking at the body's move speed, jumping, gravity.
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, moveDirection;
        public float mass = 100f;
        public bool isGrounded { get; private set; } = true;
        public float walkSpeed { get { CharacterBody b = GetComponent<CharacterBody>(); return b ? b.moveSpeed : 7f; } }

        public void Jump(float power) { velocity.y = power; isGrounded = false; }
        /// <summary>
        /// Both flags are ignored in this stub; in the game the last one cuts air control until the
        /// body next collides.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force / Mathf.Max(1f, mass);
            if (velocity.y > 0f) isGrounded = false;
        }

        /// <summary>
        /// There are no walls or slopes here, only the height from Run.GroundHeight; the game's
        /// motor runs a kinematic character controller with full collision.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector3 walk = moveDirection.sqrMagnitude > 1f ? moveDirection.normalized : moveDirection;
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            horizontal = Vector3.MoveTowards(horizontal, Vector3.zero, 20f * dt);
            velocity = new Vector3(horizontal.x, isGrounded ? Mathf.Max(0f, velocity.y) : velocity.y - 30f * dt, horizontal.z);
            Vector3 position = transform.position + (walk * walkSpeed + velocity) * dt;
            float ground = Run.GroundHeight(position);
            if (position.y <= ground && velocity.y <= 0f) { position.y = ground; velocity.y = 0f; isGrounded = true; }
            else isGrounded = position.y <= ground + 0.01f && velocity.y <= 0f;
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward
        {
            get => transform.forward;
            set { value.y = 0f; if (value.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(value); }
        }
    }

    /// What the body's machines do on death: the main one stops, the others go idle.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        /// <summary>
        /// The main machine goes to Idle in this stub; the game's behaviour sends it to a death
        /// state set on the component.
        /// </summary>
        internal void OnDeath()
        {
            if (deathStateMachine) deathStateMachine.SetNextState(new EntityStates.Idle());
            foreach (EntityStateMachine machine in idleStateMachine) if (machine) machine.SetNextState(new EntityStates.Idle());
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out int n) ? n : 0;
        public int GetItemCount(ItemDef def) => def ? GetItemCount(def.itemIndex) : 0;
        public int GetItemCountEffective(ItemIndex index) => GetItemCount(index);
        public int GetItemCountEffective(ItemDef def) => GetItemCount(def);
        public void GiveItem(ItemIndex index, int count = 1)
        {
            items[index] = GetItemCount(index) + count;
        }
        public void GiveItem(ItemDef def, int count = 1) => GiveItem(def.itemIndex, count);
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public int indexInGroup;
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}

/// The game keeps this one outside its namespace: named children of a model.
public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair { public string name; public Transform transform; }
    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
    public Transform FindChild(string childName) { int i = FindChildIndex(childName); return i >= 0 ? transformPairs[i].transform : null; }
}
