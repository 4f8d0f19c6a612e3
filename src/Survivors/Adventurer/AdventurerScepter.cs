using BepInEx.Bootstrap;
using RoR2;
using RoR2.Skills;
using System.Runtime.CompilerServices;

namespace OldSchoolRain.Survivors.Adventurer {
    public static class AdventurerScepter {

        /// <summary>
        /// Key looked up in BepInEx's loaded plugins; if it does not match the mod's GUID exactly,
        /// everything here acts as if the mod is absent.
        /// </summary>
        public const string guid = "com.examplemods.AncientScepter";
        private const string itemName = "ITEM_ANCIENT_SCEPTER";
        private static ItemIndex itemIndex = ItemIndex.None;
        private static bool lookupDone;

        public static bool Installed => Chainloader.PluginInfos.ContainsKey(guid);

        // R vira Quick Prayers com o item. Com o mod instalado o registro acontece aqui, na fase de Skill.
        public static void Register(SkillDef quickPrayersSkillDef, string bodyName, SkillDef prayerSkillDef) {
            if (!Installed) return;
            if (RegisterScepterSkill(quickPrayersSkillDef, bodyName, prayerSkillDef)) { Log.Info("Ancient Scepter: R vira " + quickPrayersSkillDef.skillName); return; }
            Log.Warning("Ancient Scepter: o mod recusou o R das Quick-prayers (o R fica a Oracao com o item)");
        }

        // NoInlining: os tipos do mod opcional so sao resolvidos quando este metodo roda, depois de checar Installed.
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static bool RegisterScepterSkill(SkillDef replacingDef, string bodyName, SkillDef targetDef) {
            AncientScepter.AncientScepterItem item = AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance;
            return item != null && item.RegisterScepterSkill(replacingDef, bodyName, targetDef);
        }

        // Barrages x2 com o Ancient Scepter no inventario
        public static bool Has(CharacterBody body) {
            if (!body || !body.inventory || !Installed) return false;
            // The item index is looked up only once, on the first call. A miss is cached as None,
            // so later calls return false without searching again.
            if (!lookupDone) {
                lookupDone = true;
                itemIndex = ItemCatalog.FindItemIndex(itemName);
                if (itemIndex == ItemIndex.None) Log.Warning("Ancient Scepter: item " + itemName + " nao encontrado, Barrages sem o efeito x2");
            }
            return itemIndex != ItemIndex.None && body.inventory.GetItemCountEffective(itemIndex) > 0;
        }

        /// <summary>
        /// Returns 2 while the owner holds at least one scepter and 1 otherwise, including for a
        /// null owner or when the mod is absent.
        /// </summary>
        public static float BarrageMultiplier(CharacterBody owner) => Has(owner) ? AdventurerStaticValues.scepterBarrageMultiplier : 1f;
    }
}
