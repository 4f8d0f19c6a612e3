/*
 * The melee primary attack, which supplies the abyssal whip as its weapon definition.
 */
using EntityStates;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class WhipAttack : PrimaryMeleeAttack
    {
        protected override AdventurerWeaponDef Weapon
        {
            get { return AdventurerWeapons.abyssalWhip; }
        }
    }
}
