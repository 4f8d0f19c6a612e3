/*
 * Ice variant of BarrageSpecial: it sets the element and cast sound, reuses that sound for lobby
 * cues, and adds a freeze to the spell's damage type.
 */
using EntityStates;
using RoR2;
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class MagicSpecial : BarrageSpecial
    {
        public const string castSound = "OsrsIceCast";

        public static AdventurerActionCue[] LobbyCues()
        {
            return CastCues(castSound);
        }

        protected override BarrageElement Element => BarrageElement.Ice;
        protected override string CastSound => castSound;

        protected override DamageTypeCombo SpellDamageType()
        {
            DamageTypeCombo combo = base.SpellDamageType();
            // The OR keeps every flag the base type set and adds Freeze2s.
            combo.damageType |= DamageType.Freeze2s;
            return combo;
        }
    }
}
