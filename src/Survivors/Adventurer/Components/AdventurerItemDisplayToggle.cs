using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Tira os item displays do modelo quando desligados na config; com a medicao ligada,
    // anexa a sonda de encaixe antes disso.
    public class AdventurerItemDisplayToggle : MonoBehaviour
    {
        void Awake()
        {
            CharacterModel characterModel = GetComponent<CharacterModel>();
            if (!characterModel) return;
            // The probe gets the rule set before it might be removed, so measuring works even with
            // displays off.
            if (AdventurerConfig.MeasureItems && characterModel.itemDisplayRuleSet) gameObject.AddComponent<AdventurerItemFitProbe>().rules = characterModel.itemDisplayRuleSet;
            // With no rule set the model shows no item displays.
            if (!AdventurerConfig.ItemDisplays) characterModel.itemDisplayRuleSet = null;
        }
    }
}
