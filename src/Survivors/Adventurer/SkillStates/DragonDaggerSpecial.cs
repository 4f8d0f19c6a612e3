/*
 * Dragon dagger special: a MeleeSpecAttack driven by AdventurerWeapons.dragonDaggerSpec.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class DragonDaggerSpecial : MeleeSpecAttack
    {
        protected override AdventurerMeleeSpecDef Spec => AdventurerWeapons.dragonDaggerSpec;
    }
}
