/*
 * Primary melee attack built on PrimaryMeleeAttack, configured by AdventurerWeapons.elderMaul.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class MaulAttack : PrimaryMeleeAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.elderMaul;
    }
}
