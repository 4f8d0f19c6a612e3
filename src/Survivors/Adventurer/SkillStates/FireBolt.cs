/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.fireSurge.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireBolt : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.fireSurge;
    }
}
