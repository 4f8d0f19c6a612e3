/*
 * Barrage special of the Smoke element; its lobby cues are built from its cast sound.
 */
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class SmokeBarrageSpecial : BarrageSpecial
    {
        public static AdventurerActionCue[] LobbyCues() { return CastCues(castSound); }

        public const string castSound = "OsrsSmokeCast";

        protected override BarrageElement Element => BarrageElement.Smoke;
        protected override string CastSound => castSound;
    }
}
