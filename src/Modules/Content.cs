/*
 * Collects the mod's content in static lists. The Content helpers create defs and add bodies,
 * masters, projectiles, skills, buffs, effects and sound events to ContentPacks' lists while the
 * mod builds. Initialize registers ContentPacks with the game's ContentManager. When loading runs,
 * LoadStaticContentAsync copies each list into the content pack, and GenerateContentPackAsync
 * copies that pack into the game's output. Anything added after LoadStaticContentAsync has run
 * does not reach the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    // Everything the mod makes is listed here while it is built; ContentPacks hands the lists to the
    // game when the game loads its content.
    internal static class Content
    {
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => ContentPacks.bodyPrefabs.Add(bodyPrefab);
        public static void AddMasterPrefab(GameObject masterPrefab) => ContentPacks.masterPrefabs.Add(masterPrefab);
        public static void AddProjectilePrefab(GameObject projectilePrefab) => ContentPacks.projectilePrefabs.Add(projectilePrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => ContentPacks.survivorDefs.Add(survivorDef);
        public static void AddSkillDef(SkillDef skillDef) => ContentPacks.skillDefs.Add(skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => ContentPacks.skillFamilies.Add(skillFamily);
        public static void AddEntityState(Type entityState) => ContentPacks.entityStates.Add(entityState);

        public static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            // Every "Body" in the prefab's name is removed, so OSRSAdventurerBody gives the cached
            // name OSRSAdventurer.
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            // Each token is the prefix plus a fixed suffix, so prefix P_ gives P_NAME. The
            // language entries must be registered under the same keys.
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// The defaults make a single-stack buff that is not a debuff. The def is listed at once
        /// and returned for the caller to keep.
        /// </summary>
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack = false, bool isDebuff = false)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            ContentPacks.buffDefs.Add(buffDef);
            return buffDef;
        }

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            // Wraps the prefab as it stands, so Asset.LoadEffect adds the effect components before
            // calling this.
            EffectDef effectDef = new EffectDef(effectPrefab);
            ContentPacks.effectDefs.Add(effectDef);
            return effectDef;
        }

        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef soundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            soundEventDef.name = eventName;
            // The def's name and the event it posts are the same string.
            soundEventDef.eventName = eventName;
            ContentPacks.networkSoundEventDefs.Add(soundEventDef);
            return soundEventDef;
        }
    }

    // The mod's content-pack provider: the plug-in registers it, the game runs it.
    internal class ContentPacks : IContentPackProvider
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        /// <summary>
        /// Filled by LoadStaticContentAsync and copied out by GenerateContentPackAsync.
        /// </summary>
        private readonly ContentPack contentPack = new ContentPack();

        /// <summary>
        /// Identifies this provider and its pack to the game using the plug-in's unique id.
        /// </summary>
        public string identifier => OldSchoolRainPlugin.MODUID;

        public void Initialize()
        {
            // This only subscribes. The game asks for providers when it collects them, so this
            // must run before content loading starts.
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            contentPack.bodyPrefabs.Add(bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(survivorDefs.ToArray());
            contentPack.skillDefs.Add(skillDefs.ToArray());
            contentPack.skillFamilies.Add(skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(entityStates.ToArray());
            contentPack.buffDefs.Add(buffDefs.ToArray());
            contentPack.effectDefs.Add(effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(networkSoundEventDefs.ToArray());
            // All the work is synchronous, so progress goes straight to 1 and the iterator ends
            // after one pass.
            args.progressReceiver.Report(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies whatever contentPack holds at this moment, which is empty if the static load
            // step has not run.
            ContentPack.Copy(contentPack, args.output);
            args.progressReceiver.Report(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.progressReceiver.Report(1f);
            yield break;
        }
    }
}
