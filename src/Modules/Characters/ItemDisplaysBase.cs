/*
 * Fills an item display rule set: a subclass override adds groups to a fresh list between
 * ItemDisplays.LazyInit and DisposeWhenDone, then the list becomes keyAssetRuleGroups.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Modules.Characters;

public abstract class ItemDisplaysBase
{
    protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);

    public void SetItemDisplays(ItemDisplayRuleSet itemDisplayRuleSet)
    {
        var itemDisplayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
        ItemDisplays.LazyInit();

        SetItemDisplayRules(itemDisplayRules);
        // Replaces, rather than merges, any groups the set already held.
        itemDisplayRuleSet.keyAssetRuleGroups = itemDisplayRules.ToArray();
        
        ItemDisplays.DisposeWhenDone();
    }
}
