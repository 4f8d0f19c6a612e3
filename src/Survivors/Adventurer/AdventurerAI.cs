/*
 * Builds the AI master for a survivor body by making a blank master from the body prefab, tuning
 * how fast its aim turns, adding four skill drivers and then attaching a style component. RoR2's
 * BaseAI tries skill drivers in the order they were added and uses the first whose conditions
 * hold. The order here is therefore the priority: prayer when hurt, then the secondary, then the
 * primary, then plain chasing.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer
{
    public static class AdventurerAI
    {
        /// <summary>
        /// These two strings become the customName of two of the drivers below, so changing one
        /// renames that driver.
        /// </summary>
        public const string primaryDriverName = "Use Primary Attack";
        public const string specDriverName = "Use Secondary Special Attack";
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            // Init relies on this master already carrying a BaseAI, because the result of
            // GetComponent is used without a null check.
            GameObject master = OldSchoolRain.Modules.Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI ai = master.GetComponent<BaseAI>();
            // A short damp time and a high maximum speed make the aim swing quickly onto the
            // target.
            ai.aimVectorDampTime = 0.1f;
            ai.aimVectorMaxSpeed = 360f;

            AISkillDriver prayerDriver = master.AddComponent<AISkillDriver>();
            prayerDriver.customName = "Use Special Prayer";
            prayerDriver.skillSlot = SkillSlot.Special;
            prayerDriver.requireSkillReady = true;
            // This driver only qualifies at half health or less. At 40 of 100 HP the fraction is
            // 0.4 and it passes; at 60 of 100 it is skipped and the lower drivers are tried.
            prayerDriver.maxUserHealthFraction = 0.5f;
            prayerDriver.minDistance = 0f;
            prayerDriver.maxDistance = float.PositiveInfinity;
            prayerDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            prayerDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            prayerDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            prayerDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver specialSkillDriver = master.AddComponent<AISkillDriver>();
            specialSkillDriver.customName = specDriverName;
            specialSkillDriver.skillSlot = SkillSlot.Secondary;
            specialSkillDriver.requireSkillReady = true;
            specialSkillDriver.minDistance = 0f;
            specialSkillDriver.maxDistance = AdventurerStaticValues.aiMeleeAttackRange;
            specialSkillDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            // Presses only once aim on the target is confirmed and the enemy is within the melee
            // range from AdventurerStaticValues.
            specialSkillDriver.activationRequiresAimConfirmation = true;
            specialSkillDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            specialSkillDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            specialSkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver primarySkillDriver = master.AddComponent<AISkillDriver>();
            primarySkillDriver.customName = primaryDriverName;
            primarySkillDriver.skillSlot = SkillSlot.Primary;
            // It does not wait for the skill to be ready, so within melee range it keeps holding
            // the primary whenever neither driver above applies.
            primarySkillDriver.requireSkillReady = false;
            primarySkillDriver.minDistance = 0f;
            primarySkillDriver.maxDistance = AdventurerStaticValues.aiMeleeAttackRange;
            primarySkillDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primarySkillDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            primarySkillDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            primarySkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver chaseNone = master.AddComponent<AISkillDriver>();
            chaseNone.customName = "Chase";
            chaseNone.skillSlot = SkillSlot.None;
            chaseNone.requireSkillReady = false;
            chaseNone.minDistance = 0f;
            // With no skill slot and unlimited range, this driver matches whenever the ones above
            // do not, so it is the fallback that moves toward the current enemy.
            chaseNone.maxDistance = float.PositiveInfinity;
            chaseNone.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseNone.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseNone.aimType = AISkillDriver.AimType.AtMoveTarget;
            chaseNone.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            master.AddComponent<Components.AdventurerAIStyle>();
        }
    }
}
