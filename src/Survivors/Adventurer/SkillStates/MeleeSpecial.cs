/*
 * Dragon claws special: a MeleeSpecAttack driven by AdventurerWeapons.dragonClawsSpec.
 */
namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class MeleeSpecial : MeleeSpecAttack
    {
        protected override AdventurerMeleeSpecDef Spec => AdventurerWeapons.dragonClawsSpec;
    }
}
