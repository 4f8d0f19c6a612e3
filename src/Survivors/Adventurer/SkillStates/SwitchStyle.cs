/*
 * Cycles the combat style. The authority picks the next style and sends it to the other peers
 * through serialization. Every peer then applies it to the style controller and plays that style's
 * equip sound, and the state returns to main after a short delay.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class SwitchStyle : BaseSkillState
    {
        public static float duration = 0.2f;
        public CombatStyle targetStyle;

        public override void OnEnter()
        {
            base.OnEnter();
            AdventurerStyleController stance = GetComponent<AdventurerStyleController>();
            // the press is predicted locally, so the owner computes the next style
            if (isAuthority && stance)
            {
                targetStyle = AdventurerStyleController.Next(stance.style);
            }
            if (stance)
            {
                // Runs on every peer; non-authority copies use the target from OnDeserialize.
                // isAuthority is passed through to SetStyle.
                stance.SetStyle(targetStyle, isAuthority);
            }
            Util.PlaySound(EquipSound(targetStyle), gameObject);
        }

        private static string EquipSound(CombatStyle style)
        {
            switch (style)
            {
                case CombatStyle.Ranged: return "OsrsEquipRanged";
                case CombatStyle.Magic: return "OsrsEquipStaff";
                // Melee, and any style not listed, uses the sword sound.
                default: return "OsrsEquipSword";
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, after the fixed duration.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written as an int and cast back on the receiving side.
            writer.Write((int)targetStyle);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            targetStyle = (CombatStyle)reader.ReadInt32();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Any interrupt priority can end the switch.
            return InterruptPriority.Any;
        }
    }
}
