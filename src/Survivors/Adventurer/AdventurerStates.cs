/*
 * Passes the Type of each Adventurer skill state class to the shared Content module from a single
 * static Init method. The two using aliases shorten the Modules and SkillStates namespaces, so
 * every call reads Content.AddEntityState(typeof(...)). Init holds no state and makes one call per
 * listed type, in the order written, so a new skill state needs its own line here before this
 * method passes it along.
 */
using AdventurerModules = OldSchoolRain.Modules;
using AdventurerSkillStates = OldSchoolRain.Survivors.Adventurer.SkillStates;

namespace OldSchoolRain.Survivors.Adventurer
{
    public static class AdventurerStates
    {
        /// <summary>
        /// Nothing is read back from AddEntityState, so this method has an effect only through
        /// those calls. A state class that has no line here is never handed to AddEntityState by
        /// this method.
        /// </summary>
        public static void Init()
        {
            // typeof yields the Type object without creating an instance, so no state constructor
            // runs during Init.
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.SlashCombo));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireArrow));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireBolt));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.WhipAttack));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.MaulAttack));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.ColossalBladeAttack));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireBlowpipe));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireCrossbow));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireChinchompa));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireEarthSurge));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireWaterSurge));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireWindSurge));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireSanguinesti));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.FireTumekensShadow));
            // The general SpecialAttack state is passed along with the melee, ranged and magic
            // special states and each weapon-specific special, one call per type.
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.SpecialAttack));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.MeleeSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.RangedSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.MagicSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.ArmadylGodswordSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.DragonDaggerSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.DarkBowSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.BallistaSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.BloodBarrageSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.ShadowBarrageSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.SmokeBarrageSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.VolatileNightmareStaffSpecial));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.ToxicStaffOfTheDeadSpecial));
            // The style switching, prayer, emote and quick prayer states go through the same call
            // as the attack states.
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.SwitchStyle));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.StylePrayer));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.Emote));
            AdventurerModules.Content.AddEntityState(typeof(AdventurerSkillStates.QuickPrayers));
        }
    }
}
