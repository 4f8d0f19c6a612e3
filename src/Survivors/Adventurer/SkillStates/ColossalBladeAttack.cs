using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Primária melee com a colossal blade.
    public class ColossalBladeAttack : PrimaryMeleeAttack
    {
        /// <summary>
        /// Only points at the def; timing, hitbox and sounds come from colossalBlade.
        /// </summary>
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.colossalBlade;
    }
}
