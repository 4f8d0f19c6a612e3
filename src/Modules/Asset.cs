/*
 * Loads the mod's assets. The asset bundle comes from the folder that holds the plug-in's DLL,
 * crosshairs and projectile prefabs come from the game's legacy resources, and effects come from a
 * bundle. Effects are fitted with the components the game's effect system reads and are registered
 * through Content, so they reach the game only if built before ContentPacks hands its lists over.
 * Load failures are logged and return null.
 */
using System.IO;
using R2API;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    internal static class Asset
    {
        // The bundle lies beside the mod's DLL.
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            // Needs OldSchoolRainPlugin.instance to be set first. Info.Location is the DLL's full
            // path, so its directory joined with bundleName gives the bundle file.
            string path = Path.Combine(Path.GetDirectoryName(OldSchoolRainPlugin.instance.Info.Location), bundleName);
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            if (!bundle) Log.Error("asset bundle nao carregou: " + path);
            return bundle;
        }

        public static GameObject LoadCrosshair(string crosshairName)
        {
            GameObject crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
            if (!crosshair) Log.Warning("crosshair nao encontrado: " + crosshairName);
            return crosshair;
        }

        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform) => LoadEffect(assetBundle, resourceName, "", parentToTransform);

        // An effect from the bundle: registered as an effect that places itself at its reference,
        // plays its sound and ends after a while.
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToTransform)
        {
            // A null bundle and a missing asset both end here in a logged error and a null result,
            // so callers must check what they get back.
            GameObject newEffect = assetBundle ? assetBundle.LoadAsset<GameObject>(resourceName) : null;
            if (!newEffect)
            {
                Log.Error("efeito nao encontrado no bundle: " + resourceName);
                return null;
            }
            // Every spawned copy of the effect destroys itself 12 seconds after it appears.
            newEffect.AddComponent<DestroyOnTimer>().duration = 12f;
            VFXAttributes attributes = newEffect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            EffectComponent effect = newEffect.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = parentToTransform;
            effect.positionAtReferencedTransform = true;
            effect.soundName = soundName;
            Content.CreateAndAddEffectDef(newEffect);
            return newEffect;
        }

        public static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName)
        {
            return PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName);
        }
    }
}
