/*
 * A base for characters built from an asset bundle. The self-referencing generic parameter gives
 * each concrete subclass its own static instance. Initialize stores that instance and loads the
 * bundle, then InitializeCharacter builds the body prefab and the item display rule set in that
 * order, because the rule set is hung on the character model that the body step creates. The state
 * machine, skill, skin and master steps are abstract and are not called from this class.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Modules.Characters
{
    // A character built from a bundle: the body prefab with its model, its item displays, then the
    // steps each character fills in (state machines, skills, skins, master).
    public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
    {
        /// <summary>
        /// One per concrete T. Set by Initialize and null until it runs.
        /// </summary>
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public virtual void Initialize()
        {
            instance = this as T;
            // A missing bundle leaves this null. The model load then logs an error and returns
            // null.
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            InitializeCharacterBodyPrefab();
            InitializeItemDisplays();
        }

        protected virtual void InitializeCharacterBodyPrefab()
        {
            // The model must be loaded first. CreateBodyPrefab moves it into the body, and
            // SetupCharacterModel finds it again through the body's ModelLocator.
            characterModelObject = Prefabs.LoadCharacterModel(assetBundle, modelPrefabName);
            bodyPrefab = Prefabs.CreateBodyPrefab(characterModelObject, bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        public virtual void InitializeItemDisplays()
        {
            // A fresh rule set named "idrs" plus bodyName is always attached. It stays empty when
            // itemDisplays is null.
            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.name = "idrs" + bodyName;
            prefabCharacterModel.itemDisplayRuleSet = itemDisplayRuleSet;
            if (itemDisplays != null) itemDisplays.SetItemDisplays(itemDisplayRuleSet);
        }
    }

    // What a body prefab is given: names, look and base stats.
    public class BodyInfo
    {
        public string bodyName = "";
        public string bodyNameToken = "";
        public string subtitleNameToken = "";
        /// <summary>
        /// Name prefix of the game body cloned as a template. Prefabs appends "Body", so "Commando"
        /// loads CommandoBody.
        /// </summary>
        public string bodyNameToClone = "Commando";

        public Color bodyColor = Color.white;
        public Texture characterPortrait = null;
        public float sortPosition = 100f;
        public GameObject crosshair = null;
        public GameObject podPrefab = null;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor = 0f;
        public float shield = 0f;
        public int jumpCount = 1;

        public float damage = 12f;
        public float attackSpeed = 1f;
        public float crit = 1f;
        public float moveSpeed = 7f;
        public float jumpPower = 15f;

        // With this set, health, regen and damage grow per level as the game's survivors do.
        public bool autoCalculateLevelStats = true;
        /// <summary>
        /// Armor gained per level. It is copied to levelArmor whether or not
        /// autoCalculateLevelStats is set.
        /// </summary>
        public float armorGrowth = 0f;
    }
}
