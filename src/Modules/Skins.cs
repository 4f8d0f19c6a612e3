/*
 * Builds a SkinDef from a name, an icon, the root object, an optional unlockable and a copy of the
 * given renderer infos.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    internal static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            // The name is also used as the name token, so it serves as the key for looking up the
            // displayed skin name.
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            // A copy, so a skin that changes its infos leaves the model's own alone.
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }
    }
}
