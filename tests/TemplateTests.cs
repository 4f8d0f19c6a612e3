using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class TemplateTests
    {
        [Fact]
        public void ThePlugInHandsTheAdventurerToTheGame()
        {
            Game.Load();
            GameObject body = BodyCatalog.FindBodyPrefab(Game.Adventurer);
            Assert.NotNull(body);
            Assert.Equal(new[] { "Body", "Weapon", "Aux" }, body.GetComponents<EntityStateMachine>().Select(m => m.customName));
            Assert.Equal(new[] { "Primary", "Secondary", "Utility", "Special", "MeleeWeapon", "MeleeSpec", "RangedWeapon", "RangedSpec", "MagicWeapon", "MagicSpec" },
                body.GetComponents<GenericSkill>().Select(s => s.skillName));
            Assert.Contains(SurvivorCatalog.survivorDefs, s => s.bodyPrefab == body);
            Assert.NotNull(MasterCatalog.FindMasterPrefab("OSRSAdventurerMonsterMaster"));
            Assert.Contains(SkillCatalog.skillDefs, s => s.skillName == "AdventurerQuickPrayers");
        }
    }
}
