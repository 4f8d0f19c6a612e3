/*
 * Marks a skill that exposes an AdventurerWeaponDef through a read-only weapon property.
 */
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer
{
    public interface IAdventurerWeaponSkill
    {
        AdventurerWeaponDef weapon { get; }
    }
}
