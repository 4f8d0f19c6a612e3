/*
 * Primary attack built on PrimaryProjectileAttack, configured by AdventurerWeapons.tumekensShadow.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireTumekensShadow : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.tumekensShadow;
    }
}
