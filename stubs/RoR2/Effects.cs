// Stand-in for the game's effects and networked sounds: EffectManager spawns effect prefabs (and keeps
// a record of each spawn by name), EffectComponent plays its sound and follows its reference,
// DestroyOnTimer ends them; NetworkSoundEventDef posts its event. Written from the mod's calls.
using System;
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class LoopSoundDef : ScriptableObject { }
}

namespace RoR2
{
    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index { get; set; } = NetworkSoundEventIndex.Invalid;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public uint genericUInt;
        GameObject reference;

        public void SetNetworkedObjectReference(GameObject networkedObject) => reference = networkedObject;
        public void SetHurtBoxReference(HurtBox hurtBox) => reference = hurtBox ? hurtBox.gameObject : null;
        public GameObject ResolveHurtBoxReference() => reference;
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public static class EffectManager
    {
        /// Stand-in plumbing: every effect spawned, by prefab name, for the host to read.
        public static readonly List<(string name, EffectData data)> spawned = new List<(string, EffectData)>();

        /// <summary>
        /// transmit is ignored here, so the effect is only spawned locally; in the game, an effect
        /// transmitted from the server is also sent to every client.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            spawned.Add((effectPrefab.name, effectData));
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component) component.effectData = effectData.Clone();
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            if (effectPrefab) SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal) }, transmit);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = children ? children.FindChild(muzzleName) : null;
            Transform at = muzzle ? muzzle : obj.transform;
            SpawnEffect(effectPrefab, new EffectData { origin = at.position, rotation = at.rotation }, transmit);
        }

        /// <summary>
        /// Both soundPosition and transmit are ignored: the event is posted with no game object,
        /// whereas the game plays the sound at that position and can send it to clients.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            NetworkSoundEventDef def = NetworkSoundEventCatalog.GetSoundEventDef(soundEventIndex);
            if (def) AkSoundEngine.PostEvent(def.eventName, null);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public string soundName;
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;

        void Start()
        {
            if (effectData == null) return;
            if (applyScale) transform.localScale = Vector3.one * effectData.scale;
            GameObject reference = effectData.ResolveHurtBoxReference();
            if (reference && positionAtReferencedTransform) transform.position = reference.transform.position;
            if (reference && parentToReferencedTransform) transform.SetParent(reference.transform, true);
            Util.PlaySound(soundName, gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age > duration) Destroy(gameObject);
        }

        void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    /// <summary>
    /// An empty body: the game's ShakeEmitter shakes nearby cameras, but this one does nothing.
    /// </summary>
    public class ShakeEmitter : MonoBehaviour
    {
    }

    public static class SettingsConVars
    {
        public class BoolConVar { public bool value = true; }
        public static readonly BoolConVar enableDamageNumbers = new BoolConVar();
    }
}
