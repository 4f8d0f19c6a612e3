/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.earthSurge.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireEarthSurge : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.earthSurge;
    }
}
