/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.toxicBlowpipe.
 */
using EntityStates;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireBlowpipe : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.toxicBlowpipe;
    }
}
