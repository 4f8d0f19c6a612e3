/*
 * Builds a special-attack energy bar on top of a skill's stock and recharge. Each stock counts as
 * 100 energy, and the recharge stopwatch supplies the fraction of the next one, so a spec costing
 * its marker def's energyCost can spend part of a stock. The slot's name, icon and description
 * follow the body's chosen spec def. SpecialAttack hands control to that def's state on the
 * authority. Rescale keeps partial progress whenever the recharge interval changes.
 */
using RoR2.Projectile;
using RoR2.Skills;
using OldSchoolRain.Survivors.Adventurer.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class SpecialAttack : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // the body's spec def decides the move
            if (!isAuthority) return;
            // Only the authority picks the move. It falls back to MeleeSpecial when there is no
            // spec or the catalog builds no state for it.
            var spec = AdventurerStyleController.SpecFor(characterBody);
            EntityState next = spec ? EntityStateCatalog.InstantiateState(spec.activationState.stateType) : null;
            if (next == null)
            {
                // the catalog has no state for this def: the dragon claws are always a safe outcome
                Log.Warning($"Special Attack: estado da spec nao abriu ({(spec ? spec.skillName : "sem spec")}), usando as Dragon Claws");
                next = new MeleeSpecial();
            }
            outer.SetNextState(next);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    public class SpecialAttackSkillDef : SkillDef
    {
        public const float fullEnergy = 100f;
        /// <summary>
        /// Tolerance for float drift: 49.995 energy still buys a move that costs 50.
        /// </summary>
        const float epsilon = 0.01f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            // Each slot gets its own record of the last recharge interval, which Rescale compares
            // against.
            return new InstanceData();
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            // Rescales before the base update advances the stopwatch at the new interval.
            Rescale(skillSlot);
            base.OnFixedUpdate(skillSlot, deltaTime);
        }

        // Also run by Energy: a read in the tick the cooldowns changed, before this slot's own
        // update, must not set the old stopwatch against the new interval.
        static void Rescale(GenericSkill skillSlot)
        {
            InstanceData instance = skillSlot.skillInstanceData as InstanceData;
            float interval = skillSlot.finalRechargeInterval;
            if (instance != null && interval > 0f)
            {
                // Keeps progress as a fraction: 3 s of an 8 s interval becomes 1.5 s when the
                // interval drops to 4. The first interval seen is only recorded.
                if (instance.lastInterval > 0f && !Mathf.Approximately(interval, instance.lastInterval))
                {
                    skillSlot.rechargeStopwatch *= interval / instance.lastInterval;
                }
                instance.lastInterval = interval;
            }
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            // Needs both the base readiness check and enough energy for the chosen spec's cost.
            return base.IsReady(skillSlot) && Energy(skillSlot) >= Cost(skillSlot) - epsilon;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            // Cost is read before base.OnExecute runs; Spend then sets stock and stopwatch
            // directly from the energy left.
            float cost = Cost(skillSlot);
            base.OnExecute(skillSlot);
            Spend(skillSlot, cost);
        }

        public static float Energy(GenericSkill skillSlot)
        {
            if (!skillSlot) return 0f;
            Rescale(skillSlot);
            // Full stocks count 100 each, plus the charging stock's stopwatch fraction while below
            // max: 1 stock with 3 of 6 s charged gives 150.
            float energy = skillSlot.stock;
            float interval = skillSlot.finalRechargeInterval;
            if (skillSlot.stock < skillSlot.maxStock && interval > 0f)
            {
                energy += Mathf.Clamp01(skillSlot.rechargeStopwatch / interval);
            }
            return energy * fullEnergy;
        }

        public static float Cost(GenericSkill skillSlot)
        {
            var def = skillSlot ? AdventurerStyleController.SpecFor(skillSlot.characterBody) as SpecMarkerSkillDef : null;
            // A body without a marker spec def pays a full bar.
            if (!def) return fullEnergy;
            return def.energyCost;
        }

        // recharge needed to afford the move on the current recovery rate
        public static float TimeToReady(GenericSkill skillSlot)
        {
            float deficit = Cost(skillSlot) - Energy(skillSlot);
            // For example, cost 50, energy 30 and a 10 s interval give 20 / 100 × 10 = 2 s.
            return deficit <= epsilon ? 0f : deficit / fullEnergy * skillSlot.finalRechargeInterval;
        }

        static void Spend(GenericSkill skillSlot, float cost)
        {
            // Rebuilds stock and stopwatch from what is left: 130 minus 50 leaves 80, which is 0
            // stocks with the stopwatch at 0.8 of the interval. Reaching maxStock caps the stock
            // and clears the stopwatch.
            float remaining = Mathf.Max(0f, Energy(skillSlot) - cost);
            int fullBars = Mathf.FloorToInt((remaining + epsilon) / fullEnergy);
            if (fullBars >= skillSlot.maxStock)
            {
                skillSlot.stock = skillSlot.maxStock;
                skillSlot.rechargeStopwatch = 0f;
                return;
            }
            float leftover = Mathf.Max(0f, remaining - fullBars * fullEnergy) / fullEnergy;
            skillSlot.stock = fullBars;
            skillSlot.rechargeStopwatch = leftover * skillSlot.finalRechargeInterval;
        }

        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            SkillDef chosen = ChosenSpec(skillSlot);
            // Falls back to the slot's own icon when there is no chosen spec or the spec has no
            // icon.
            return chosen && chosen.icon ? chosen.icon : base.GetCurrentIcon(skillSlot);
        }

        public override string GetCurrentNameToken(GenericSkill skillSlot)
        {
            SkillDef chosen = ChosenSpec(skillSlot);
            return chosen ? chosen.skillNameToken : base.GetCurrentNameToken(skillSlot);
        }

        public override string GetCurrentDescriptionToken(GenericSkill skillSlot)
        {
            SkillDef chosen = ChosenSpec(skillSlot);
            return chosen ? chosen.skillDescriptionToken : base.GetCurrentDescriptionToken(skillSlot);
        }

        static SkillDef ChosenSpec(GenericSkill skillSlot)
        {
            if (!skillSlot || !skillSlot.characterBody) return null;
            return AdventurerStyleController.SpecFor(skillSlot.characterBody);
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public float lastInterval;
        }
    }

    public class SpecMarkerSkillDef : SkillDef
    {
        public float energyCost;
        public string sequence;
        public float sequenceEnd;
        public AdventurerOsrsModel.Weapon? model;
        public AdventurerActionCue[] cues = new AdventurerActionCue[0];
    }
}
