// Stand-in for the game's content loading and catalogs: content-pack providers (RoR2.ContentManagement)
// are collected and run, and what they hand in fills the catalogs of bodies, masters, survivors, skills,
// families, entity states, buffs, effects, projectiles, network sounds and items. Also the definitions
// those catalogs hold, the language tables and the application's load event. Written from the mod's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public enum AsyncReferenceHandleUnloadType { OnSceneUnload }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs { public readonly ReadableProgress<float> progressReceiver = new ReadableProgress<float>(); }
    public class GetContentPackAsyncArgs { public ContentPack output = new ContentPack(); public readonly ReadableProgress<float> progressReceiver = new ReadableProgress<float>(); }
    public class FinalizeAsyncArgs { public readonly ReadableProgress<float> progressReceiver = new ReadableProgress<float>(); }
    /// <summary>
    /// Report discards the value in this stub. The game's ReadableProgress keeps the last reported
    /// value so it can be read back.
    /// </summary>
    public class ReadableProgress<T> { public void Report(T v) { } }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) => items.AddRange(assets);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray()); dest.masterPrefabs.Add(src.masterPrefabs.ToArray()); dest.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray()); dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.skillFamilies.Add(src.skillFamilies.ToArray()); dest.entityStateTypes.Add(src.entityStateTypes.ToArray()); dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray()); dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray()); dest.itemDefs.Add(src.itemDefs.ToArray());
        }
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> loadedContentPacks = new List<ContentPack>();

        /// Runs every provider (the game's own first), then fills the catalogs and raises the load event.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider> { new BaseGameContent() };
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (IContentPackProvider provider in providers) Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Drain(provider.GenerateContentPackAsync(args));
                args.output.identifier = args.output.identifier ?? provider.identifier;
                loadedContentPacks.Add(args.output);
            }
            foreach (IContentPackProvider provider in providers) Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            Catalogs.Fill(loadedContentPacks);
            RoR2Application.Loaded();
        }

        /// <summary>
        /// Here each routine runs to its end in one call. The stub steps into any enumerator a
        /// routine yields and skips every other yielded value, such as waits. The game instead
        /// spreads content loading over frames.
        /// </summary>
        static void Drain(IEnumerator routine)
        {
            if (routine == null) return;
            while (routine.MoveNext()) if (routine.Current is IEnumerator inner) Drain(inner);
        }
    }
}

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown;
        public BuffIndex buffIndex { get; set; } = BuffIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex { get; set; } = ItemIndex.None;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    internal static class Catalogs
    {
        internal static void Fill(List<ContentPack> packs)
        {
            BodyCatalog.bodyPrefabs = packs.SelectMany(p => p.bodyPrefabs).ToList();
            MasterCatalog.masterPrefabs = packs.SelectMany(p => p.masterPrefabs).ToList();
            SurvivorCatalog.survivorDefs = packs.SelectMany(p => p.survivorDefs).ToList();
            SkillCatalog.skillDefs = packs.SelectMany(p => p.skillDefs).ToList();
            EntityStateCatalog.stateTypes = packs.SelectMany(p => p.entityStateTypes).ToList();
            BuffCatalog.buffDefs = packs.SelectMany(p => p.buffDefs).ToList();
            for (int i = 0; i < BuffCatalog.buffDefs.Count; i++) BuffCatalog.buffDefs[i].buffIndex = (BuffIndex)i;
            EffectCatalog.effectDefs = packs.SelectMany(p => p.effectDefs).ToList();
            ProjectileCatalog.projectilePrefabs = packs.SelectMany(p => p.projectilePrefabs).ToList();
            NetworkSoundEventCatalog.defs = packs.SelectMany(p => p.networkSoundEventDefs).ToList();
            for (int i = 0; i < NetworkSoundEventCatalog.defs.Count; i++) NetworkSoundEventCatalog.defs[i].index = (NetworkSoundEventIndex)i;
            ItemCatalog.itemDefs = packs.SelectMany(p => p.itemDefs).ToList();
            for (int i = 0; i < ItemCatalog.itemDefs.Count; i++) ItemCatalog.itemDefs[i].itemIndex = (ItemIndex)i;
        }
    }

    public static class BodyCatalog
    {
        public static List<GameObject> bodyPrefabs = new List<GameObject>();
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => bodyObject ? FindBodyIndex(bodyObject.name.Replace("(Clone)", "")) : BodyIndex.None;
        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b.name == bodyName);
        public static GameObject GetBodyPrefab(BodyIndex index) => (int)index >= 0 && (int)index < bodyPrefabs.Count ? bodyPrefabs[(int)index] : null;
        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex index) { GameObject body = GetBodyPrefab(index); return body ? body.GetComponents<GenericSkill>() : new GenericSkill[0]; }
    }

    public static class MasterCatalog
    {
        public static List<GameObject> masterPrefabs = new List<GameObject>();
        public static GameObject FindMasterPrefab(string name) => masterPrefabs.FirstOrDefault(m => m.name == name);
    }

    public static class SurvivorCatalog
    {
        public static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => survivorDefs.FirstOrDefault(s => s.bodyPrefab == body);
    }

    public static class SkillCatalog
    {
        public static List<SkillDef> skillDefs = new List<SkillDef>();
    }

    public static class BuffCatalog
    {
        public static List<BuffDef> buffDefs = new List<BuffDef>();
        public static int buffCount => buffDefs.Count;
        public static BuffDef GetBuffDef(BuffIndex index) => (int)index >= 0 && (int)index < buffDefs.Count ? buffDefs[(int)index] : null;
        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)buffDefs.FindIndex(b => b.name == buffName);
    }

    public static class EffectCatalog
    {
        public static List<EffectDef> effectDefs = new List<EffectDef>();
    }

    public static class ProjectileCatalog
    {
        public static List<GameObject> projectilePrefabs = new List<GameObject>();
    }

    public static class NetworkSoundEventCatalog
    {
        public static List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        public static NetworkSoundEventDef GetSoundEventDef(NetworkSoundEventIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }

    public static class ItemCatalog
    {
        public static List<ItemDef> itemDefs = new List<ItemDef>();
        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)itemDefs.FindIndex(i => i.name == itemName);
    }

    public static class RoR2Application
    {
        public static event Action onLoad;
        public static event Action onFixedUpdate;

        internal static void Loaded()
        {
            onLoad?.Invoke();
        }

        internal static void FixedUpdate() => onFixedUpdate?.Invoke();
    }

    /// The language tables: English is the fallback for every token, other languages by name.
    public class Language
    {
        public readonly string name;
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        static readonly Dictionary<string, Language> languages = new Dictionary<string, Language>();
        public static Language english => Get("en");
        public static Language currentLanguage { get; private set; } = english;
        public static event Action onCurrentLanguageChanged;

        Language(string name) { this.name = name; }

        internal static Language Get(string name)
        {
            if (!languages.TryGetValue(name, out Language language)) languages[name] = language = new Language(name);
            return language;
        }

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;
        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out string s) ? s : english != this ? english.GetLocalizedStringByToken(token) : token;
        public static string GetString(string token) => token == null ? "" : currentLanguage.GetLocalizedStringByToken(token);
        public static string GetString(string token, string language) => Get(language).GetLocalizedStringByToken(token);

        /// The game's language switch.
        public static void SetCurrentLanguage(string languageName)
        {
            currentLanguage = Get(languageName);
            onCurrentLanguageChanged?.Invoke();
        }
    }
}
