// Stand-in for R2API, the modding library the mod builds on: PrefabAPI clones prefabs outside the scene,
// RecalculateStatsAPI's stat event feeds the body's RecalculateStats, LanguageAPI writes tokens into the
// game's language tables. Written from the mod's calls.
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// A copy of the prefab that is itself a prefab: parked outside the scene, named as asked.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.Instantiate(g, Engine.Holder);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float moveSpeedMultAdd, moveSpeedReductionMultAdd, damageMultAdd, critAdd, armorAdd;
            public readonly SkillCooldownArgs allSkills = new SkillCooldownArgs();
        }

        public class SkillCooldownArgs
        {
            public float cooldownMultiplier = 1f;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.english.SetStringByToken(key, value);
        public static void Add(string key, string value, string language) => RoR2.Language.Get(language).SetStringByToken(key, value);
    }
}
