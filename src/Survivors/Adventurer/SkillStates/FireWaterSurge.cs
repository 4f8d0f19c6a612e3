/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.waterSurge.
 */
using EntityStates;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireWaterSurge : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.waterSurge;
    }
}
