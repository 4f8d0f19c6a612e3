/*
 * Defines the Adventurer survivor by overriding the base survivor's asset names, body stats and
 * prefab properties, then building everything else in InitializeCharacter. That method runs the
 * base setup, then the module Init calls, then state machines, skills, skins, master, extra body
 * components and global hooks, in that order. Skill setup links each weapon entry in
 * AdventurerWeapons to its SkillDef, and the per-style loadout rows are later built from those
 * links. The whip hitbox is derived from the sword hitbox's bounds, and the stat hook turns style,
 * prayer and debuff buffs into stat changes on any body that carries them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RoR2;
using RoR2.Skills;
using EntityStates;
using R2API;
using OldSchoolRain.Modules;
using OldSchoolRain.Modules.Characters;
using OldSchoolRain.Survivors.Adventurer.Components;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using OldSchoolRain.Modules.Osrs;

namespace OldSchoolRain.Survivors.Adventurer
{
    /// The Adventurer: Combat Triangle survivor.
    public class AdventurerSurvivor : SurvivorBase<AdventurerSurvivor>
    {
        #region Initialization references

        public override string assetBundleName => "myassetbundle";
        public override string bodyName => "OSRSAdventurerBody";
        public override string masterName => "OSRSAdventurerMonsterMaster";
        public override string modelPrefabName => "mdlHenry";
        public override string displayPrefabName => "HenryDisplay";

        /// <summary>
        /// Shared prefix for every language token this survivor uses; the loadout row titles and
        /// spec skill tokens are built by appending suffixes to it.
        /// </summary>
        public const string ADVENTURER_PREFIX = "GARMEVIO_ADVENTURER_";

        public override string survivorTokenPrefix => ADVENTURER_PREFIX;

        #endregion

        #region Body information

        /// <summary>
        /// Expression-bodied, so a new BodyInfo is built on every read; Portrait() caches the
        /// texture, so repeated reads do not reload the sprite.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = "GARMEVIO_ADVENTURER_NAME",
            subtitleNameToken = "GARMEVIO_ADVENTURER_SUBTITLE",

            characterPortrait = Portrait(),
            bodyColor = new Color(0.85f, 0.7f, 0.25f),

            sortPosition = 100,

            crosshair =  Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1.5f,
            armor = 0f,
            jumpCount = 1,
        };

        #endregion

        #region Model defs

        /// <summary>
        /// Each entry names a model child by its ChildLocator name, so these strings must match
        /// children in the model prefab.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new[]
        {
            new CustomRendererInfo { childName = "SwordModel" },
            new CustomRendererInfo { childName = "GunModel" },
            new CustomRendererInfo { childName = "Model" }
        };

        /// <summary>
        /// Reads the unlockable from AdventurerUnlockables each time the property is read, so it
        /// depends on that def being set before the base class asks for it.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => AdventurerUnlockables.characterUnlockableDef;

        /// <summary>
        /// Returns a fresh AdventurerItemDisplays instance on every access.
        /// </summary>
        public override ItemDisplaysBase itemDisplays => new AdventurerItemDisplays();

        #endregion

        #region Character prefab references

        /// <summary>
        /// These properties have protected setters and are never assigned in this class outside
        /// InitializeDisplayPrefab; the methods below read them and so depend on the base
        /// initialization having filled them.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }

        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }

        #endregion

        /// <summary>
        /// The base call comes first because every later step reads bodyPrefab,
        /// characterModelObject, prefabCharacterModel or assetBundle.
        /// </summary>
        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            AdventurerConfig.Init();
            AdventurerStates.Init();
            AdventurerTokens.Init();
            AdventurerAssets.Init(assetBundle);
            AdventurerBuffs.Init(assetBundle);
            // AdventurerWeapons.Init runs before InitializeSkills, because the skill setup reads
            // fields such as AdventurerWeapons.dragonScimitar and writes skillDef back into them.
            AdventurerWeapons.Init();

            // The state machines are made before the skills, since the skill defs name the
            // "Weapon" and "Aux" machines as activation targets.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();

            // Hooks go last, so they attach only after the body prefab, skills and buffs exist.
            AddHooks();
        }

        protected override void InitializeCharacterBodyPrefab()
        {
            base.InitializeCharacterBodyPrefab();

            // Runs after the base build, so the OSRS model setup works on the model object and
            // CharacterModel the base produced.
            AdventurerOsrsModel.SetupPrefab(characterModelObject, prefabCharacterModel);
        }

        /// The lobby shows a clone of the display prefab with the OSRS model set up and the saved loadout.
        protected override void InitializeDisplayPrefab()
        {
            base.InitializeDisplayPrefab();
            // If there is no display prefab or LoadData returns false, the method returns here and
            // the lobby keeps the base display unchanged.
            if (displayPrefab == null || !AdventurerOsrsModel.LoadData()) return;

            // The name is bodyName with every "Body" removed plus "Display", so
            // "OSRSAdventurerBody" gives "OSRSAdventurerDisplay"; the last argument false keeps
            // the clone off network registration.
            displayPrefab = PrefabAPI.InstantiateClone(displayPrefab, bodyName.Replace("Body", "") + "Display", false);
            AdventurerOsrsModel.SetupPrefab(displayPrefab, displayPrefab.GetComponent<CharacterModel>());
            // The clone, not the base display, now gets the OSRS model setup and the lobby loadout
            // component, and displayPrefab points at it from here on.
            displayPrefab.AddComponent<AdventurerLobbyLoadout>();
        }

        /// <summary>
        /// Gameplay components go on the body prefab, while the item display toggle goes on the
        /// model object, where the CharacterModel lives.
        /// </summary>
        private void AdditionalBodySetup()
        {
            AddHitboxes();

            bodyPrefab.AddComponent<AdventurerStyleController>();
            bodyPrefab.AddComponent<AdventurerPrayerSound>();
            bodyPrefab.AddComponent<AdventurerEmotes>();
            characterModelObject.AddComponent<AdventurerItemDisplayToggle>();
        }

        public void AddHitboxes()
        {
            // Builds the "SwordGroup" from the model child named "SwordHitbox"; AddWhipHitbox then
            // looks up that same child to size the whip.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");
            AddWhipHitbox();
        }

        /// The Abyssal whip's hitbox is built from the sword hitbox's bounds in model space:
        /// twice the reach, a narrower strip, starting no further back than the model's front.
        private void AddWhipHitbox()
        {
            // A missing ChildLocator and a missing SwordHitbox child lead to the same error path,
            // and then no "WhipGroup" is created.
            var locator = characterModelObject.GetComponent<ChildLocator>();
            Transform swordHitbox = locator ? locator.FindChild("SwordHitbox") : null;
            if (!swordHitbox) { Log.Error("SwordHitbox nao encontrada: Abyssal whip sem hitbox"); return; }

            Transform model = characterModelObject.transform;
            // Start at the infinities so the first corner overwrites both min and max.
            Vector3 min = Vector3.positiveInfinity;
            Vector3 max = Vector3.negativeInfinity;
            // The eight corners of the sword hitbox's unit box, taken into model space.
            for (int corner = 0; corner < 8; corner++)
            {
                // The three low bits of corner choose the sign on x, y and z; for example corner 5
                // (binary 101) gives (0.5, -0.5, 0.5). A hitbox box is a unit cube under its
                // transform, so these eight points are its corners.
                Vector3 local = new Vector3((corner & 1) == 0 ? -0.5f : 0.5f, (corner & 2) == 0 ? -0.5f : 0.5f, (corner & 4) == 0 ? -0.5f : 0.5f);
                // Sword-local to world to model-local; the min and max that follow are therefore
                // an axis-aligned box in model space, even when the sword hitbox is rotated.
                Vector3 point = model.InverseTransformPoint(swordHitbox.TransformPoint(local));
                min = Vector3.Min(min, point);
                max = Vector3.Max(max, point);
            }

            // The whip never starts behind the model's origin plane: a sword box reaching back to
            // z -0.3 gives front 0, and one starting at z 0.5 gives front 0.5.
            float front = Mathf.Max(0f, min.z);
            // Scales the sword's far edge. If max.z were 2.5 and the factor were 2, reach would be
            // 5, and the whip would run from front 0.5 to 5.
            float reach = max.z * AdventurerStaticValues.whipHitboxReach;
            Vector3 scale = model.lossyScale;
            // This happens when the scaled far edge does not pass front, for example when the
            // sword box lies wholly at negative z; a new box would then have zero or negative
            // depth.
            if (reach <= front)
            {
                Log.Warning("SwordHitbox fora da frente do modelo: a Abyssal whip usa a mesma hitbox da Dragon Scimitar");
                // In this fallback the whip group reuses the sword's own transform, so both
                // weapons hit the same volume.
                Prefabs.SetupHitBoxGroup(characterModelObject, "WhipGroup", new[] { swordHitbox });
                // Width and depth are the model-space extents multiplied per axis by the model's
                // lossyScale, which turns model units into world units along x and z.
                AdventurerAssets.SetWhipSwingSize((max.x - min.x) * scale.x, (max.z - min.z) * scale.z);
                return;
            }

            var whip = new GameObject("WhipHitbox");
            whip.transform.SetParent(model, false);
            // Centred between front and reach along z and on the sword box's centre in x and y;
            // with the numbers above, z is (0.5 + 5) / 2 = 2.75.
            whip.transform.localPosition = new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (front + reach) * 0.5f);
            // Identity rotation keeps the box aligned with the model axes, which is the frame the
            // bounds were measured in.
            whip.transform.localRotation = Quaternion.identity;
            // Because the hitbox is a unit cube, the local scale is the box's size in model units:
            // the sword width times whipHitboxWidth, the full sword height, and reach - front deep
            // (4.5 in the example).
            whip.transform.localScale = new Vector3((max.x - min.x) * AdventurerStaticValues.whipHitboxWidth, max.y - min.y, reach - front);
            Prefabs.SetupHitBoxGroup(characterModelObject, "WhipGroup", new[] { whip.transform });
            // Swing size is handed over in world units, computed the same way as in the fallback,
            // so AdventurerAssets gets comparable numbers from both paths.
            AdventurerAssets.SetWhipSwingSize(whip.transform.localScale.x * scale.x, whip.transform.localScale.z * scale.z);
            Log.Info("hitbox (m): SwordHitbox " + Vector3.Scale(max - min, scale).ToString("F2") + " ate z " + (max.z * scale.z).ToString("F2") + "; WhipHitbox " + Vector3.Scale(whip.transform.localScale, scale).ToString("F2") + " ate z " + (reach * scale.z).ToString("F2"));
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are cleared first so the body ends up with exactly these three.
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            // "Body" runs GenericCharacterMain and starts in SpawnTeleporterState.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            // The skill defs below target "Weapon" and "Aux" by name, so these strings must match
            // their activationStateMachineName values; two machines let a style switch or prayer
            // on "Aux" run while an attack occupies "Weapon".
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Aux", null, null, true, true);
        }

        #region Skills

        private static Sprite Icon(string name) => OsrsSprites.Load(name);

        /// <summary>
        /// Cache for Portrait(); it stays null while the sprite fails to load, so each call retries
        /// the load.
        /// </summary>
        private Texture portrait;

        private Texture Portrait()
        {
            // A missing sprite leaves portrait null rather than throwing.
            if (!portrait) { var s = Icon("portrait"); portrait = s ? s.texture : null; }
            return portrait;
        }

        public override void InitializeSkills()
        {
            // The generic skills are cleared before rebuilding. The order below matters:
            // AddPrimarySkills fills the weapon skillDef links that AddLoadoutRows reads.
            Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
            AddLoadoutRows();
        }

        private void AddPassiveSkill()
        {
            // Assumes the body prefab already has a SkillLocator; the passive is a display-only
            // entry with its own name, description and icon.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "GARMEVIO_ADVENTURER_PASSIVE_NAME",
                skillDescriptionToken = "GARMEVIO_ADVENTURER_PASSIVE_DESCRIPTION",
                icon = Icon("icon_passive")
            };
        }

        private void AddPrimarySkills()
        {
            GenericSkill primarySlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // The primary slot is hidden in loadout selection; the actual weapon choice is made in
            // the per-style rows built later.
            primarySlot.hideInLoadoutSelect = true;

            SteppedPrimarySkillDef basicAttack = Skills.CreateSkillDef<SteppedPrimarySkillDef>(new SkillDefInfo("AdventurerBasicAttack", "GARMEVIO_ADVENTURER_PRIMARY_BASIC_NAME", "GARMEVIO_ADVENTURER_PRIMARY_BASIC_DESCRIPTION", Icon("icon_basic_attack"), new SerializableEntityStateType(typeof(SlashCombo)), "Weapon", true));
            basicAttack.stepCount = 2; basicAttack.stepGraceDuration = 0.5f;
            basicAttack.keywordTokens = new string[0];
            // Only basicAttack goes into the primary family. Every other primary def made below is
            // reachable only through the loadout rows.
            Skills.AddPrimarySkills(bodyPrefab, basicAttack);
            // basicAttack points at the Dragon scimitar but is not stored as its skillDef; the
            // next def, slash, takes that link.
            basicAttack.weapon = AdventurerWeapons.dragonScimitar;

            SteppedPrimarySkillDef slash = Skills.CreateSkillDef<SteppedPrimarySkillDef>(new SkillDefInfo("AdventurerSlash", "GARMEVIO_ADVENTURER_PRIMARY_SLASH_NAME", "GARMEVIO_ADVENTURER_PRIMARY_SLASH_DESCRIPTION", Icon("icon_scimitar"), new SerializableEntityStateType(typeof(SlashCombo)), "Weapon", true));
            slash.stepCount = 2; slash.stepGraceDuration = 0.5f;
            // The two-way link (def to weapon, weapon to def) is what AddLoadoutRows later relies
            // on when it reads AdventurerWeapons.dragonScimitar.skillDef.
            slash.weapon = AdventurerWeapons.dragonScimitar; AdventurerWeapons.dragonScimitar.skillDef = slash;

            PrimarySkillDef arrow = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerArrow", "GARMEVIO_ADVENTURER_PRIMARY_ARROW_NAME", "GARMEVIO_ADVENTURER_PRIMARY_ARROW_DESCRIPTION", Icon("icon_shortbow"), new SerializableEntityStateType(typeof(FireArrow)), "Weapon", true));
            arrow.weapon = AdventurerWeapons.magicShortbow; AdventurerWeapons.magicShortbow.skillDef = arrow;

            PrimarySkillDef blowpipe = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerToxicBlowpipe", "GARMEVIO_ADVENTURER_PRIMARY_BLOWPIPE_NAME", "GARMEVIO_ADVENTURER_PRIMARY_BLOWPIPE_DESCRIPTION", Icon("icon_toxic_blowpipe"), new SerializableEntityStateType(typeof(FireBlowpipe)), "Weapon", true));
            blowpipe.weapon = AdventurerWeapons.toxicBlowpipe; AdventurerWeapons.toxicBlowpipe.skillDef = blowpipe;

            PrimarySkillDef crossbow = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerArmadylCrossbow", "GARMEVIO_ADVENTURER_PRIMARY_CROSSBOW_NAME", "GARMEVIO_ADVENTURER_PRIMARY_CROSSBOW_DESCRIPTION", Icon("icon_armadyl_crossbow"), new SerializableEntityStateType(typeof(FireCrossbow)), "Weapon", true));
            crossbow.weapon = AdventurerWeapons.armadylCrossbow; AdventurerWeapons.armadylCrossbow.skillDef = crossbow;

            PrimarySkillDef chins = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerChinchompa", "GARMEVIO_ADVENTURER_PRIMARY_CHINCHOMPA_NAME", "GARMEVIO_ADVENTURER_PRIMARY_CHINCHOMPA_DESCRIPTION", Icon("icon_chinchompa"), new SerializableEntityStateType(typeof(FireChinchompa)), "Weapon", true));
            chins.weapon = AdventurerWeapons.chinchompa; AdventurerWeapons.chinchompa.skillDef = chins;

            PrimarySkillDef fireBolt = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerFireBolt", "GARMEVIO_ADVENTURER_PRIMARY_BOLT_NAME", "GARMEVIO_ADVENTURER_PRIMARY_BOLT_DESCRIPTION", Icon("icon_surge"), new SerializableEntityStateType(typeof(FireBolt)), "Weapon", false));
            fireBolt.weapon = AdventurerWeapons.fireSurge; AdventurerWeapons.fireSurge.skillDef = fireBolt;

            PrimarySkillDef earthSurge = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerEarthSurge", "GARMEVIO_ADVENTURER_PRIMARY_EARTH_SURGE_NAME", "GARMEVIO_ADVENTURER_PRIMARY_EARTH_SURGE_DESCRIPTION", Icon("icon_earth_surge"), new SerializableEntityStateType(typeof(FireEarthSurge)), "Weapon", false));
            earthSurge.weapon = AdventurerWeapons.earthSurge; AdventurerWeapons.earthSurge.skillDef = earthSurge;

            PrimarySkillDef waterSurge = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerWaterSurge", "GARMEVIO_ADVENTURER_PRIMARY_WATER_SURGE_NAME", "GARMEVIO_ADVENTURER_PRIMARY_WATER_SURGE_DESCRIPTION", Icon("icon_water_surge"), new SerializableEntityStateType(typeof(FireWaterSurge)), "Weapon", false));
            waterSurge.weapon = AdventurerWeapons.waterSurge; AdventurerWeapons.waterSurge.skillDef = waterSurge;

            PrimarySkillDef windSurge = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerWindSurge", "GARMEVIO_ADVENTURER_PRIMARY_WIND_SURGE_NAME", "GARMEVIO_ADVENTURER_PRIMARY_WIND_SURGE_DESCRIPTION", Icon("icon_wind_surge"), new SerializableEntityStateType(typeof(FireWindSurge)), "Weapon", false));
            windSurge.weapon = AdventurerWeapons.windSurge; AdventurerWeapons.windSurge.skillDef = windSurge;

            PrimarySkillDef sanguinesti = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerSanguinestiStaff", "GARMEVIO_ADVENTURER_PRIMARY_SANGUINESTI_NAME", "GARMEVIO_ADVENTURER_PRIMARY_SANGUINESTI_DESCRIPTION", Icon("icon_sanguinesti_staff"), new SerializableEntityStateType(typeof(FireSanguinesti)), "Weapon", false));
            sanguinesti.weapon = AdventurerWeapons.sanguinestiStaff; AdventurerWeapons.sanguinestiStaff.skillDef = sanguinesti;

            PrimarySkillDef tumekens = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerTumekensShadow", "GARMEVIO_ADVENTURER_PRIMARY_TUMEKENS_NAME", "GARMEVIO_ADVENTURER_PRIMARY_TUMEKENS_DESCRIPTION", Icon("icon_tumekens_shadow"), new SerializableEntityStateType(typeof(FireTumekensShadow)), "Weapon", false));
            tumekens.weapon = AdventurerWeapons.tumekensShadow; AdventurerWeapons.tumekensShadow.skillDef = tumekens;

            PrimarySkillDef whip = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerWhip", "GARMEVIO_ADVENTURER_PRIMARY_WHIP_NAME", "GARMEVIO_ADVENTURER_PRIMARY_WHIP_DESCRIPTION", Icon("icon_abyssal_whip"), new SerializableEntityStateType(typeof(WhipAttack)), "Weapon", true));
            whip.weapon = AdventurerWeapons.abyssalWhip; AdventurerWeapons.abyssalWhip.skillDef = whip;

            PrimarySkillDef maul = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerMaul", "GARMEVIO_ADVENTURER_PRIMARY_MAUL_NAME", "GARMEVIO_ADVENTURER_PRIMARY_MAUL_DESCRIPTION", Icon("icon_elder_maul"), new SerializableEntityStateType(typeof(MaulAttack)), "Weapon", true));
            // Only the maul and Ice Barrage set keyword tokens in this file.
            maul.keywordTokens = new[] { "KEYWORD_AGILE", "KEYWORD_STUNNING" };
            maul.weapon = AdventurerWeapons.elderMaul; AdventurerWeapons.elderMaul.skillDef = maul;

            PrimarySkillDef blade = Skills.CreateSkillDef<PrimarySkillDef>(new SkillDefInfo("AdventurerColossalBlade", "GARMEVIO_ADVENTURER_PRIMARY_COLOSSAL_NAME", "GARMEVIO_ADVENTURER_PRIMARY_COLOSSAL_DESCRIPTION", Icon("icon_colossal_blade"), new SerializableEntityStateType(typeof(ColossalBladeAttack)), "Weapon", true));
            blade.weapon = AdventurerWeapons.colossalBlade; AdventurerWeapons.colossalBlade.skillDef = blade;
        }

        private void AddSecondarySkills()
        {
            GenericSkill secondarySlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            secondarySlot.hideInLoadoutSelect = true;

            // requiredStock and stockToConsume are both 0, so activating the special never needs
            // or spends a stock; the single stock only recharges over specEnergyRegenTime.
            SkillDef specialAttack = Skills.CreateSkillDef<SpecialAttackSkillDef>(new SkillDefInfo
            {
                skillName = "AdventurerSpecialAttack",
                skillNameToken = "GARMEVIO_ADVENTURER_SECONDARY_SPEC_NAME",
                skillDescriptionToken = "GARMEVIO_ADVENTURER_SECONDARY_SPEC_DESCRIPTION",
                skillIcon = Icon("icon_special_attack"),

                activationState = new SerializableEntityStateType(typeof(SpecialAttack)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = AdventurerStaticValues.specEnergyRegenTime,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 0,
                stockToConsume = 0,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false,
            });

            // Set after creation because it is a field on the returned def, not part of
            // SkillDefInfo.
            specialAttack.hideStockCount = true;

            Skills.AddSecondarySkills(bodyPrefab, specialAttack);
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Runs on "Aux" with no recharge. mustKeyPress means holding the key does not keep
            // switching, and the skill does not cancel sprinting.
            SkillDef switchStyle = Skills.CreateSkillDef<SwitchStyleSkillDef>(new SkillDefInfo
            {
                skillName = "AdventurerSwitchStyle",
                skillNameToken = "GARMEVIO_ADVENTURER_UTILITY_SWITCH_NAME",
                skillDescriptionToken = "GARMEVIO_ADVENTURER_UTILITY_SWITCH_DESCRIPTION",
                skillIcon = Icon("icon_switch_to_ranged"),

                activationState = new SerializableEntityStateType(typeof(SwitchStyle)),
                activationStateMachineName = "Aux",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 0,
                stockToConsume = 0,

                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });

            Skills.AddUtilitySkills(bodyPrefab, switchStyle);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Style Prayer needs and spends its one stock, so after each use it waits the full
            // prayerCooldown.
            SkillDef stylePrayer = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AdventurerStylePrayer",
                skillNameToken = "GARMEVIO_ADVENTURER_SPECIAL_PRAYER_NAME",
                skillDescriptionToken = "GARMEVIO_ADVENTURER_SPECIAL_PRAYER_DESCRIPTION",
                skillIcon = Icon("icon_prayer"),

                activationState = new SerializableEntityStateType(typeof(StylePrayer)),
                activationStateMachineName = "Aux",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = AdventurerStaticValues.prayerCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });

            // Only Style Prayer enters the special family here; Quick Prayers is built the same
            // way but handed to the scepter registration below instead.
            Skills.AddSpecialSkills(bodyPrefab, stylePrayer);

            SkillDef quickPrayers = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AdventurerQuickPrayers",
                skillNameToken = "GARMEVIO_ADVENTURER_SPECIAL_QUICK_PRAYERS_NAME",
                skillDescriptionToken = "GARMEVIO_ADVENTURER_SPECIAL_QUICK_PRAYERS_DESCRIPTION",
                skillIcon = Icon("icon_quick_prayers"),

                activationState = new SerializableEntityStateType(typeof(QuickPrayers)),
                activationStateMachineName = "Aux",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = AdventurerStaticValues.quickPrayerCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });

            // Alternate Skill: scepter only; without it Quick Prayers just isn't on the skillset.
            AdventurerScepter.Register(quickPrayers, bodyName, stylePrayer);
        }

        /// <summary>
        /// Every spec def is built before any row is added, because the same def objects go both
        /// into defaultSpecs and into the spec rows.
        /// </summary>
        private void AddLoadoutRows()
        {
            // Default specs, one per style.
            SkillDef dragonClaws = CreateSpecSkillDef("AdventurerSpecDragonClaws", "SPEC_DRAGON_CLAWS", "icon_dragon_claws", typeof(MeleeSpecial), AdventurerStaticValues.clawsSpecEnergy, AdventurerWeapons.dragonClawsSpec.sequence, AdventurerWeapons.dragonClawsSpec.model, AdventurerWeapons.dragonClawsSpec.endTime, AdventurerWeapons.Cues(AdventurerWeapons.dragonClawsSpec));
            SkillDef armadylGodsword = CreateSpecSkillDef("AdventurerSpecArmadylGodsword", "SPEC_ARMADYL_GODSWORD", "icon_armadyl_godsword", typeof(ArmadylGodswordSpecial), AdventurerStaticValues.agsSpecEnergy, AdventurerWeapons.armadylGodswordSpec.sequence, AdventurerWeapons.armadylGodswordSpec.model, AdventurerWeapons.armadylGodswordSpec.endTime, AdventurerWeapons.Cues(AdventurerWeapons.armadylGodswordSpec));
            SkillDef dragonDagger = CreateSpecSkillDef("AdventurerSpecDragonDagger", "SPEC_DRAGON_DAGGER", "icon_dragon_dagger", typeof(DragonDaggerSpecial), AdventurerStaticValues.ddsSpecEnergy, AdventurerWeapons.dragonDaggerSpec.sequence, AdventurerWeapons.dragonDaggerSpec.model, AdventurerWeapons.dragonDaggerSpec.endTime, AdventurerWeapons.Cues(AdventurerWeapons.dragonDaggerSpec));
            // Ranged and magic specs pass a fixed sequence name and a sequence end of 0, while the
            // melee specs take all three values from their AdventurerWeapons entries.
            SkillDef venator = CreateSpecSkillDef("AdventurerSpecVenatorBow", "SPEC_VENATOR_BOW", "icon_venator_bow", typeof(RangedSpecial), AdventurerStaticValues.venatorSpecEnergy, "bow", AdventurerOsrsModel.Weapon.VenatorBow, 0f, RangedSpecial.LobbyCues());
            SkillDef darkBow = CreateSpecSkillDef("AdventurerSpecDarkBow", "SPEC_DARK_BOW", "icon_dark_bow", typeof(DarkBowSpecial), AdventurerStaticValues.darkBowSpecEnergy, "bow", AdventurerOsrsModel.Weapon.DarkBow, 0f, DarkBowSpecial.LobbyCues());
            SkillDef ballista = CreateSpecSkillDef("AdventurerSpecHeavyBallista", "SPEC_HEAVY_BALLISTA", "icon_heavy_ballista", typeof(BallistaSpecial), AdventurerStaticValues.ballistaSpecEnergy, "ballista_spec", AdventurerOsrsModel.Weapon.HeavyBallista, 0f, BallistaSpecial.LobbyCues());
            // The barrages pass null for the weapon model, so they use no model override.
            SkillDef iceBarrage = CreateSpecSkillDef("AdventurerSpecIceBarrage", "SPEC_ICE_BARRAGE", "icon_ice_barrage", typeof(MagicSpecial), AdventurerStaticValues.barrageSpecEnergy, "cast_barrage", null, 0f, MagicSpecial.LobbyCues());
            iceBarrage.keywordTokens = new[] { "KEYWORD_FREEZING" };
            SkillDef bloodBarrage = CreateSpecSkillDef("AdventurerSpecBloodBarrage", "SPEC_BLOOD_BARRAGE", "icon_blood_barrage", typeof(BloodBarrageSpecial), AdventurerStaticValues.barrageSpecEnergy, "cast_barrage", null, 0f, BloodBarrageSpecial.LobbyCues());
            SkillDef shadowBarrage = CreateSpecSkillDef("AdventurerSpecShadowBarrage", "SPEC_SHADOW_BARRAGE", "icon_shadow_barrage", typeof(ShadowBarrageSpecial), AdventurerStaticValues.barrageSpecEnergy, "cast_barrage", null, 0f, ShadowBarrageSpecial.LobbyCues());
            SkillDef smokeBarrage = CreateSpecSkillDef("AdventurerSpecSmokeBarrage", "SPEC_SMOKE_BARRAGE", "icon_smoke_barrage", typeof(SmokeBarrageSpecial), AdventurerStaticValues.barrageSpecEnergy, "cast_barrage", null, 0f, SmokeBarrageSpecial.LobbyCues());
            SkillDef volatileStaff = CreateSpecSkillDef("AdventurerSpecVolatileNightmareStaff", "SPEC_VOLATILE_NIGHTMARE_STAFF", "icon_volatile_nightmare_staff", typeof(VolatileNightmareStaffSpecial), AdventurerStaticValues.volatileSpecEnergy, "nightmare_spec", AdventurerOsrsModel.Weapon.VolatileNightmareStaff, 0f, VolatileNightmareStaffSpecial.LobbyCues());
            SkillDef sotd = CreateSpecSkillDef("AdventurerSpecToxicStaffOfTheDead", "SPEC_TOXIC_STAFF_OF_THE_DEAD", "icon_toxic_staff_of_the_dead", typeof(ToxicStaffOfTheDeadSpecial), AdventurerStaticValues.sotdSpecEnergy, "sotd_spec", AdventurerOsrsModel.Weapon.ToxicStaffOfTheDead, 0f, ToxicStaffOfTheDeadSpecial.LobbyCues());
            // defaultSpecs is indexed by the integer value of CombatStyle, one default per style.
            AdventurerWeapons.defaultSpecs[(int)CombatStyle.Melee] = dragonClaws;
            AdventurerWeapons.defaultSpecs[(int)CombatStyle.Ranged] = venator;
            AdventurerWeapons.defaultSpecs[(int)CombatStyle.Magic] = iceBarrage;

            // Weapon rows and Combat Spec rows per style.
            AddStyleRows(CombatStyle.Melee, "MELEE",
                new[] { AdventurerWeapons.dragonScimitar.skillDef, AdventurerWeapons.abyssalWhip.skillDef, AdventurerWeapons.elderMaul.skillDef, AdventurerWeapons.colossalBlade.skillDef },
                new[] { dragonClaws, armadylGodsword, dragonDagger });
            AddStyleRows(CombatStyle.Ranged, "RANGED",
                new[] { AdventurerWeapons.magicShortbow.skillDef, AdventurerWeapons.toxicBlowpipe.skillDef, AdventurerWeapons.armadylCrossbow.skillDef, AdventurerWeapons.chinchompa.skillDef },
                new[] { venator, darkBow, ballista });
            AddStyleRows(CombatStyle.Magic, "MAGIC",
                new[] { AdventurerWeapons.fireSurge.skillDef, AdventurerWeapons.earthSurge.skillDef, AdventurerWeapons.waterSurge.skillDef, AdventurerWeapons.windSurge.skillDef, AdventurerWeapons.sanguinestiStaff.skillDef, AdventurerWeapons.tumekensShadow.skillDef },
                new[] { iceBarrage, bloodBarrage, shadowBarrage, smokeBarrage, volatileStaff, sotd });
        }

        /// Each style gets its own weapon row and spec row on the loadout screen.
        private void AddStyleRows(CombatStyle style, string token, SkillDef[] weapons, SkillDef[] specs)
        {
            // Row names come from AdventurerStyleController's arrays indexed by style, so those
            // arrays and CombatStyle must line up; a token of "MELEE" gives the title
            // "GARMEVIO_ADVENTURER_LOADOUT_MELEE_WEAPON".
            AddLoadoutRow(AdventurerStyleController.weaponRowNames[(int)style], "LOADOUT_" + token + "_WEAPON", weapons);
            AddLoadoutRow(AdventurerStyleController.specRowNames[(int)style], "LOADOUT_" + token + "_SPEC", specs);
        }

        private void AddLoadoutRow(string rowName, string titleToken, SkillDef[] variants)
        {
            // Each call adds a new GenericSkill with its own family to the body prefab.
            GenericSkill row = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, rowName, true);
            row.loadoutTitleToken = ADVENTURER_PREFIX + titleToken;
            // The first def in variants is the first entry in the family, for example the
            // scimitar's slash for the melee weapon row.
            Skills.AddSkillsToFamily(row.skillFamily, variants);
        }

        /// <summary>
        /// Generic spec skill definition: energy cost, recharge, anim sequence, weapon model
        /// override, sequence end and cues.
        /// </summary>
        private SkillDef CreateSpecSkillDef(string skillName, string token, string icon, Type state, float energyCost, string sequence, AdventurerOsrsModel.Weapon? model, float sequenceEnd, AdventurerActionCue[] cues)
        {
            // For token "SPEC_DRAGON_CLAWS", the name token becomes
            // "GARMEVIO_ADVENTURER_SPEC_DRAGON_CLAWS_NAME". The recharge interval is derived from
            // the energy cost through SpecRecharge, so costlier specs get a different interval
            // from the same formula.
            SpecMarkerSkillDef def = Skills.CreateSkillDef<SpecMarkerSkillDef>(new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = ADVENTURER_PREFIX + token + "_NAME",
                skillDescriptionToken = ADVENTURER_PREFIX + token + "_DESCRIPTION",
                skillIcon = Icon(icon),

                activationState = new SerializableEntityStateType(state),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = AdventurerStaticValues.SpecRecharge(energyCost),
                isCombatSkill = true,
            });
            // These fields live on SpecMarkerSkillDef itself, so they are set on the returned
            // object after creation.
            def.energyCost = energyCost;
            def.sequence = sequence;
            def.model = model;
            def.sequenceEnd = sequenceEnd;
            def.cues = cues;
            return def;
        }
        #endregion

        #region Skins

        public override void InitializeSkins()
        {
            // The skin controller goes on the prefab's CharacterModel object. Both skins below use
            // the same default renderer infos.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            CharacterModel.RendererInfo[] defaultRendererInfos = prefabCharacterModel.baseRendererInfos;



            List<SkinDef> skins = new List<SkinDef>();

            // The default skin is added first, so it is index 0 in the controller's array.
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN", Icon("skin_default"), defaultRendererInfos, prefabCharacterModel.gameObject);
            skins.Add(defaultSkin);

            skins.Add(Skins.CreateSkinDef("GARMEVIO_ADVENTURER_ONE_DEFENCE_SKIN_NAME", Icon("skin_one_defence"), defaultRendererInfos, prefabCharacterModel.gameObject));



            // The array is built once here and shared below with the display controller.
            skinController.skins = skins.ToArray();

            //The lobby display's CharacterModel gets a ModelSkinController with the same skins.
            CharacterModel displayModel = displayPrefab ? displayPrefab.GetComponentInChildren<CharacterModel>(true) : null;
            if (displayModel)
            {
                ModelSkinController displaySkinController = displayModel.GetComponent<ModelSkinController>();
                if (!displaySkinController) displaySkinController = displayModel.gameObject.AddComponent<ModelSkinController>();
                // Assigns the same array reference, so both controllers list the skins in the same
                // order.
                displaySkinController.skins = skinController.skins;
            }
            else
                Log.Warning("display do lobby sem CharacterModel: fica sem ModelSkinController");
        }
        #endregion

        #region Character Master
        public override void InitializeCharacterMaster()
        {
            // The AI master is built from the finished body prefab under masterName.
            AdventurerAI.Init(bodyPrefab, masterName);
        }
        #endregion

        private void AddHooks()
        {
            // RecalculateStatsAPI raises this event for every body, so the handler below must
            // check buffs rather than assume the sender is an Adventurer.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            AdventurerSpecBar.Hook();
            AdventurerHitsplats.Hook();
            AdventurerHurtSound.Hook();
            AdventurerLevelUp.Hook();
            AdventurerTeleport.Hook();
            AdventurerShrineMessage.Hook();
            AdventurerSurgeBurn.Hook();
            AdventurerBlowpipeVenom.Hook();
            AdventurerRubyBolt.Hook();
            AdventurerEarthSurge.Hook();
            AdventurerWindSurge.Hook();
            AdventurerSplash.Hook();
            AdventurerSanguinestiHeal.Hook();
            AdventurerBarrageImpact.Hook();
            AdventurerPowerOfDeath.Hook();
            AdventurerColossalBlade.Hook();
            AdventurerQuickPrayers.Hook();
            AdventurerBuffTooltips.Hook();
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Each check is independent, so a body holding several of these buffs gets all their
            // effects added together.
            if (sender.HasBuff(AdventurerBuffs.meleeStyleBuff)) { args.armorAdd += AdventurerStaticValues.meleeArmorBonus; args.moveSpeedMultAdd += AdventurerStaticValues.meleeMoveSpeedBonus; }
            if (sender.HasBuff(AdventurerBuffs.rangedStyleBuff)) args.moveSpeedMultAdd += AdventurerStaticValues.rangedMoveSpeedBonus;
            // The cooldown multiplier is multiplied, not added: if the magic and Augury
            // multipliers were 0.85 and 0.7, a body with both would get 0.85 × 0.7 = 0.595 of its
            // normal cooldowns.
            if (sender.HasBuff(AdventurerBuffs.magicStyleBuff)) args.allSkills.cooldownMultiplier *= AdventurerStaticValues.magicCooldownMultiplier; //-15% across ALL cooldowns: utility and special included (multiplicative product).
            //Piety and Rigour: +25% damage and +50 armour/+25 crit.
            if (sender.HasBuff(AdventurerBuffs.pietyBuff))
            {
                // Piety, Rigour and Augury each add the same prayerDamageBonus, so two of them at
                // once would add it twice.
                args.damageMultAdd += AdventurerStaticValues.prayerDamageBonus;
                args.armorAdd += AdventurerStaticValues.pietyArmorBonus;
            }

            if (sender.HasBuff(AdventurerBuffs.rigourBuff))
            {
                args.damageMultAdd += AdventurerStaticValues.prayerDamageBonus;
                args.critAdd += AdventurerStaticValues.rigourCritBonus; //+25 percentage points.
            }
            if (sender.HasBuff(AdventurerBuffs.auguryBuff))
            {
                args.damageMultAdd += AdventurerStaticValues.prayerDamageBonus;
                args.allSkills.cooldownMultiplier *= AdventurerStaticValues.auguryCooldownMultiplier; //30% less cooldown across all abilities (product with the magic style when both are active).
            }
            // The armour reduction is subtracted with no floor in this method.
            if (sender.HasBuff(AdventurerBuffs.earthSurgeDebuff)) args.armorAdd -= AdventurerStaticValues.earthSurgeArmorReduction; //Earth Surge: armour down.

            //Shadow Barrage: less outgoing damage and -50% movement; the scepter version doubles the damage cut.
            if (sender.HasBuff(AdventurerBuffs.shadowBarrageScepterDebuff)) { args.damageMultAdd -= AdventurerStaticValues.shadowBarrageDamageReduction * AdventurerStaticValues.scepterBarrageMultiplier; args.moveSpeedReductionMultAdd += AdventurerStaticValues.shadowBarrageSlow; }
            else if (sender.HasBuff(AdventurerBuffs.shadowBarrageDebuff)) { args.damageMultAdd -= AdventurerStaticValues.shadowBarrageDamageReduction; args.moveSpeedReductionMultAdd += AdventurerStaticValues.shadowBarrageSlow; }
        }
    }
}
