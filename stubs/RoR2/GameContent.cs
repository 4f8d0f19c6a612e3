// Stand-in for the game's own content and resources: the prefabs and assets the mod loads by path
// (LegacyResourcesAPI) or by address (Addressables), built here with the components the mod reads, and
// the base game's content pack (the Commando, the enemies the host spawns, the vanilla buffs, items and
// projectiles). Plain blocks, no art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// Only the paths built below give an asset, and every other path gives null here, whereas
        /// the game loads any asset it ships at that path.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object => GameResources.Get(path) as T;
    }

    internal static class GameResources
    {
        static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();
        internal static readonly string[] vanillaBuffs = { "ArmorBoost", "Blight", "CloakSpeed", "FullCrit", "HiddenInvincibility", "Immune", "MedkitHeal", "NoCooldowns", "Pulverized", "Warbanner", "Weak" };
        internal static readonly string[] enemyBodies = { "LemurianBody", "GolemBody", "BeetleQueen2Body" };

        /// The engine asks here for what it loads by address.
        internal static void Install() => Addressables.resolver = (key, type) => Get(key as string);

        internal static UnityEngine.Object Get(string path)
        {
            if (path == null) return null;
            if (!cache.TryGetValue(path, out UnityEngine.Object found)) cache[path] = found = Build(path);
            return found;
        }

        static UnityEngine.Object Build(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1).Split('.')[0];
            if (path.StartsWith("BuffDefs/") && vanillaBuffs.Contains(name))
            {
                BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = "bd" + name;
                buff.iconSprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
                return buff;
            }
            switch (path)
            {
                case "Prefabs/CharacterBodies/CommandoBody": return Body("CommandoBody", "COMMANDO_BODY_NAME", 110f, HullClassification.Human, false, true);
                case "Prefabs/NetworkedObjects/SurvivorPod": return Prefab("SurvivorPod");
                case "Prefabs/Crosshair/StandardCrosshair": return Prefab("StandardCrosshair");
                case "Prefabs/Projectiles/SyringeProjectile": return Projectile("SyringeProjectile", 80f, "SyringeGhost", true);
                case "Prefabs/Projectiles/MageFireboltBasic": return Projectile("MageFireboltBasic", 60f, "MageFireboltGhost", false);
                case "Prefabs/Projectiles/MageIceBombProjectile": return Projectile("MageIceBombProjectile", 40f, "MageIceBombGhost", false);
                case "Prefabs/Effects/ImpactEffects/AffixWhiteExplosion":
                case "Prefabs/Effects/Tracers/TracerHuntressSnipe":
                case "RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab":
                case "RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab": return Effect(name);
                case "RoR2/Base/Brother/BrotherFirePillarGhost.prefab": return PillarGhost(name);
                case "RoR2/Base/Merc/nseMercSwordImpact.asset":
                    NetworkSoundEventDef sound = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
                    sound.name = name;
                    sound.eventName = "Play_merc_sword_impact";
                    return sound;
                case "RoR2/Base/Huntress/matHuntressFlashBright.mat": return new Material(Shader.Find("Hopoo Games/FX/Cloud Remap")) { name = name };
            }
            if (path.StartsWith("Prefabs/CharacterBodies/"))
            {
                switch (name)
                {
                    case "LemurianBody": return Body(name, "LEMURIAN_BODY_NAME", 480f, HullClassification.Human, false, false);
                    case "GolemBody": return Body(name, "GOLEM_BODY_NAME", 960f, HullClassification.Golem, false, false);
                    case "BeetleQueen2Body": return Body(name, "BEETLEQUEEN_BODY_NAME", 4000f, HullClassification.BeetleQueen, true, false);
                }
            }
            return null;
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name, components);
            Engine.Park(prefab);
            return prefab;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        static Mesh Box()
        {
            var mesh = new Mesh { name = "Box" };
            mesh.vertices = new[] { new Vector3(-0.3f, 0f, -0.2f), new Vector3(0.3f, 0f, -0.2f), new Vector3(0f, 1.8f, 0f), new Vector3(0f, 0f, 0.3f) };
            mesh.triangles = new[] { 0, 1, 2, 1, 3, 2, 3, 0, 2, 0, 3, 1 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// A character body: the game's body parts on the root, a model with bones in a child locator and a hurtbox.
        static GameObject Body(string name, string token, float health, HullClassification hull, bool champion, bool itemRules)
        {
            GameObject body = Prefab(name, typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent), typeof(InputBankTest), typeof(CharacterMotor),
                typeof(CharacterDirection), typeof(ModelLocator), typeof(SkillLocator), typeof(SetStateOnHurt), typeof(CharacterDeathBehavior), typeof(CapsuleCollider));
            float size = hull == HullClassification.Human ? 1f : hull == HullClassification.Golem ? 2f : 4f;
            CharacterBody stats = body.GetComponent<CharacterBody>();
            stats.baseNameToken = token;
            stats.baseMaxHealth = health;
            stats.levelMaxHealth = health * 0.3f;
            stats.baseDamage = 12f;
            stats.levelDamage = 2.4f;
            stats.hullClassification = hull;
            stats.isChampion = champion;
            var capsule = body.GetComponent<CapsuleCollider>();
            capsule.radius = 0.5f * size;
            capsule.height = 1.8f * size;
            capsule.center = Vector3.up * 0.9f * size;
            GameObject core = Child(body, "CoreTransform", Vector3.up * size);
            stats.coreTransform = core.transform;
            var main = body.AddComponent<EntityStateMachine>();
            main.customName = "Body";
            main.initialStateType = main.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = body.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            body.GetComponent<SetStateOnHurt>().targetStateMachine = main;
            body.GetComponent<SetStateOnHurt>().idleStateMachine = new[] { weapon };
            body.GetComponent<CharacterDeathBehavior>().deathStateMachine = main;
            body.GetComponent<CharacterDeathBehavior>().idleStateMachine = new[] { weapon };
            SkillLocator skills = body.GetComponent<SkillLocator>();
            var slots = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                // Every skill is a placeholder whose activation state is Idle on the Weapon
                // machine, so using any skill only idles that machine, unlike the game's bodies,
                // whose skills have their own states.
                SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
                def.name = def.skillName = name + "Skill" + i;
                def.activationState = new SerializableEntityStateType(typeof(Idle));
                def.activationStateMachineName = "Weapon";
                SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = name + "Family" + i;
                // Each family holds a single variant, so a loadout index above 0 is out of range
                // and SpawnBody keeps the slot's current skill; the game's families can hold
                // several variants.
                family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
                slots[i] = body.AddComponent<GenericSkill>();
                slots[i]._skillFamily = family;
                slots[i].skillName = def.skillName;
            }
            skills.primary = slots[0]; skills.secondary = slots[1]; skills.utility = slots[2]; skills.special = slots[3];

            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdl" + name.Replace("Body", ""), Vector3.zero, typeof(CharacterModel), typeof(ChildLocator), typeof(HurtBoxGroup), typeof(ModelSkinController));
            model.transform.localScale = Vector3.one * size;
            body.GetComponent<ModelLocator>().modelTransform = model.transform;
            body.GetComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            var pairs = new List<ChildLocator.NameTransformPair>();
            foreach ((string bone, Vector3 at) in new[] { ("Pelvis", new Vector3(0f, 0.9f, 0f)), ("Chest", new Vector3(0f, 1.3f, 0f)), ("Head", new Vector3(0f, 1.65f, 0f)),
                ("HandL", new Vector3(-0.4f, 1f, 0f)), ("HandR", new Vector3(0.4f, 1f, 0f)), ("ThighL", new Vector3(-0.15f, 0.7f, 0f)), ("ThighR", new Vector3(0.15f, 0.7f, 0f)),
                ("CalfL", new Vector3(-0.15f, 0.35f, 0f)), ("CalfR", new Vector3(0.15f, 0.35f, 0f)) })
                pairs.Add(new ChildLocator.NameTransformPair { name = bone, transform = Child(model, bone, at).transform });
            model.GetComponent<ChildLocator>().transformPairs = pairs.ToArray();
            GameObject meshObject = Child(model, name + "Mesh", Vector3.zero, typeof(SkinnedMeshRenderer));
            var skinned = meshObject.GetComponent<SkinnedMeshRenderer>();
            skinned.sharedMesh = Box();
            skinned.sharedMaterial = new Material(Shader.Find("Hopoo Games/Deferred/Standard"));
            var characterModel = model.GetComponent<CharacterModel>();
            characterModel.body = stats;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = skinned, defaultMaterial = skinned.sharedMaterial } };
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = name + "Default";
            skin.rootObject = model;
            skin.rendererInfos = characterModel.baseRendererInfos;
            model.GetComponent<ModelSkinController>().skins = new[] { skin };
            GameObject hurt = Child(model, "MainHurtbox", Vector3.up * 0.9f, typeof(CapsuleCollider), typeof(HurtBox));
            hurt.layer = LayerIndex.entityPrecise.intVal;
            hurt.GetComponent<CapsuleCollider>().radius = 0.5f;
            hurt.GetComponent<CapsuleCollider>().height = 1.8f;
            HurtBox hurtBox = hurt.GetComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            hurtBox.hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            model.GetComponent<HurtBoxGroup>().hurtBoxes = new[] { hurtBox };
            model.GetComponent<HurtBoxGroup>().mainHurtBox = hurtBox;
            if (itemRules) characterModel.itemDisplayRuleSet = ItemRules();
            return body;
        }

        static readonly string[] items = { "Syringe", "Hoof", "CritGlasses" };

        /// The Commando's item rules: a parented display for each of the base game's items.
        static ItemDisplayRuleSet ItemRules()
        {
            ItemDisplayRuleSet rules = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            rules.name = "idrsCommando";
            string[] bones = { "Chest", "CalfR", "Head" };
            // Only three items get display rules here, whereas the game's rule set covers its
            // whole item list.
            rules.keyAssetRuleGroups = items.Select((item, i) => new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = ItemDefs()[i],
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new[] { new ItemDisplayRule { ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = Prefab("Display" + item, typeof(ItemDisplay), typeof(MeshFilter), typeof(MeshRenderer)),
                        childName = bones[i], localPos = new Vector3(0f, 0.1f, 0f), localAngles = Vector3.zero, localScale = Vector3.one * 0.2f } }
                }
            }).ToArray();
            foreach (var group in rules.keyAssetRuleGroups) group.displayRuleGroup.rules[0].followerPrefab.GetComponent<MeshFilter>().sharedMesh = Box();
            return rules;
        }

        static ItemDef[] itemDefs;
        internal static ItemDef[] ItemDefs() => itemDefs ?? (itemDefs = items.Select(n => { ItemDef def = ScriptableObject.CreateInstance<ItemDef>(); def.name = n; return def; }).ToArray());

        static GameObject Projectile(string name, float speed, string ghostName, bool trail)
        {
            GameObject projectile = Prefab(name, typeof(TeamFilter), typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileSimple), typeof(SphereCollider));
            projectile.layer = LayerIndex.projectile.intVal;
            projectile.GetComponent<SphereCollider>().radius = 0.3f;
            projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = speed;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.startSound = "Play_" + name;
            controller.flightSoundLoop = ScriptableObject.CreateInstance<Audio.LoopSoundDef>();
            GameObject ghost = Prefab(ghostName, typeof(ProjectileGhostController));
            Child(ghost, "Mesh", Vector3.zero, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>().sharedMesh = Box();
            if (trail) Child(ghost, "Trail", Vector3.zero, typeof(TrailRenderer)).GetComponent<TrailRenderer>().time = 0.2f;
            controller.ghostPrefab = ghost;
            if (name == "MageFireboltBasic")
            {
                ProjectileImpactExplosion explosion = projectile.AddComponent<ProjectileImpactExplosion>();
                explosion.impactEffect = Effect("MageFireboltImpact");
                projectile.GetComponent<ProjectileDamage>().damageType = DamageType.IgniteOnHit;
            }
            else projectile.AddComponent<ProjectileSingleTargetImpact>().destroyOnWorld = true;
            return projectile;
        }

        static GameObject Effect(string name)
        {
            GameObject effect = Prefab(name, typeof(EffectComponent), typeof(VFXAttributes), typeof(DestroyOnTimer));
            effect.GetComponent<DestroyOnTimer>().duration = 1f;
            Child(effect, "Particles", Vector3.zero, typeof(ParticleSystem));
            Child(effect, "PP", Vector3.zero);
            return effect;
        }

        static GameObject PillarGhost(string name)
        {
            GameObject ghost = Prefab(name, typeof(ProjectileGhostController), typeof(ShakeEmitter), typeof(VFXAttributes));
            GameObject scale = Child(ghost, "Scale", Vector3.zero);
            foreach (string glow in new[] { "Glow, Looping", "Glow, Initial" })
            {
                GameObject part = Child(scale, glow, Vector3.zero, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                part.GetComponent<ParticleSystemRenderer>().mesh = Box();
                part.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find("Hopoo Games/FX/Cloud Remap"));
            }
            return ghost;
        }
    }

    /// The base game's content pack: its survivor body, the enemies, the vanilla buffs, items and projectiles.
    internal class BaseGameContent : IContentPackProvider
    {
        public string identifier => "RoR2.BaseContent";
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }

        /// <summary>
        /// The pack holds only the bodies, buffs, items, projectiles and sound event listed here,
        /// whereas the game's own content pack carries all of its content.
        /// </summary>
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack pack = args.output;
            pack.bodyPrefabs.Add(new[] { "CommandoBody" }.Concat(GameResources.enemyBodies).Select(b => LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + b)).ToArray());
            pack.buffDefs.Add(GameResources.vanillaBuffs
                .Select(b => LegacyResourcesAPI.Load<BuffDef>("BuffDefs/" + b)).ToArray());
            pack.itemDefs.Add(GameResources.ItemDefs());
            pack.projectilePrefabs.Add(new[] { "SyringeProjectile", "MageFireboltBasic", "MageIceBombProjectile" }.Select(p => LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + p)).ToArray());
            pack.networkSoundEventDefs.Add(new[] { (NetworkSoundEventDef)GameResources.Get("RoR2/Base/Merc/nseMercSwordImpact.asset") });
            yield break;
        }
    }
}
