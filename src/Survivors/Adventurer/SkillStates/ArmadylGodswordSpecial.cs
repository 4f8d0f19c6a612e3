/*
 * Runs the shared melee special state with the Armadyl godsword spec.
 */
using RoR2;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class ArmadylGodswordSpecial : MeleeSpecAttack
    {
        protected override AdventurerMeleeSpecDef Spec => AdventurerWeapons.armadylGodswordSpec;
    }
}
