/*
 * Lets an AI-driven Adventurer switch combat styles and fire its prayer, running on the server
 * each physics tick. FixedUpdate reads the body's style controller, retunes the two named skill
 * drivers whenever the style changes, and then picks a wanted style from the distance to the
 * current enemy. It switches by pressing the utility skill, one style step per press, with a
 * cooldown between presses. UpdateSpecPrayer works alongside this. It watches the secondary
 * skill's energy, and a sharp drop opens a short window in which the special is used if it is a
 * prayer.
 */
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerAIStyle : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake from the same object; FixedUpdate does nothing while either is missing.
        /// </summary>
        private CharacterMaster master;
        private BaseAI baseAI;
        /// <summary>
        /// Drivers are found by customName, and either can stay null if no driver has that name;
        /// SetDriver skips null drivers.
        /// </summary>
        private AISkillDriver primaryDriver;
        private AISkillDriver specDriver;
        /// <summary>
        /// driversSet and driverStyle let SetDrivers run once at the start and then only when the
        /// controller's style differs from the one the drivers were last tuned for.
        /// </summary>
        private bool driversSet;
        private CombatStyle driverStyle;
        /// <summary>
        /// Earliest fixed time at which the next utility press may happen.
        /// </summary>
        private float nextPressTime;
        /// <summary>
        /// Fixed time until which the special is tried each tick; zero closes the window.
        /// </summary>
        private float prayUntil;
        /// <summary>
        /// Energy read on the previous tick, or -1 when there was no valid reading, so the first
        /// reading can never count as a drop.
        /// </summary>
        private float lastSpecEnergy = -1f;
        /// <summary>
        /// The minimum fall in energy between two ticks that counts as the special attack having
        /// been used.
        /// </summary>
        private const float specEnergyDrop = 10f;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            baseAI = GetComponent<BaseAI>();
            foreach (AISkillDriver driver in GetComponents<AISkillDriver>())
            {
                if (driver.customName == AdventurerAI.primaryDriverName)
                {
                    primaryDriver = driver;
                }
                else if (driver.customName == AdventurerAI.specDriverName)
                {
                    specDriver = driver;
                }
            }
        }

        /// <summary>
        /// Exits early with no body or no style controller, so both the drivers and the prayer
        /// logic wait until the body exists.
        /// </summary>
        private void FixedUpdate()
        {
            if (!NetworkServer.active || !master || !baseAI)
            {
                return;
            }
            CharacterBody body = master.GetBody();
            AdventurerStyleController controller = body ? body.GetComponent<AdventurerStyleController>() : null;
            if (!controller)
            {
                return;
            }
            CombatStyle style = controller.style;
            if (!driversSet || style != driverStyle)
            {
                SetDrivers(style);
            }
            UpdateSpecPrayer(body, controller);
            // With no enemy the current style is kept.
            if (!TryGetEnemyDistance(body, out float distance))
            {
                return;
            }
            CombatStyle wanted = WantedStyle(distance, style);
            if (wanted == style || Time.fixedTime < nextPressTime)
            {
                return;
            }
            GenericSkill utility = body.skillLocator ? body.skillLocator.utility : null;
            // A failed or not-ready press leaves nextPressTime as it was, so the press is tried
            // again on the next tick.
            if (!utility || !(utility.skillDef is SwitchStyleSkillDef) || !utility.ExecuteIfReady())
            {
                return;
            }
            // If one more press lands on the wanted style, the longer hold time keeps the AI from
            // flipping back at once; otherwise a short step lets it press again soon to cycle
            // through the style in between.
            bool reachesTarget = AdventurerStyleController.Next(style) == wanted;
            nextPressTime = Time.fixedTime + (reachesTarget ? AdventurerStaticValues.aiStyleHoldTime : AdventurerStaticValues.aiStyleSwitchStep);
        }

        private void UpdateSpecPrayer(CharacterBody body, AdventurerStyleController controller)
        {
            SkillLocator locator = body.skillLocator;
            GenericSkill secondary = locator ? locator.secondary : null;
            if (!secondary || !(secondary.skillDef is SpecialAttackSkillDef))
            {
                lastSpecEnergy = -1f;
                return;
            }
            float energy = SpecialAttackSkillDef.Energy(secondary);
            // For example, energy going from 60 to 40 is a drop of 20, which exceeds 10 and opens
            // the window, unless the chosen special deals no damage.
            if (lastSpecEnergy >= 0f && energy < lastSpecEnergy - specEnergyDrop && SpecDealsDamage(controller))
            {
                prayUntil = Time.fixedTime + AdventurerStaticValues.aiSpecPrayerWindow;
            }
            lastSpecEnergy = energy;
            if (Time.fixedTime >= prayUntil)
            {
                return;
            }
            GenericSkill special = locator.special;
            bool prayerReady = special && special.skillDef
                && typeof(StylePrayer).IsAssignableFrom(special.skillDef.activationState.stateType);
            // The window closes once a prayer buff is already active, when the special is not a
            // StylePrayer state (waiting would not help), or when the press succeeds; otherwise it
            // is tried again next tick until the window expires.
            if (AdventurerBuffs.GetActivePrayer(body) || !prayerReady || special.ExecuteIfReady())
            {
                prayUntil = 0f;
            }
        }

        /// <summary>
        /// A missing spec counts as damaging; only the ToxicStaffOfTheDeadSpecial state is
        /// excluded, since that state only adds a buff.
        /// </summary>
        private static bool SpecDealsDamage(AdventurerStyleController controller)
        {
            SkillDef spec = controller.ChosenSpec(controller.style);
            return !spec || spec.activationState.stateType != typeof(ToxicStaffOfTheDeadSpecial);
        }

        private bool TryGetEnemyDistance(CharacterBody body, out float distance)
        {
            distance = 0f;
            BaseAI.Target enemy = baseAI.currentEnemy;
            GameObject obj = enemy != null ? enemy.gameObject : null;
            if (!obj)
            {
                return false;
            }
            CharacterBody targetBody = enemy.characterBody;
            // The body's core position is used when the target has one, so distance is measured
            // core to core rather than to a pivot.
            Vector3 targetPosition = targetBody ? targetBody.corePosition : obj.transform.position;
            distance = Vector3.Distance(body.corePosition, targetPosition);
            return true;
        }

        /// <summary>
        /// Uses hysteresis: the band widens the range of the current style so small movements near
        /// a boundary don't toggle styles. For example, with a melee range of 10 and a band of 2, a
        /// melee user stays melee up to 12, while anyone else must close to under 8. Likewise, a
        /// ranged user stays ranged beyond rangedRange minus band, but others need rangedRange plus
        /// band. Distances between the two limits give Magic.
        /// </summary>
        private static CombatStyle WantedStyle(float distance, CombatStyle current)
        {
            float pull = current == CombatStyle.Melee ? AdventurerStaticValues.aiStyleBand : -AdventurerStaticValues.aiStyleBand;
            float meleeLimit = AdventurerStaticValues.aiMeleeRange + pull;
            float rangedLimit = AdventurerStaticValues.aiRangedRange + (current == CombatStyle.Ranged ? -AdventurerStaticValues.aiStyleBand : AdventurerStaticValues.aiStyleBand);
            if (distance < meleeLimit)
            {
                return CombatStyle.Melee;
            }
            if (distance > rangedLimit)
            {
                return CombatStyle.Ranged;
            }
            return CombatStyle.Magic;
        }

        private void SetDrivers(CombatStyle style)
        {
            driversSet = true;
            driverStyle = style;
            bool melee = style == CombatStyle.Melee;
            float range = melee ? AdventurerStaticValues.aiMeleeAttackRange : (style == CombatStyle.Ranged ? AdventurerStaticValues.aiRangedAttackRange : AdventurerStaticValues.aiMagicAttackRange);
            // Melee chases to close in; ranged and magic strafe around the target and need line of
            // sight to select and to fire.
            AISkillDriver.MovementType movement = melee ? AISkillDriver.MovementType.ChaseMoveTarget : AISkillDriver.MovementType.StrafeMovetarget;
            SetDriver(primaryDriver, range, movement, !melee);
            SetDriver(specDriver, range, movement, !melee);
        }

        private static void SetDriver(AISkillDriver driver, float range, AISkillDriver.MovementType movement, bool needsLineOfSight)
        {
            if (!driver)
            {
                return;
            }
            driver.maxDistance = range;
            driver.movementType = movement;
            driver.selectionRequiresTargetLoS = needsLineOfSight;
            driver.activationRequiresTargetLoS = needsLineOfSight;
        }
    }
}
