/*
 * Extends the character build with a lobby display prefab and a survivor def. InitializeCharacter
 * runs the base body and item display steps first, because the display is named after bodyPrefab
 * and the survivor def points at both prefabs. A display that fails to load is passed on to the
 * survivor def as null.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Modules.Characters
{
    // A character the player can choose: also a lobby display and a survivor def.
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();
            InitializeDisplayPrefab();
            InitializeSurvivor();
        }

        protected virtual void InitializeDisplayPrefab()
        {
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, bodyPrefab, customRendererInfos);
        }

        protected virtual void InitializeSurvivor()
        {
            Content.CreateSurvivor(bodyPrefab, displayPrefab, bodyInfo.bodyColor, survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
        }
    }
}
