// Stand-in for the game's character model side: CharacterModel (renderer infos, visibility, item
// displays placed from the rule set on the model's child locator when the body holds items), skins
// (SkinDef applied by ModelSkinController) and the item display rules. Written from the mod's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace RoR2
{
    /// <summary>
    /// Imitates the game's model pieces with simple per-frame logic. Each frame CharacterModel
    /// compares every catalog item its body's inventory holds against its record of shown displays.
    /// It destroys the displays of items no longer held, and for a newly held item it instantiates
    /// each ParentedPrefab rule's prefab (set directly or loaded from its Addressables address)
    /// under the named child-locator transform, with the rule's local pose.
    /// ModelSkinController.ApplySkin ignores out-of-range indices and calls SkinDef.Apply, which
    /// moves each renderer info onto the renderer at the same path under the model, sets its
    /// material and then replaces the model's renderer infos.
    /// </summary>
    public enum VisibilityLevel { Visible }
    public enum ItemDisplayRuleType { ParentedPrefab }

    [Serializable]
    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public AssetReferenceGameObject followerPrefabAddress;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    [Serializable]
    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];

        public DisplayRuleGroup FindDisplayRuleGroup(UnityEngine.Object keyAsset)
        {
            foreach (KeyAssetRuleGroup group in keyAssetRuleGroups) if (group.keyAsset == keyAsset) return group.displayRuleGroup;
            return default;
        }
    }

    public class ItemDisplay : MonoBehaviour { }

    public class LimbMatcher : MonoBehaviour
    {
        public ChildLocator childLocator { get; private set; }
        public void SetChildLocator(ChildLocator locator) => childLocator = locator;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public bool autoPopulateLightInfos = true;
        public VisibilityLevel visibility = VisibilityLevel.Visible;
        public int invisibilityCount;
        public float fade = 1f;
        readonly Dictionary<ItemIndex, List<GameObject>> displays = new Dictionary<ItemIndex, List<GameObject>>();

        /// Shows a parented display for each item the body holds, from the rule set, on the child locator's transforms.
        void Update()
        {
            Inventory inventory = body ? body.inventory : null;
            ChildLocator locator = GetComponent<ChildLocator>();
            if (!inventory || !locator) return;
            foreach (ItemDef item in ItemCatalog.itemDefs)
            {
                bool held = inventory.GetItemCount(item) > 0 && itemDisplayRuleSet;
                if (held == displays.ContainsKey(item.itemIndex)) continue;
                if (!held) { foreach (GameObject o in displays[item.itemIndex]) Destroy(o); displays.Remove(item.itemIndex); continue; }
                var shown = new List<GameObject>();
                foreach (ItemDisplayRule rule in itemDisplayRuleSet.FindDisplayRuleGroup(item).rules ?? new ItemDisplayRule[0])
                {
                    Transform parent = locator.FindChild(rule.childName);
                    GameObject prefab = rule.followerPrefab ? rule.followerPrefab : rule.followerPrefabAddress != null && rule.followerPrefabAddress.RuntimeKeyIsValid()
                        ? Addressables.LoadAssetAsync<GameObject>(rule.followerPrefabAddress.RuntimeKey).WaitForCompletion() : null;
                    if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab || !parent || !prefab) continue;
                    GameObject display = Instantiate(prefab, parent);
                    display.transform.localPosition = rule.localPos;
                    display.transform.localRotation = Quaternion.Euler(rule.localAngles);
                    display.transform.localScale = rule.localScale;
                    LimbMatcher matcher = display.GetComponent<LimbMatcher>();
                    if (matcher) matcher.SetChildLocator(locator);
                    shown.Add(display);
                }
                displays[item.itemIndex] = shown;
            }
        }
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public UnlockableDef unlockableDef;

        /// Applies the skin's renderer infos to a model, by the renderers' paths under the root.
        public void Apply(GameObject modelObject)
        {
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            if (!model || !rootObject) return;
            var infos = new List<CharacterModel.RendererInfo>(rendererInfos);
            for (int i = 0; i < infos.Count; i++)
            {
                CharacterModel.RendererInfo info = infos[i];
                Transform same = info.renderer ? modelObject.transform.Find(PathOf(info.renderer.transform)) : null;
                if (same) info.renderer = same.GetComponent<Renderer>();
                if (info.renderer && info.defaultMaterial) info.renderer.sharedMaterial = info.defaultMaterial;
                infos[i] = info;
            }
            model.baseRendererInfos = infos.ToArray();
        }

        string PathOf(Transform t)
        {
            string path = "";
            for (; t && t != rootObject.transform; t = t.parent) path = path.Length == 0 ? t.name : t.name + "/" + path;
            return path;
        }

        public IEnumerator ApplyAsync(GameObject modelObject, List<AssetReferenceT<Material>> loadedMaterials, List<AssetReferenceT<Mesh>> loadedMeshes, AsyncReferenceHandleUnloadType unloadType)
        {
            // This stub ignores the material, mesh and unload arguments and applies the skin in a
            // single step, unlike the game, which loads the skin's referenced assets
            // asynchronously before applying it.
            Apply(modelObject);
            yield break;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex { get; private set; } = -1;

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
        }
    }
}
