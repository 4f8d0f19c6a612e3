/*
 * Primary melee attack bound to the dragon scimitar weapon def.
 */
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class SlashCombo : PrimaryMeleeAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.dragonScimitar;
    }
}
