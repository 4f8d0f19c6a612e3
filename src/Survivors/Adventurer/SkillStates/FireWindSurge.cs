/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.windSurge.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireWindSurge : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.windSurge;
    }
}
