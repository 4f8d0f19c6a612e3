// Stand-in for the scepter mod: a plug-in that adds the scepter item to the game and keeps the skills
// other mods register for it; while a body of that name holds the item, the registered skill takes the
// place of the skill it upgrades.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
    [BepInPlugin("com.examplemods.AncientScepter", "AncientScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        void Awake()
        {
            var item = new AncientScepterItem();
            ItemBase<AncientScepterItem>.instance = item;
            ContentManager.collectContentPackProviders += add => add(item);
            RoR2Application.onFixedUpdate += item.UpdateBodies;
        }
    }

    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        public static T instance { get; internal set; }
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>, IContentPackProvider
    {
        public ItemDef itemDef { get; private set; }
        readonly List<(SkillDef replacing, string bodyName, SkillDef target)> skills = new List<(SkillDef, string, SkillDef)>();

        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillDef targetDef)
        {
            if (!replacingDef || !targetDef || skills.Any(s => s.bodyName == targetBodyName && s.target == targetDef)) return false;
            skills.Add((replacingDef, targetBodyName, targetDef));
            return true;
        }

        /// Puts each registered skill in place on the bodies of its name that hold the scepter, and back when they stop.
        internal void UpdateBodies()
        {
            foreach (CharacterBody body in Object.FindObjectsOfType<CharacterBody>())
            {
                bool held = body.inventory && itemDef && body.inventory.GetItemCount(itemDef) > 0;
                foreach ((SkillDef replacing, string bodyName, SkillDef target) in skills)
                {
                    if (body.name != bodyName || !body.skillLocator) continue;
                    foreach (GenericSkill slot in body.skillLocator.allSkills.Where(s => s.baseSkill == target))
                    {
                        bool overridden = slot.skillDef == replacing;
                        if (held && !overridden) slot.SetSkillOverride(this, replacing, GenericSkill.SkillOverridePriority.Upgrade);
                        else if (!held && overridden) slot.UnsetSkillOverride(this, replacing, GenericSkill.SkillOverridePriority.Upgrade);
                    }
                }
            }
        }

        public string identifier => "com.examplemods.AncientScepter";
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = "ITEM_ANCIENT_SCEPTER";
            args.output.itemDefs.Add(new[] { itemDef });
            yield break;
        }
    }
}
