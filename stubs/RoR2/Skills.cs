// Stand-in for the game's skill machinery: skill definitions and families (RoR2.Skills), the
// GenericSkill slot with stocks, recharge and overrides, the SkillLocator, and the EntityStateMachine
// that runs the states skills start. Written from the mod's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd,
            mustKeyPress, canceledFromSprinting, forceSprintDuringState, isCombatSkill = true, cancelSprintingOnActivation = true, hideStockCount;

        public class BaseSkillInstanceData { }

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        /// <summary>
        /// Execution here only queues the state, spends the stock and may reset the stopwatch;
        /// cancelSprintingOnActivation is not acted on, whereas the game stops the body sprinting
        /// on activation when that flag is set.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }

        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;
        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;
        public virtual int GetRechargeStock(GenericSkill skillSlot) => rechargeStock;
        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
        public virtual string GetCurrentNameToken(GenericSkill skillSlot) => skillNameToken;
        public virtual string GetCurrentDescriptionToken(GenericSkill skillSlot) => skillDescriptionToken;
    }

    /// A skill whose state takes a combo step; the step advances on each use and resets after the grace time.
    public class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public interface IStepSetter { void SetStep(int i); }

        public class InstanceData : BaseSkillInstanceData { public int step; public float graceStopwatch; }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data) setter.SetStep(data.step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step = (data.step + 1) % Math.Max(1, stepCount);
                data.graceStopwatch = 0f;
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            if (skillSlot.stateMachine && !(skillSlot.stateMachine.state is BaseSkillState s && s.activatorSkillSlot == skillSlot))
            {
                data.graceStopwatch += deltaTime;
                if (data.graceStopwatch >= stepGraceDuration) data.step = 0;
            }
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant { public SkillDef skillDef; public ViewablesCatalog.Node viewableNode; }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            /// <summary>
            /// The arguments are dropped, so the node keeps no name and joins no parent, unlike the
            /// game's node, which records its name and adds itself to its parent's children.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { }
        }
    }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual }

        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public bool hideInLoadoutSelect;
        public string loadoutTitleToken;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public int stock { get; set; }
        public float rechargeStopwatch { get; set; }
        public float cooldownScale { get; set; } = 1f;
        public int maxStock => skillDef ? skillDef.GetMaxStock(this) : 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float finalRechargeInterval => Mathf.Max(0.5f * Mathf.Min(1f, baseRechargeInterval), baseRechargeInterval * cooldownScale);
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public CharacterBody characterBody { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }

        struct Override { public object source; public SkillDef def; public SkillOverridePriority priority; }
        readonly List<Override> overrides = new List<Override>();

        void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (!baseSkill) SetBaseSkill(defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef def)
        {
            baseSkill = def;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            overrides.Add(new Override { source = source, def = def, priority = priority });
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            int i = overrides.FindIndex(o => o.source == source && o.def == def && o.priority == priority);
            if (i < 0) return;
            overrides.RemoveAt(i);
            Refresh();
        }

        void Refresh()
        {
            SkillDef next = baseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            foreach (Override o in overrides)
                if (o.priority >= best) { best = o.priority; next = o.def; }
            if (next == skillDef) return;
            skillDef = next;
            skillInstanceData = null;
            stateMachine = null;
            if (!next) return;
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
                if (machine.customName == next.activationStateMachineName) stateMachine = machine;
            skillInstanceData = next.OnAssigned(this);
            if (next.fullRestockOnAssign) { stock = maxStock; rechargeStopwatch = 0f; }
            else stock = Mathf.Min(stock, maxStock);
        }

        void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }

        public void RunRecharge(float dt)
        {
            // The stopwatch runs whenever stock is short: beginSkillCooldownOnSkillEnd is not
            // consulted here, while the game holds the cooldown until the skill's own state ends
            // when that flag is set.
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            if (rechargeStopwatch < interval) return;
            rechargeStopwatch -= interval;
            stock = Mathf.Min(maxStock, stock + skillDef.GetRechargeStock(this));
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;
        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot slot) => slot == SkillSlot.Primary ? primary : slot == SkillSlot.Secondary ? secondary
            : slot == SkillSlot.Utility ? utility : slot == SkillSlot.Special ? special : null;


    }

    /// Runs one entity state at a time: a pending next state replaces the current one at the next tick.
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public bool destroying { get; private set; }

        void Awake()
        {
            state = new Idle { outer = this };
        }

        void Start()
        {
            if (nextState == null && initialStateType.stateType != null) SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType));
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() { state?.Update(); }

        void OnDestroy()
        {
            destroying = true;
            state?.OnExit();
            state = null;
        }

        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            StateLog.Entered(this, newState);
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState)
        {
            newState.outer = this;
            nextState = newState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType));
        public bool HasPendingState() => nextState != null;
        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>()) if (machine.customName == customName) return machine;
            return null;
        }
        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state).GetMinimumInterruptPriority() <= priority;

        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newState);
            return true;
        }
    }

    public static class EntityStateCatalog
    {
        public static List<Type> stateTypes = new List<Type>();

        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType)) return null;
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }

    /// Stand-in plumbing: what the host sees of the states bodies enter.
    public static class StateLog
    {
        public static event Action<EntityStateMachine, EntityState> onStateEntered;
        internal static void Entered(EntityStateMachine machine, EntityState state) => onStateEntered?.Invoke(machine, state);
    }
}
