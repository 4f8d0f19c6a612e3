/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.magicShortbow.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireArrow : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.magicShortbow;
    }
}
