// Stand-in for the game's masters, players and runs: CharacterMaster spawns its body with a loadout,
// the player's controller turns held keys into the body's input, local and network users, loadouts,
// AI masters (BaseAI choosing the first skill driver whose conditions hold) and the Run the host starts.
// Written from the mod's calls; the Run's spawning methods are the host's way in.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;
        public Loadout loadout = new Loadout();
        public Inventory inventory { get; private set; }
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        GameObject bodyInstance;

        void Awake() { inventory = GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>(); }

        public CharacterBody GetBody() => bodyInstance ? bodyInstance.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstance;

        /// Spawns the body prefab here, with the loadout's skill variants and skin.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            BodyIndex bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
            bodyInstance = Instantiate(bodyPrefab, position, rotation);
            bodyInstance.name = bodyPrefab.name;
            CharacterBody body = bodyInstance.GetComponent<CharacterBody>();
            body.master = this;
            body.isPlayerControlled = playerCharacterMasterController;
            TeamComponent team = bodyInstance.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            GenericSkill[] slots = bodyInstance.GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
            {
                SkillFamily.Variant[] variants = slots[i].skillFamily ? slots[i].skillFamily.variants : null;
                uint variant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i);
                if (variants != null && variant < variants.Length) slots[i].SetBaseSkill(variants[variant].skillDef);
            }
            ModelLocator locator = bodyInstance.GetComponent<ModelLocator>();
            ModelSkinController skins = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skins) skins.ApplySkin((int)loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex));
            return body;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();

        /// <summary>
        /// Only the local user is filled in: the input player and camera rig always come back null
        /// and movement is never restricted, whereas the game hands back the user's input player
        /// and camera rig.
        /// </summary>
        public static bool CanSendBodyInput(NetworkUser networkUser, out LocalUser localUser, out Rewired.Player inputPlayer, out object cameraRigController, out bool onlyAllowMovement)
        {
            localUser = networkUser ? networkUser.localUser : null;
            inputPlayer = null;
            cameraRigController = null;
            onlyAllowMovement = false;
            return localUser != null;
        }

        /// Held keys become the body's buttons: mouse 0/1 primary/secondary, left shift utility, R special,
        /// space jump, WASD movement; the aim follows the body's facing unless the host set it.
        void FixedUpdate()
        {
            CharacterBody body = master ? master.GetBody() : null;
            InputBankTest input = body ? body.inputBank : null;
            if (!input) return;
            input.skill1.PushState(Input.GetKey(KeyCode.Mouse0));
            input.skill2.PushState(Input.GetKey(KeyCode.Mouse1));
            input.skill3.PushState(Input.GetKey(KeyCode.LeftShift));
            input.skill4.PushState(Input.GetKey(KeyCode.R));
            input.jump.PushState(Input.GetKey(KeyCode.Space));
            // The move vector is built on world axes, so W is always +z; the game's controller
            // turns it by the camera's facing.
            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += Vector3.forward;
            if (Input.GetKey(KeyCode.S)) move += Vector3.back;
            if (Input.GetKey(KeyCode.D)) move += Vector3.right;
            if (Input.GetKey(KeyCode.A)) move += Vector3.left;
            input.moveVector = move;
        }
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
        public GameObject cachedBodyObject => cachedMaster ? cachedMaster.GetBodyObject() : null;
    }

    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => localUsers;
        public static LocalUser GetFirstLocalUser() => localUsers.FirstOrDefault();
    }

    public class NetworkUser : MonoBehaviour
    {
        public string userName = "Player";
        public LocalUser localUser;
        public NetworkLoadout networkLoadout = new NetworkLoadout();
        public static event Action<NetworkUser> onLoadoutChangedGlobal;

        /// The lobby's loadout change: the user's loadout takes the new one and everyone hears of it.
        public void SetLoadout(Loadout loadout)
        {
            loadout.Copy(networkLoadout.loadout);
            onLoadoutChangedGlobal?.Invoke(this);
        }
    }

    public class NetworkLoadout
    {
        internal readonly Loadout loadout = new Loadout();
        public void CopyLoadout(Loadout dest) => loadout.Copy(dest);
    }

    public class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public void Copy(Loadout dest) => bodyLoadoutManager.CopyTo(dest.bodyLoadoutManager);

        public class BodyLoadoutManager
        {
            readonly Dictionary<(BodyIndex, int), uint> skills = new Dictionary<(BodyIndex, int), uint>();
            readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlotIndex)
            {
                if (skills.TryGetValue((bodyIndex, skillSlotIndex), out uint v)) return v;
                GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
                return skillSlotIndex < slots.Length && slots[skillSlotIndex].skillFamily ? slots[skillSlotIndex].skillFamily.defaultVariantIndex : 0u;
            }

            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlotIndex, uint skillVariant) => skills[(bodyIndex, skillSlotIndex)] = skillVariant;
            public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out uint v) ? v : 0u;
            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) => skins[bodyIndex] = skinIndex;

            internal void CopyTo(BodyLoadoutManager dest)
            {
                dest.skills.Clear(); dest.skins.Clear();
                foreach (var pair in skills) dest.skills[pair.Key] = pair.Value;
                foreach (var pair in skins) dest.skins[pair.Key] = pair.Value;
            }
        }
    }

    /// The run the host plays in: a flat ground, the game's managers, and the spawning of players and enemies.
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public const float groundHeight = 0f;

        void Awake() { instance = this; }
        void FixedUpdate() => RoR2Application.FixedUpdate();

        internal static float GroundHeight(Vector3 position) => groundHeight;

        /// Clears the scene and starts a run: ground, game managers and, with a HUD, the local user's screen.
        public static Run Begin()
        {
            Engine.ClearScene();
            LocalUserManager.localUsers.Clear();
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = new Vector3(0f, groundHeight - 0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);
            var game = new GameObject("Run");
            game.AddComponent<GlobalEventManager>();
            game.AddComponent<ProjectileManager>();
            game.AddComponent<OrbManager>();
            game.AddComponent<DamageNumberManager>();
            return game.AddComponent<Run>();
        }

        /// A wall of world geometry, for tests of what stops at walls.
        public GameObject AddWall(Vector3 center, Vector3 size)
        {
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.transform.position = center;
            wall.AddComponent<BoxCollider>().size = size;
            return wall;
        }

        /// The local player: a master with a network user and a HUD, its body spawned with the loadout.
        public CharacterBody SpawnPlayer(string bodyName, Vector3 position, Loadout loadout = null)
        {
            var masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            NetworkUser user = masterObject.AddComponent<NetworkUser>();
            var local = new LocalUser { currentNetworkUser = user, cachedMaster = master };
            user.localUser = local;
            if (loadout != null) loadout.Copy(master.loadout);
            masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = user;
            LocalUserManager.localUsers.Add(local);
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            HUD.Create(body ? body.gameObject : null);
            return body;
        }

        /// An AI master from the catalog, its body spawned here on the given team (with the loadout, if given).
        public CharacterMaster SpawnMaster(string masterName, Vector3 position, TeamIndex team, Loadout loadout = null)
        {
            GameObject master = Instantiate(MasterCatalog.FindMasterPrefab(masterName));
            CharacterMaster component = master.GetComponent<CharacterMaster>();
            component.teamIndex = team;
            if (loadout != null) loadout.Copy(component.loadout);
            component.SpawnBody(position, Quaternion.identity);
            return component;
        }

        /// A body without a master, on the given team (enemies and training targets).
        public CharacterBody SpawnBody(string bodyName, Vector3 position, TeamIndex team = TeamIndex.Monster)
        {
            var master = new GameObject("Master_" + bodyName).AddComponent<CharacterMaster>();
            master.teamIndex = team;
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            return master.SpawnBody(position, Quaternion.identity);
        }

        public void LevelUp(CharacterBody body, int levels = 1)
        {
            body.level += levels;
            body.RecalculateStats();
            GlobalEventManager.LevelUp(body);
        }
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        /// <summary>
        /// These enums hold only the values used here; the game's have more, such as further target
        /// and aim types and a flee movement.
        /// </summary>
        public enum TargetType { CurrentEnemy }
        public enum AimType { None, AtMoveTarget }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget }
        public enum ButtonPressType { Hold, Abstain }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady, activationRequiresAimConfirmation, activationRequiresTargetLoS, selectionRequiresTargetLoS;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
        public ButtonPressType buttonPressType;
    }

    /// Picks the nearest enemy, then each tick the first skill driver whose conditions hold, moves and
    /// aims as it says and presses its skill.
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
            public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
        }

        public float aimVectorDampTime, aimVectorMaxSpeed;
        public Target currentEnemy { get; } = new Target();
        public AISkillDriver selectedSkilldriver { get; private set; }
        CharacterMaster master;

        void Awake() { master = GetComponent<CharacterMaster>(); }

        /// <summary>
        /// Movement is a straight line on the ground plane, either toward the enemy or sideways to
        /// it, with no path finding; the game's AI follows its node graph to reach a target.
        /// </summary>
        void FixedUpdate()
        {
            CharacterBody body = master ? master.GetBody() : null;
            InputBankTest input = body ? body.inputBank : null;
            if (!input || !body.healthComponent || !body.healthComponent.alive) return;
            if (!currentEnemy.characterBody || !currentEnemy.characterBody.healthComponent.alive) currentEnemy.gameObject = FindEnemy(body);
            CharacterBody enemy = currentEnemy.characterBody;
            float distance = enemy ? Vector3.Distance(body.corePosition, enemy.corePosition) : float.PositiveInfinity;
            selectedSkilldriver = GetComponents<AISkillDriver>().FirstOrDefault(d => d.enabled && Accepts(d, body, enemy, distance));
            AISkillDriver driver = selectedSkilldriver;
            Vector3 toEnemy = enemy ? enemy.corePosition - body.corePosition : Vector3.zero;
            if (toEnemy != Vector3.zero && driver && driver.aimType != AISkillDriver.AimType.None) // turns at most aimVectorMaxSpeed degrees a second
                input.aimDirection = aimVectorMaxSpeed <= 0f ? toEnemy : Quaternion.RotateTowards(Quaternion.LookRotation(input.aimDirection), Quaternion.LookRotation(toEnemy), aimVectorMaxSpeed * Time.fixedDeltaTime) * Vector3.forward;
            Vector3 flat = new Vector3(toEnemy.x, 0f, toEnemy.z).normalized;
            input.moveVector = !driver || !enemy ? Vector3.zero : driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget && distance > 3f ? flat
                : driver.movementType == AISkillDriver.MovementType.StrafeMovetarget ? Vector3.Cross(Vector3.up, flat) : Vector3.zero;
            SkillSlot slot = driver ? driver.skillSlot : SkillSlot.None;
            bool aimed = !driver || !driver.activationRequiresAimConfirmation || !enemy || Vector3.Angle(input.aimDirection, toEnemy) < 10f;
            bool seen = !driver || !driver.activationRequiresTargetLoS || !enemy || !Physics.Linecast(body.corePosition, enemy.corePosition, LayerIndex.world.mask);
            bool press = driver && driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain && aimed && seen;
            input.skill1.PushState(press && slot == SkillSlot.Primary);
            input.skill2.PushState(press && slot == SkillSlot.Secondary);
            input.skill3.PushState(press && slot == SkillSlot.Utility);
            input.skill4.PushState(press && slot == SkillSlot.Special);
        }

        /// <summary>
        /// Only these conditions are checked, whereas the game's skill drivers also test others,
        /// such as a minimum user health fraction and the target's health, before they can be
        /// chosen.
        /// </summary>
        static bool Accepts(AISkillDriver driver, CharacterBody body, CharacterBody enemy, float distance)
        {
            float health = body.healthComponent.combinedHealthFraction;
            if (health > driver.maxUserHealthFraction) return false;
            if (driver.moveTargetType == AISkillDriver.TargetType.CurrentEnemy && !enemy) return false;
            if (distance < driver.minDistance || distance > driver.maxDistance) return false;
            if (driver.selectionRequiresTargetLoS && enemy && Physics.Linecast(body.corePosition, enemy.corePosition, LayerIndex.world.mask)) return false;
            if (driver.skillSlot == SkillSlot.None || !driver.requireSkillReady) return true;
            GenericSkill skill = body.skillLocator ? body.skillLocator.GetSkill(driver.skillSlot) : null;
            return skill && skill.IsReady();
        }

        /// <summary>
        /// Any living body on another team that is not neutral counts, at any distance and even
        /// behind walls; the game's AI searches for enemies only within a set range.
        /// </summary>
        static GameObject FindEnemy(CharacterBody body)
        {
            TeamIndex team = TeamComponent.GetObjectTeam(body.gameObject);
            CharacterBody nearest = UnityEngine.Object.FindObjectsOfType<CharacterBody>()
                .Where(b => b != body && b.healthComponent && b.healthComponent.alive && TeamComponent.GetObjectTeam(b.gameObject) != team && b.GetComponent<TeamComponent>() && TeamComponent.GetObjectTeam(b.gameObject) != TeamIndex.Neutral)
                .OrderBy(b => Vector3.Distance(b.transform.position, body.transform.position)).FirstOrDefault();
            return nearest ? nearest.gameObject : null;
        }
    }
}
