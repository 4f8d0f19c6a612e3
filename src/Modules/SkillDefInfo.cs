/*
 * Collects the settings for one skill definition in a single object, with field defaults for
 * stock, restocking, sprint and combat behaviour. The parameterised constructor fills the name
 * tokens, icon, state and state machine, then overrides several defaults: interrupt priority
 * becomes Any, the recharge interval zero, and required and consumed stock zero.
 */
using System;
using UnityEngine;
using EntityStates;
using RoR2.Skills;

namespace OldSchoolRain.Modules
{
    // allows you to keep all the information for a skilldef in one place rather than it being split into many lists
    internal class SkillDefInfo
    {
        public string skillName;

        public string skillNameToken;

        public string skillDescriptionToken;

        /// <summary>
        /// Starts as an empty array rather than null, and only the agile constructor path replaces
        /// it.
        /// </summary>
        public string[] keywordTokens = Array.Empty<string>();

        public Sprite skillIcon;

        public SerializableEntityStateType activationState;

        public string activationStateMachineName;

        public int baseMaxStock = 1;

        public int rechargeStock = 1;

        public int requiredStock = 1;

        public int stockToConsume = 1;

        public bool fullRestockOnAssign = true;

        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;

        public bool resetCooldownTimerOnUse;

        public bool dontAllowPastMaxStocks;

        public bool beginSkillCooldownOnSkillEnd;

        public bool mustKeyPress;

        public bool canceledFromSprinting;

        public bool forceSprintDuringState;

        public bool isCombatSkill = true;

        public bool cancelSprintingOnActivation = true;

        public SkillDefInfo()
        {

        }

        // combat skills by default cancel sprinting when used
        // and are not agile
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName = "Weapon", bool agile = false)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // Agile true leaves sprint cancelling off; agile false turns it on.
            this.cancelSprintingOnActivation = !agile;

            if (agile)
            {
                // Agile skills get exactly one keyword token, and other skills keep the empty
                // default.
                this.keywordTokens = new string[] { "KEYWORD_AGILE" };
            }

            this.interruptPriority = InterruptPriority.Any;

            this.isCombatSkill = true;

            this.baseRechargeInterval = 0f;

            // Both zero here, overriding the field defaults of 1, so a skill built this way
            // neither needs nor spends stock.
            this.requiredStock = 0;
            this.stockToConsume = 0;
        }
    }
}
