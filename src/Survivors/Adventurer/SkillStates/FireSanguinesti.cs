/*
 * Primary attack built on PrimaryProjectileAttack, configured by
 * AdventurerWeapons.sanguinestiStaff.
 */
using EntityStates;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireSanguinesti : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.sanguinestiStaff;
    }
}
