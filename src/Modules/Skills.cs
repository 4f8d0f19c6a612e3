/*
 * Builds the skill setup of a body prefab: it clears the prefab's GenericSkill rows, adds one row
 * per slot with a new empty SkillFamily, appends SkillDefs to those families as variants, and
 * creates SkillDefs from a SkillDefInfo. A slot's family must exist, through
 * CreateGenericSkillWithSkillFamily, before the Add*Skills helper for that slot reads it from the
 * SkillLocator. Every new family and def is passed to Content as it is made.
 */
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    internal static class Skills
    {
        #region genericskills
        public static void ClearGenericSkills(GameObject targetPrefab)
        {
            // GetComponents returns an array, so destroying inside the loop skips nothing.
            // DestroyImmediate removes the rows at once, so rows added right after are the only
            // ones left, but SkillLocator slots keep pointing at destroyed rows until they are set
            // again.
            foreach (GenericSkill skill in targetPrefab.GetComponents<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }
        }

        // One of the four slots: the skill and its family are named after the body and the slot.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            // The prefab must carry a SkillLocator, because each case below writes the new row
            // into one of its slots.
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    // The flag is inverted here: hidden false becomes loadoutRow true, so
                    // hideInLoadoutSelect ends up false and the slot shows in the loadout.
                    return skillLocator.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary", !hidden);
                case SkillSlot.Secondary:
                    return skillLocator.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary", !hidden);
                case SkillSlot.Utility:
                    return skillLocator.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility", !hidden);
                case SkillSlot.Special:
                    return skillLocator.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special", !hidden);
                default:
                    // An unknown slot adds no component and leaves the locator as it was, so
                    // callers get null.
                    Log.Error("slot de skill invalido: " + skillSlot);
                    return null;
            }
        }

        // A skill row found by its name (skillName), with a family of its own. A loadout row shows
        // in the loadout; any other is hidden there.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName, bool loadoutRow = false)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInLoadoutSelect = !loadoutRow;

            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            // With a prefab named MyBody and familyName "Primary", the family is named
            // MyBodyPrimaryFamily.
            newFamily.name = targetPrefab.name + familyName + "Family";
            // The family starts with zero variants so that AddSkillsToFamily can grow the array
            // from length 0.
            newFamily.variants = new SkillFamily.Variant[0];
            skill._skillFamily = newFamily;

            Content.AddSkillFamily(newFamily);
            return skill;
        }
        #endregion

        #region skillfamilies
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // Each def grows the array by one, so variants keep the call order. No defs leaves the
            // family unchanged, and a repeated def is added twice. For example, one existing
            // variant plus two defs gives length 3, with the new ones at indexes 1 and 2.
            foreach (SkillDef skillDef in skillDefs)
            {
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
                {
                    skillDef = skillDef,
                    viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
                };
            }
        }

        /// <summary>
        /// Each of these reads the slot's row from the SkillLocator, so that slot must have been
        /// created first.
        /// </summary>
        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        #endregion

        #region skilldefs
        /// <summary>
        /// Gives a plain SkillDef. Use the generic overload for a subclass.
        /// </summary>
        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        // Every field of the info goes onto the new def, which is registered with the content.
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            // The instance is created as T, so fields belonging only to the subclass keep their
            // defaults; only the SkillDef fields below are copied.
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            // The asset name and the skill name are both set from skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // The def is registered before it is returned, so a caller that only adds it to a
            // family does not need to register it again.
            Content.AddSkillDef(skillDef);

            return skillDef;
        }
        #endregion
    }
}
