using OldSchoolRain.Modules.Characters;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

using static RoR2.ItemDisplayRuleSet;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // Os itens do Commando sobre o corpo do Adventurer. Com o modelo OSRS, cada regra do Commando pode ter um ajuste
    // por item (offset e escala, ou osso e posicao novos). Sem o modelo OSRS, os ossos do Commando que o modelo
    // nao tem vao para o osso mais proximo (templateFallback).
    public class AdventurerItemDisplays : ItemDisplaysBase {

        /// <summary>
        /// Copies only the ParentedPrefab rules from the Commando's rule set. If that set cannot be
        /// read, the list is left empty and no item shows on the body.
        /// </summary>
        protected override void SetItemDisplayRules(List<KeyAssetRuleGroup> itemDisplayRules) {
            ItemDisplayRuleSet commando = null;
            try {
                GameObject commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
                ModelLocator modelLocator = commandoBody ? commandoBody.GetComponent<ModelLocator>() : null;
                CharacterModel commandoModel = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
                commando = commandoModel ? commandoModel.itemDisplayRuleSet : null;
            } catch (Exception e) { Log.Error("erro lendo os itens do CommandoBody: " + e); }
            if (!commando || commando.keyAssetRuleGroups == null) {
                Log.Warning("regras de itens do CommandoBody nao encontradas: os itens nao aparecem no corpo");
                return;
            }
            bool skeleton = AdventurerOsrsModel.HasData;
            int adjusted = 0;
            foreach (KeyAssetRuleGroup group in commando.keyAssetRuleGroups) {
                // Groups with no key asset or a null rules array are skipped.
                if (!group.keyAsset || group.displayRuleGroup.rules == null) continue;
                List<ItemDisplayRule> rules = new List<ItemDisplayRule>();
                foreach (ItemDisplayRule sourceRule in group.displayRuleGroup.rules) {
                    if (sourceRule.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;
                    // ItemDisplayRule is a struct, so editing rule changes only this copy and
                    // never the Commando's own rules.
                    ItemDisplayRule rule = sourceRule;
                    // os ossos do Commando (Stomach, GunR...) nao existem no modelo do template e o item vira
                    // pontinho na origem. Nesse caso, osso mais proximo que o modelo tem
                    if (!skeleton && rule.childName != null && templateFallback.TryGetValue(rule.childName, out string alt)) rule.childName = alt;
                    // The key is the item name plus the rule's index among the kept ParentedPrefab
                    // rules. The second kept rule of CritDamage is "CritDamage/1", so skipped rule
                    // types shift the indexes.
                    string key = group.keyAsset.name + "/" + rules.Count;
                    // ajustes so com o modelo OSRS, e so quando a regra ainda aponta para o osso medido
                    if (skeleton && fits.TryGetValue(key, out Fit fit) && fit.child == rule.childName) {
                        // The offset is added to the position and the scale multiplies it. Hoof/0
                        // grows by 1.4167.
                        rule.localPos += fit.offset; rule.localScale *= fit.scale; adjusted++;
                    } else if (skeleton && places.TryGetValue(key, out Place place) && place.from == rule.childName) {
                        rule.childName = place.child; rule.localPos = place.pos; rule.localAngles = place.angles; rule.localScale = Vector3.one * place.scale; adjusted++;
                    }
                    rules.Add(rule);
                }
                // Items that have no ParentedPrefab rule left get no entry at all.
                if (rules.Count == 0) continue;
                itemDisplayRules.Add(new KeyAssetRuleGroup() { keyAsset = group.keyAsset, displayRuleGroup = new DisplayRuleGroup() { rules = rules.ToArray() } });
            }
            Log.Info("itens no corpo: " + itemDisplayRules.Count + " itens copiados do CommandoBody" + (skeleton ? " (ossos do OSRS, " + adjusted + " de " + (fits.Count + places.Count) + " ajustes)" : " (ossos do modelo do template)"));
        }

        private const string sourceBody = "CommandoBody";

        // os ossos do Commando nao existem no modelo do template: onde esse osso fica no Adventurer
        private static readonly Dictionary<string, string> templateFallback = new Dictionary<string, string>() {
            { "Stomach", "Chest" }, { "GunR", "HandR" }, { "Finger42R", "HandR" }, { "Finger22R", "HandR" }, { "GunL", "HandL" },
        };

        // child: osso da regra do Commando onde o ajuste vale; soma o offset e multiplica a escala
        private struct Fit {
            public string child; public Vector3 offset; public float scale;
            public Fit(string child, float x, float y, float z, float scale = 1f) { this.child = child; offset = new Vector3(x, y, z); this.scale = scale; }
        }

        // troca o osso e a posicao do item (from: osso da regra do Commando)
        private struct Place {
            public string from, child;
            public Vector3 pos, angles;
            public float scale;
            public Place(string from, string child, Vector3 pos, Vector3 angles, float scale) { this.from = from; this.child = child; this.pos = pos; this.angles = angles; this.scale = scale; }
        }

        // Medidos no jogo (script dos itens do Adventurer): ajuste = posicao em espaco do pai do item
        private static readonly Dictionary<string, Fit> fits = new Dictionary<string, Fit>() {
            { "AutoCastEquipment/0", new Fit("Stomach", 0.0396f, -0.0104f, 0.0061f) },
            { "Hoof/0", new Fit("CalfR", -0.0044f, 0.0153f, -0.0246f, 1.4167f) },
            { "MonstersOnShrineUse/0", new Fit("ThighL", 0.0143f, 0f, 0.0264f) },
            { "EliteCollectiveEquipment/2", new Fit("Head", -0.0031f, 0.0342f, -0.1015f) },
            { "Missile/0", new Fit("Chest", -0.0177f, 0.0031f, -0.024f) },
            { "HealWhileSafe/0", new Fit("Chest", 0.0456f, 0.0064f, -0.0482f) },
            { "GroundEnemies/0", new Fit("Chest", -0.0101f, 0.0038f, -0.0433f) },
            { "FireRing/0", new Fit("Finger42R", 0.0173f, -0.0042f, -0.032f) },
            { "TPHealingNova/0", new Fit("Chest", -0.0105f, 0.0024f, -0.0431f) },
            { "ParentEgg/0", new Fit("Chest", 0.0027f, 0.0156f, -0.0804f) },
            { "StickyBomb/0", new Fit("ThighL", 0.04f, 0f, -0.0001f) },
            { "EliteEarthEquipment/0", new Fit("Head", -0.0216f, -0.0146f, -0.0058f) },
            { "Incubator/0", new Fit("LowerArmR", 0.0217f, 0.0001f, -0.0336f) },
            { "DelayedDamage/0", new Fit("Chest", 0.0003f, 0.0048f, -0.0364f) },
            { "HealAndRevive/0", new Fit("CalfL", 0.0001f, -0.004f, 0.0699f) },
            { "KnockBackHitEnemies/0", new Fit("Chest", 0.0003f, 0.003f, -0.0231f) },
            { "IceRing/0", new Fit("Finger22R", -0.005f, 0.0108f, -0.0187f) },
            { "IncreasePrimaryDamage/0", new Fit("UpperArmR", 0.0314f, 0.0116f, 0.0329f) },
            { "BossDamageBonus/0", new Fit("ThighR", -0.0486f, 0f, 0.0116f) },
            { "ArmorPlate/0", new Fit("CalfR", 0.0594f, 0.0082f, -0.1697f) },
            { "FragileDamageBonus/0", new Fit("HandL", -0.004f, -0.0007f, 0.0019f, 1.2f) },
            { "OnLevelUpFreeUnlock/0", new Fit("Chest", 0.0024f, 0.003f, -0.023f) },
            { "CooldownOnCrit/0", new Fit("Chest", 0.0009f, -0.0026f, 0.0198f) },
            { "GainArmor/0", new Fit("CalfL", -0.14f, -0.0013f, -0.001f) },
            { "JumpDamageStrike/0", new Fit("FootL", 0.0308f, -0.135f, -0.0225f) },
            { "JumpDamageStrike/1", new Fit("FootR", -0.0308f, -0.135f, -0.0225f) },
            { "TreasureCache/0", new Fit("ThighL", -0.0335f, 0.0042f, -0.0095f) },
            { "RandomEquipmentTrigger/0", new Fit("Pelvis", 0.0261f, 0.0066f, -0.004f) },
            { "StunAndPierce/0", new Fit("LowerArmR", 0.0058f, 0.0002f, -0.0328f) },
            { "IncreaseHealing/0", new Fit("Head", -0.0443f, -0.0159f, -0.0021f) },
            { "IncreaseHealing/1", new Fit("Head", 0.044f, -0.0135f, 0.0062f) },
            { "ElementalRingVoid/0", new Fit("Finger42R", 0.0156f, -0.0014f, -0.0337f) },
            { "RepeatHeal/0", new Fit("Chest", 0.0026f, 0.0093f, -0.0214f) },
            { "CritDamage/0", new Fit("GunL", -0.0353f, 0.0141f, -0.1034f) },
            { "CritDamage/1", new Fit("GunR", 0.0353f, 0.0141f, -0.1034f) },
            { "StunChanceOnHit/0", new Fit("CalfL", -0.098f, -0.0021f, 0.0196f) },
            { "SprintOutOfCombat/0", new Fit("ThighL", -0.0265f, 0.0046f, 0.006f) },
            { "HealingPotion/0", new Fit("Pelvis", 0.026f, -0.0053f, -0.01f) },
            { "WyrmOnHit/0", new Fit("Chest", -0.0115f, 0.0018f, -0.0191f) },
            { "Parry/0", new Fit("GunR", 0.0446f, -0.053f, -0.1153f) },
        };

        /// <summary>
        /// Mirror pair: the x signs flip and the Y angles are 285 and 75, so each magazine faces
        /// outward on its own side.
        /// </summary>
        private static readonly Dictionary<string, Place> places = new Dictionary<string, Place>() {
            // os backup magazines ficam no Pelvis, um de cada lado
            { "SecondarySkillMagazine/0", new Place("GunL", "Pelvis", new Vector3(-0.074f, -0.0083f, -0.184f), new Vector3(0f, 285f, 180f), 0.045f) },
            { "SecondarySkillMagazine/1", new Place("GunR", "Pelvis", new Vector3(0.0744f, -0.0083f, -0.1889f), new Vector3(0f, 75f, 180f), 0.045f) },
        };
    }
}
