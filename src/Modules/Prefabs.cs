/*
 * Builds a survivor's prefabs in stages, each depending on the one before. CreateBodyPrefab clones
 * a game body, swaps in the bundle's model, copies BodyInfo's names and stats, and lists the body
 * with Content. SetupCharacterModel then fits that model with renderer infos and a hurtbox group.
 * The hitbox, state-machine and master helpers work on the prefabs made here. The state-machine
 * helpers also rewire the cloned body's death and stun components to whatever machines they add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OldSchoolRain.Modules.Characters;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    // Builds the survivor's prefabs: the body (a clone of the Commando's, with the bundle's model in
    // place of his), the lobby display, hitboxes, state machines and the AI master.
    internal static class Prefabs
    {
        #region body
        public static GameObject LoadCharacterModel(AssetBundle assetBundle, string modelName)
        {
            // A null bundle is treated as a missing model: both cases log an error and return
            // null.
            GameObject model = assetBundle ? assetBundle.LoadAsset<GameObject>(modelName) : null;
            if (!model) Log.Error("modelo " + modelName + " nao encontrado no bundle");
            return model;
        }

        public static GameObject CreateBodyPrefab(GameObject model, BodyInfo bodyInfo)
        {
            // bodyNameToClone "Commando" loads Prefabs/CharacterBodies/CommandoBody.
            GameObject bodyToClone = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyInfo.bodyNameToClone + "Body");
            if (!bodyToClone)
            {
                Log.Error(bodyInfo.bodyNameToClone + "Body nao encontrado: sem corpo para " + bodyInfo.bodyName);
                return null;
            }
            // The clone is named bodyName and keeps the template's components, which the
            // state-machine helpers below can clear and replace.
            GameObject newBodyPrefab = PrefabAPI.InstantiateClone(bodyToClone, bodyInfo.bodyName);

            // Without a model, the clone keeps the template's own model.
            if (model) SetupModel(newBodyPrefab, model.transform);

            CharacterBody bodyComponent = newBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = bodyInfo.bodyNameToken;
            bodyComponent.subtitleNameToken = bodyInfo.subtitleNameToken;
            bodyComponent.portraitIcon = bodyInfo.characterPortrait;
            bodyComponent.bodyColor = bodyInfo.bodyColor;
            bodyComponent.defaultCrosshairPrefab = bodyInfo.crosshair;
            bodyComponent.preferredPodPrefab = bodyInfo.podPrefab;

            bodyComponent.baseMaxHealth = bodyInfo.maxHealth;
            bodyComponent.baseRegen = bodyInfo.healthRegen;
            bodyComponent.baseArmor = bodyInfo.armor;
            bodyComponent.baseMaxShield = bodyInfo.shield;
            bodyComponent.baseDamage = bodyInfo.damage;
            bodyComponent.baseAttackSpeed = bodyInfo.attackSpeed;
            bodyComponent.baseCrit = bodyInfo.crit;
            bodyComponent.baseMoveSpeed = bodyInfo.moveSpeed;
            bodyComponent.baseJumpPower = bodyInfo.jumpPower;
            bodyComponent.baseJumpCount = bodyInfo.jumpCount;

            // Per-level growth as the game's survivors have it: 30% health, 20% regen and damage.
            bodyComponent.autoCalculateLevelStats = bodyInfo.autoCalculateLevelStats;
            // When this is off, levelMaxHealth, levelRegen and levelDamage keep the cloned
            // template's values.
            if (bodyInfo.autoCalculateLevelStats)
            {
                // Base health 110 gives Mathf.Round(33) = 33 per level. Base damage 12 gives 2.4
                // per level, and base regen 1 gives 0.2.
                bodyComponent.levelMaxHealth = Mathf.Round(bodyComponent.baseMaxHealth * 0.3f);
                bodyComponent.levelRegen = bodyComponent.baseRegen * 0.2f;
                bodyComponent.levelDamage = bodyComponent.baseDamage * 0.2f;
            }
            bodyComponent.levelArmor = bodyInfo.armorGrowth;

            // Listed with Content so the content pack hands the body to the game.
            Content.AddCharacterBodyPrefab(newBodyPrefab);
            return newBodyPrefab;
        }

        // The bundle's model goes under the body's model base, in place of the cloned body's own model.
        private static void SetupModel(GameObject prefab, Transform modelTransform)
        {
            ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
            // Falls back to a child named ModelBase when the locator has no base transform set.
            Transform modelBase = modelLocator.modelBaseTransform ? modelLocator.modelBaseTransform : prefab.transform.Find("ModelBase");
            // DestroyImmediate removes the template's model at once, rather than at the end of the
            // frame as Destroy would.
            if (modelLocator.modelTransform) UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            // Passing false keeps the model's local transform, which the next two lines then reset
            // to the base's origin.
            modelTransform.SetParent(modelBase, false);
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localRotation = Quaternion.identity;
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase;
        }

        public static CharacterModel SetupCharacterModel(GameObject prefab, CustomRendererInfo[] customInfos)
        {
            ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
            // Without a ModelLocator, the prefab itself is used as the model.
            GameObject model = modelLocator ? modelLocator.modelTransform.gameObject : prefab;
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel) characterModel = model.AddComponent<CharacterModel>();
            // body is null for a prefab without a CharacterBody, and then no hurtbox group is set
            // up.
            characterModel.body = prefab.GetComponent<CharacterBody>();
            characterModel.autoPopulateLightInfos = true;
            SetupCustomRendererInfos(characterModel, customInfos);
            if (characterModel.body) SetupHurtBoxGroup(prefab, model);
            return characterModel;
        }

        // Each renderer info is found by the name of its child in the model's ChildLocator.
        private static void SetupCustomRendererInfos(CharacterModel characterModel, CustomRendererInfo[] customInfos)
        {
            // Entries whose child or renderer is missing are logged and skipped, so
            // baseRendererInfos can end up shorter than customInfos.
            ChildLocator childLocator = characterModel.GetComponent<ChildLocator>();
            var infos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo customInfo in customInfos)
            {
                Transform child = childLocator ? childLocator.FindChild(customInfo.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Warning("renderer " + customInfo.childName + " nao encontrado no modelo " + characterModel.name);
                    continue;
                }
                // A null material in the entry keeps the renderer's shared material as the
                // default.
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = customInfo.material ? customInfo.material : renderer.sharedMaterial,
                    ignoreOverlays = customInfo.ignoreOverlays
                });
            }
            // Replaces any renderer infos the model already had.
            characterModel.baseRendererInfos = infos.ToArray();
        }

        // The model's main hurtbox is its "MainHurtbox" child, made to the body's size when the model lacks it.
        private static void SetupHurtBoxGroup(GameObject bodyPrefab, GameObject model)
        {
            HealthComponent healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            Transform hurtboxTransform = childLocator ? childLocator.FindChild("MainHurtbox") : null;
            // The fallback capsule copies the body's capsule collider. If the body has none, it
            // uses a 0.5 radius, 1.8 height capsule centred 0.9 up.
            if (!hurtboxTransform)
            {
                hurtboxTransform = new GameObject("MainHurtbox").transform;
                hurtboxTransform.SetParent(model.transform, false);
                CapsuleCollider bodyCollider = bodyPrefab.GetComponent<CapsuleCollider>();
                CapsuleCollider capsule = hurtboxTransform.gameObject.AddComponent<CapsuleCollider>();
                capsule.center = bodyCollider ? bodyCollider.center : Vector3.up * 0.9f;
                capsule.radius = bodyCollider ? bodyCollider.radius : 0.5f;
                capsule.height = bodyCollider ? bodyCollider.height : 1.8f;
            }
            hurtboxTransform.gameObject.layer = LayerIndex.entityPrecise.intVal;
            HurtBox mainHurtbox = hurtboxTransform.GetComponent<HurtBox>();
            if (!mainHurtbox) mainHurtbox = hurtboxTransform.gameObject.AddComponent<HurtBox>();
            mainHurtbox.healthComponent = healthComponent;
            // isBullseye marks it as a target point. It is the group's only hurtbox, which is why
            // bullseyeCount below is 1.
            mainHurtbox.isBullseye = true;

            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            if (!hurtBoxGroup) hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            mainHurtbox.hurtBoxGroup = hurtBoxGroup;
            mainHurtbox.indexInGroup = 0;
            // Any hurtboxes the group held before are dropped, leaving the main one as index 0.
            hurtBoxGroup.hurtBoxes = new[] { mainHurtbox };
            hurtBoxGroup.mainHurtBox = mainHurtbox;
            hurtBoxGroup.bullseyeCount = 1;
        }

        // The lobby model: the bundle's display with renderer infos of its own.
        public static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayModelName, GameObject prefab, CustomRendererInfo[] customInfos)
        {
            GameObject display = LoadCharacterModel(assetBundle, displayModelName);
            if (!display) return null;
            // A body named OSRSAdventurerBody yields OSRSAdventurerDisplay. The false argument
            // leaves the display unregistered for networking.
            display = PrefabAPI.InstantiateClone(display, prefab.name.Replace("Body", "Display"), false);
            CharacterModel characterModel = display.GetComponent<CharacterModel>();
            if (!characterModel) characterModel = display.AddComponent<CharacterModel>();
            // The display gets only renderer infos, with no body link or hurtboxes.
            SetupCustomRendererInfos(characterModel, customInfos);
            return display;
        }
        #endregion body

        #region hitboxes
        /// <summary>
        /// Names resolve through the model's ChildLocator. Missing children are logged and left
        /// out, so the group may end with fewer hitboxes or none.
        /// </summary>
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            var hitBoxTransforms = new List<Transform>();
            foreach (string childName in hitboxChildNames)
            {
                Transform child = childLocator ? childLocator.FindChild(childName) : null;
                if (child) hitBoxTransforms.Add(child);
                else Log.Error("hitbox " + childName + " nao encontrada no modelo " + modelPrefab.name);
            }
            SetupHitBoxGroup(modelPrefab, hitBoxGroupName, hitBoxTransforms.ToArray());
        }

        public static void SetupHitBoxGroup(GameObject prefab, string hitBoxGroupName, Transform[] hitBoxTransforms)
        {
            var hitBoxes = new List<HitBox>();
            foreach (Transform hitBoxTransform in hitBoxTransforms)
            {
                HitBox hitBox = hitBoxTransform.GetComponent<HitBox>();
                if (!hitBox) hitBox = hitBoxTransform.gameObject.AddComponent<HitBox>();
                // Every hitbox object is moved to the projectile layer.
                hitBoxTransform.gameObject.layer = LayerIndex.projectile.intVal;
                hitBoxes.Add(hitBox);
            }
            // Always adds a new group, so calling twice with one name leaves two groups under that
            // name. BaseMeleeAttack looks its group up by this name.
            HitBoxGroup hitBoxGroup = prefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
            hitBoxGroup.groupName = hitBoxGroupName;
        }
        #endregion hitboxes

        #region state machines
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // Removes every machine the cloned body had and empties the death and stun idle lists,
            // which would otherwise still point at removed machines. The Add methods then rebuild
            // these.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>()) UnityEngine.Object.DestroyImmediate(machine);
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.idleStateMachine = new EntityStateMachine[0];
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.idleStateMachine = new EntityStateMachine[0];
        }

        // The body's main machine: the one that death and stuns take over.
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName = "Body", Type mainStateType = null, Type initialStateType = null)
        {
            // Defaults are GenericCharacterMain as the main state, SpawnTeleporterState as the
            // first state, and "Body" as the name.
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, mainStateType ?? typeof(GenericCharacterMain), initialStateType ?? typeof(SpawnTeleporterState));
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Death and stun both target this machine. Calling this again replaces the previous
            // target.
            if (death) death.deathStateMachine = machine;
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.targetStateMachine = machine;
        }

        // A further machine; it goes idle when the body is stunned or frozen, and when it dies.
        public static void AddEntityStateMachine(GameObject prefab, string machineName, Type mainStateType = null, Type initialStateType = null, bool addToHurt = true, bool addToDeath = true)
        {
            EntityStateMachine machine = AddMachine(prefab, machineName, mainStateType ?? typeof(Idle), initialStateType ?? typeof(Idle));
            SetStateOnHurt hurt = prefab.GetComponent<SetStateOnHurt>();
            // Append builds a new array on each call, so machines accumulate in call order. This
            // needs a non-null idle list, which ClearEntityStateMachines leaves behind.
            if (addToHurt && hurt) hurt.idleStateMachine = hurt.idleStateMachine.Append(machine).ToArray();
            CharacterDeathBehavior death = prefab.GetComponent<CharacterDeathBehavior>();
            if (addToDeath && death) death.idleStateMachine = death.idleStateMachine.Append(machine).ToArray();
        }

        private static EntityStateMachine AddMachine(GameObject prefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = prefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            // Each type is wrapped in SerializableEntityStateType so the prefab can store it.
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            return machine;
        }
        #endregion

        #region master
        // An AI master for the body with no skill drivers; the caller adds them.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // A plain GameObject is cloned through PrefabAPI with network registration, then the
            // temporary original is destroyed.
            GameObject blank = new GameObject(masterName);
            GameObject masterObject = PrefabAPI.InstantiateClone(blank, masterName, true);
            UnityEngine.Object.Destroy(blank);
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            // The team is fixed to Monster. The master spawns the given body prefab.
            master.teamIndex = TeamIndex.Monster;
            masterObject.AddComponent<BaseAI>();
            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }
        #endregion
    }
}
