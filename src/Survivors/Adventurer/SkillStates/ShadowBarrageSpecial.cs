/*
 * Barrage special of the Shadow element; its lobby cues are built from its cast sound.
 */
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class ShadowBarrageSpecial : BarrageSpecial
    {
        public static AdventurerActionCue[] LobbyCues() { return CastCues(castSound); }

        public const string castSound = "OsrsShadowCast";

        protected override BarrageElement Element => BarrageElement.Shadow;
        protected override string CastSound => castSound;
    }
}
