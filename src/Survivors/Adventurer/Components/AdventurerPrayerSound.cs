using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Plays the prayer-off sound once a prayer the body was holding is gone.
    public class AdventurerPrayerSound : MonoBehaviour
    {
        private CharacterBody characterBody;
        /// <summary>
        /// Prayer seen last frame; the sound plays on the frame it turns into none.
        /// </summary>
        private BuffDef lastPrayer;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
        }

        private void Update()
        {
            BuffDef prayer = AdventurerBuffs.GetActivePrayer(characterBody);

            if (!prayer && lastPrayer)
            {
                // Switching directly from one prayer to another does not play it.
                Util.PlaySound("OsrsPrayerOff", gameObject);
            }

            lastPrayer = prayer;
        }
    }
}
