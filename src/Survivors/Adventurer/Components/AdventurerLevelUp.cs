/*
 * Plays a fireworks effect and sound when a living character with an AdventurerStyleController
 * levels up. Hook subscribes the handler to the global level-up event, and the controller's
 * lastFireworksTime throttles repeats.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public static class AdventurerLevelUp
    {
        public static void Hook()
        {
            GlobalEventManager.onCharacterLevelUp += OnCharacterLevelUp;
        }

        private static void OnCharacterLevelUp(CharacterBody body)
        {
            if (!body || (body.healthComponent && !body.healthComponent.alive)) return;
            AdventurerStyleController style = body.GetComponent<AdventurerStyleController>();
            // Levels gained within levelUpFireworksSeconds of the last show play nothing more.
            if (!style || Time.time - style.lastFireworksTime < AdventurerStaticValues.levelUpFireworksSeconds) return;
            style.lastFireworksTime = Time.time;
            AdventurerSpotanim.PlayOnModel(body.modelLocator ? body.modelLocator.modelTransform : null, "levelup_fireworks", AdventurerStaticValues.levelUpFireworksHeight, 1f);
            Util.PlaySound("OsrsLevelUpFirework", body.gameObject);
        }
    }
}
