/*
 * Primary attack built on PrimaryProjectileAttack, configured by
 * AdventurerWeapons.armadylCrossbow.
 */
using EntityStates;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireCrossbow : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.armadylCrossbow;
    }
}
