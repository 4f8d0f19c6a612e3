// [tokens]: the skill and passive texts state the values the game code uses, in English and pt-BR; the
// Venator Bow spec's lobby cues.
using System.Linq;
using RoR2;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class TokensTests
    {
        [Theory]
        [InlineData("en", "855% damage", "+25 armor</style>", "heal</style> you for 50% of the damage dealt (up to 10% of max health)",
            "Heals</style> you for 25% of the damage dealt (up to 20% of max health)")]
        [InlineData("pt-BR", "855% de dano", "+25 armadura</style>", "curar</style> 50% do dano causado (ate 10% da vida maxima)",
            "Cura</style> 25% do dano causado (ate 20% da vida maxima)")]
        public void TheTextsStateTheValuesTheGameCodeUses(string language, string chinchompa, string passive, string sanguinesti, string bloodBarrage)
        {
            Game.Load();
            RoR2.Language.SetCurrentLanguage(language);
            // The finally block resets the language to "en" even when an assertion throws, so
            // later tests reading strings still see English.
            try
            {
                Assert.Contains(chinchompa, RoR2.Language.GetString("GARMEVIO_ADVENTURER_PRIMARY_CHINCHOMPA_DESCRIPTION"));
                // The passive value is matched together with its surrounding style tags, so it
                // must follow the "Melee" label directly.
                Assert.Contains("Melee</style>: <style=cIsUtility>" + passive, RoR2.Language.GetString("GARMEVIO_ADVENTURER_PASSIVE_DESCRIPTION"));
                Assert.Contains(sanguinesti, RoR2.Language.GetString("GARMEVIO_ADVENTURER_PRIMARY_SANGUINESTI_DESCRIPTION"));
                Assert.Contains(bloodBarrage, RoR2.Language.GetString("GARMEVIO_ADVENTURER_SPEC_BLOOD_BARRAGE_DESCRIPTION"));
            }
            finally { RoR2.Language.SetCurrentLanguage("en"); }
        }

        [Fact]
        public void TheVenatorBowSpecsLobbyCuesHoldItsTwoShotSounds()
        {
            Game.Load();
            // Single fails the test if the body has no GenericSkill named "RangedSpec" or has more
            // than one.
            GenericSkill row = BodyCatalog.FindBodyPrefab(Game.Adventurer).GetComponents<GenericSkill>().Single(s => s.skillName == "RangedSpec");
            // The cast throws if the Venator Bow variant's skill def is not a SpecMarkerSkillDef.
            var venator = (SpecMarkerSkillDef)row.skillFamily.variants.Single(v => v.skillDef.skillName == "AdventurerSpecVenatorBow").skillDef;
            // Assert.Equal compares the sequences element by element, so there must be exactly two
            // cues, fire 1 then fire 2.
            Assert.Equal(new[] { "OsrsVenatorFire1", "OsrsVenatorFire2" }, venator.cues.Select(c => c.sound));
            Assert.All(venator.cues, c => Assert.Null(c.spotanim));
            // Only the first two cue times are compared, and they must strictly increase.
            Assert.True(venator.cues[0].time < venator.cues[1].time);
        }
    }
}
