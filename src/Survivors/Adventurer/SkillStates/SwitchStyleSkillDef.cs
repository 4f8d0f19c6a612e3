/*
 * Makes the style-switch button show the icon of the weapon it would switch to, that is, the style
 * after the current one. Without a body or a switch icon, it falls back to the skill's normal
 * icon.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class SwitchStyleSkillDef : SkillDef
    {
        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            CharacterBody body = skillSlot ? skillSlot.characterBody : null;
            if (body)
            {
                CombatStyle target = AdventurerStyleController.Next(AdventurerStyleController.CurrentStyle(body));
                Sprite icon = AdventurerStyleController.PrimaryWeapon(body, target).switchIcon;
                if (icon) return icon;
            }
            return base.GetCurrentIcon(skillSlot);
        }
    }
}
