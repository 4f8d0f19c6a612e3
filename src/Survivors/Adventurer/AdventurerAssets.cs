/*
 * Builds, once at load time, the Adventurer's projectile prefabs, effect prefabs and network sound
 * events, and keeps them in public static fields for other code to read. Init stores the asset
 * bundle and runs the builders in a fixed order. First come sounds and melee swings, then base
 * tracers and barrage area effects, then projectiles cloned from game prefabs, and last the
 * spotanim visuals and extra effects that attach to those projectiles. Most builders clone a game
 * prefab, strip its sounds, reconfigure components in place and register the result through
 * Content. When a source asset is missing, the builder logs it and leaves its field null, and
 * later steps check for that null. Shared helpers handle homing, ghost prefab swapping, particle
 * rescaling and fitting a pillar effect to a radius.
 */
using HG;
using OldSchoolRain.Modules;
using OldSchoolRain.Modules.Osrs;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using RoR2;
using RoR2.Audio;
using R2API;
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2.Projectile;
using System.Linq;
using System.Reflection;

namespace OldSchoolRain.Survivors.Adventurer
{
    /// <summary>
    /// Static holder whose fields are all assigned by Init. Reading any of them before Init runs
    /// gives null, or, for the four barrage arrays, slots that are still null.
    /// </summary>
    public static class AdventurerAssets
    {
        // particle effects
        public static GameObject swordSwingEffect;
        /// <summary>
        /// Clone of swordSwingEffect made in CreateWhipSwing. It stays null when the sword swing
        /// did not load. SetWhipSwingSize can reshape its trail afterwards.
        /// </summary>
        public static GameObject whipSwingEffect;
        /// <summary>
        /// Clone of the sword swing with its trail turned a quarter turn and its particles halved.
        /// It stays null when the sword swing or its SwingTrail child is missing, as the warning in
        /// CreateMaulSwing reports.
        /// </summary>
        public static GameObject maulSwingEffect;
        public static GameObject swordHitImpactEffect;
        /// <summary>
        /// Loaded from the game's addressables in Init and may be null if that load fails.
        /// </summary>
        public static NetworkSoundEventDef swordHitSoundEvent;

        /// <summary>
        /// Yields NetworkSoundEventIndex.Invalid when the sound def did not load, so callers get a
        /// usable index value instead of reading .index on a missing object.
        /// </summary>
        public static NetworkSoundEventIndex SwordHitSound => swordHitSoundEvent ? swordHitSoundEvent.index : NetworkSoundEventIndex.Invalid;

        // projectiles
        public static GameObject arrowTracerEffect;
        /// <summary>
        /// Init first points this at the same object as arrowTracerEffect. CreateVenatorTracer
        /// replaces it only when a spotanim tracer can actually be built.
        /// </summary>
        public static GameObject venatorTracerEffect;
        public static GameObject arrowProjectile;
        public static GameObject venatorProjectile;
        /// <summary>
        /// Two bounce sounds, created and registered by name in Init.
        /// </summary>
        public static NetworkSoundEventDef[] venatorBounceSounds;
        public static GameObject blowpipeProjectile;
        public static GameObject crossbowProjectile;
        /// <summary>
        /// Red and black chinchompas are built by the same CreateChinchompaProjectile call and
        /// differ only in prefab name and in the travel spotanim their ghost gets later.
        /// </summary>
        public static GameObject chinchompaProjectile;
        public static GameObject blackChinchompaProjectile;
        public static GameObject chinchompaImpactEffect;
        public static GameObject chinchompaSplashEffect;
        /// <summary>
        /// Carries an AdventurerDamageNumberEffect in addition to the spotanim and sound that every
        /// CreateOsrsEffect prefab gets.
        /// </summary>
        public static GameObject rubyBoltEffect;
        /// <summary>
        /// Falls back to arrowTracerEffect when the dark bow spotanim tracer cannot be built.
        /// </summary>
        public static GameObject darkBowTracerEffect;
        public static GameObject darkBowImpactEffect;
        public static GameObject ballistaProjectile;

        /// <summary>
        /// Cloned from the game's fire bolt. Unlike the other spells, its spotanim ghost also gets
        /// a point light.
        /// </summary>
        public static GameObject magicBoltProjectile;
        public static GameObject earthSurgeProjectile;
        public static GameObject waterSurgeProjectile;
        public static GameObject windSurgeProjectile;
        public static GameObject sanguinestiProjectile;
        public static GameObject tumekensShadowProjectile;

        /// <summary>
        /// Each barrage array has four slots filled by index: slot i belongs to (BarrageElement)i,
        /// because CreateBarrage casts the loop index to the enum. The private name tables below
        /// are read with the same index, so their order has to follow the enum's values.
        /// </summary>
        public static GameObject[] barrageProjectiles = new GameObject[4];
        public static NetworkSoundEventDef[] barrageHitSounds = new NetworkSoundEventDef[4];
        /// <summary>
        /// A slot stays null when its impact spotanim data is missing or when
        /// AdventurerSpotanim.LoadData fails, because CreateOsrsSpotanims then returns before
        /// filling any slot.
        /// </summary>
        public static GameObject[] barrageTargetEffects = new GameObject[4];
        /// <summary>
        /// Init fills these slots one element at a time, each from a different builder. A slot is
        /// null when that builder's source asset could not be found.
        /// </summary>
        public static GameObject[] barrageAreaEffects = new GameObject[4];

        public static GameObject sanguinestiHealEffect;
        public static GameObject volatileImpactEffect;

        public static GameObject waterSplashEffect;
        public static GameObject redemptionEffect;

        /// <summary>
        /// Inserted between "Adventurer" and "Barrage..." to build prefab names. The empty first
        /// entry gives index 0 names such as AdventurerBarrageProjectile, while index 2 gives
        /// AdventurerShadowBarrageProjectile.
        /// </summary>
        private static readonly string[] barrageNames = {"", "Blood", "Shadow", "Smoke" };

        /// <summary>
        /// One sound name per element slot. The loop in Init walks all four entries to create the
        /// matching NetworkSoundEventDefs.
        /// </summary>
        private static readonly string[] barrageHitSoundNames =
        {
            "OsrsBarrageHit",
            "OsrsBloodBarrageHit",
            "OsrsShadowBarrageHit",
            "OsrsSmokeBarrageHit",
        };

        /// <summary>
        /// Spotanim names for the travel ghosts. A slot whose name has no data keeps the ghost it
        /// already had.
        /// </summary>
        private static readonly string[] barrageTravelSpotanims =
        {
            "ice_barrage_travel",
            "blood_blitz_travel",
            "shadow_blitz_travel",
            "smoke_barrage_travel",
        };

        /// <summary>
        /// Per-element flag passed as the last argument of AdventurerSpotanim.AddTo for the travel
        /// ghost. When the flag is false, CreateOsrsSpotanims also offsets the returned anchor by
        /// the model's bounds center.
        /// </summary>
        private static readonly bool[] barrageTravelUpright = { true, false, false, true };

        /// <summary>
        /// Spotanim names used by CreateBarrageTargetEffect to build the effect played on each
        /// barrage target.
        /// </summary>
        private static readonly string[] barrageImpactSpotanims =
        {
            "ice_barrage_impact",
            "blood_barrage_impact",
            "shadow_barrage_impact",
            "smoke_barrage_impact",
        };

        /// <summary>
        /// Reflection handle on ProjectileController's ghostPrefabAddress field, searched among
        /// public and non-public instance fields. It is null when no such field exists, and
        /// GetGhost and SetGhost then skip everything that touches the address.
        /// </summary>
        private static readonly FieldInfo ghostAddressField =
            typeof(ProjectileController).GetField("ghostPrefabAddress", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Kept only for the Asset.LoadEffect calls that load the sword swing and slash impact from
        /// the bundle.
        /// </summary>
        private static AssetBundle _assetBundle;

        /// <summary>
        /// The order of calls here carries dependencies. The sword swing must load before the whip
        /// and maul clones it. Projectiles must exist before CreateOsrsSpotanims gives them ghosts.
        /// CreateRangedEffects and CreateMagicEffects write into chinchompa and water surge
        /// components that the earlier builders added.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // WaitForCompletion blocks until the addressable load finishes. A failed load only
            // logs a warning, and melee hits then get NetworkSoundEventIndex.Invalid through
            // SwordHitSound.
            swordHitSoundEvent = Addressables.LoadAssetAsync<NetworkSoundEventDef>("RoR2/Base/Merc/nseMercSwordImpact.asset").WaitForCompletion();
            if (!swordHitSoundEvent)
            {
                Log.Warning("som do acerto da espada do Mercenary nao encontrado: acerto melee sem som");
            }

            venatorBounceSounds = new[]
            {
                Content.CreateAndAddNetworkSoundEventDef("OsrsVenatorBounce1"),
                Content.CreateAndAddNetworkSoundEventDef("OsrsVenatorBounce2"),
            };

            // barrageHitSounds and barrageHitSoundNames both hold four entries, so index i maps
            // sound name i onto slot i.
            for (int i = 0; i < barrageHitSounds.Length; i++)
            {
                barrageHitSounds[i] = Content.CreateAndAddNetworkSoundEventDef(barrageHitSoundNames[i]);
            }

            // Loaded before CreateWhipSwing and CreateMaulSwing because both clone this prefab and
            // return early when it is null.
            swordSwingEffect = Asset.LoadEffect(_assetBundle, "HenrySwordSwingEffect", true);
            CreateWhipSwing();
            CreateMaulSwing();
            swordHitImpactEffect = Asset.LoadEffect(_assetBundle, "ImpactHenrySlash", "", false);

            // LoadFirst tries the paths in the order given and keeps the first one that loads. If
            // none load, the tracer is null and a warning lists all three paths.
            arrowTracerEffect = LoadFirst(
                "Prefabs/Effects/Tracers/TracerHuntressSnipe",
                "Prefabs/Effects/Tracers/TracerCommandoDefault",
                "Prefabs/Effects/Tracers/TracerGoldGat");

            // May be null when neither path loads. CreateIceBurst then returns null, leaving the
            // ice area slot empty.
            var icePrefab = LoadFirst(
                "Prefabs/Effects/ImpactEffects/AffixWhiteExplosion",
                "Prefabs/Effects/ImpactEffects/IceRingExplosion");
            barrageAreaEffects[(int)BarrageElement.Ice] = CreateIceBurst(icePrefab);
            // Blood keeps the source effect at its own size: a fixed scale of 1 makes
            // ScaleParticles return at once. Smoke is resized by smokeBarrageAreaScale, but only
            // if the cloned effect does not already scale itself.
            barrageAreaEffects[(int)BarrageElement.Blood] = CreateBarrageArea(BarrageElement.Blood,
                "RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab", 1f);
            // The shadow slot uses a pillar effect fitted to the barrage radius. If the pillar
            // asset is missing, it falls back to the darkened smoke area.
            barrageAreaEffects[(int)BarrageElement.Shadow] = CreateShadowPillarArea();
            barrageAreaEffects[(int)BarrageElement.Smoke] = CreateBarrageArea(BarrageElement.Smoke,
                "RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab", AdventurerStaticValues.smokeBarrageAreaScale);

            // Default so the venator tracer field is set even when CreateVenatorTracer later
            // builds nothing.
            venatorTracerEffect = arrowTracerEffect;

            // All projectiles are created before CreateOsrsSpotanims, which looks up their
            // ProjectileControllers to swap in spotanim ghosts.
            CreateArrow();
            CreateVenatorProjectile();
            CreateBlowpipe();
            CreateCrossbow();
            CreateChinchompa();
            CreateBallista();

            CreateMagicBolt();
            CreateSurges();
            CreateBarrage();

            // Runs after every projectile builder and before the two effect builders below.
            CreateOsrsSpotanims();

            // CreateRangedEffects assigns the chinchompa impact and splash effects, and
            // CreateMagicEffects assigns the water splash effect. Each writes into components that
            // the projectile builders above already added.
            CreateRangedEffects();
            CreateMagicEffects();
        }

        /// <summary>
        /// Clones the syringe projectile into the homing arrow. A missing syringe prefab logs an
        /// error and leaves arrowProjectile null.
        /// </summary>
        private static void CreateArrow()
        {
            // Checks the source prefab before cloning so that Asset.CloneProjectilePrefab is never
            // asked for an asset that did not load.
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SyringeProjectile"))
            {
                Log.Error("Projetil SyringeProjectile nao encontrado. A flecha nao vai funcionar.");
                return;
            }

            arrowProjectile = Asset.CloneProjectilePrefab("SyringeProjectile", "AdventurerArrowProjectile");
            SilenceProjectile(arrowProjectile);

            var simple = arrowProjectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = AdventurerStaticValues.arrowSpeed;
                // Fixed three-second lifetime, unlike the venator, whose lifetime comes from
                // AdventurerStaticValues.
                simple.lifetime = 3f;
                simple.updateAfterFiring = true;
            }

            AddHoming(arrowProjectile, AdventurerStaticValues.arrowHomingRange, AdventurerStaticValues.arrowHomingCone, AdventurerStaticValues.arrowHomingTurnSpeed);

            // Reuses an existing single-target impact if the clone already has one, otherwise adds
            // one. In both cases the projectile is destroyed on world hits and when its target is
            // no longer alive.
            var impact = arrowProjectile.GetComponent<ProjectileSingleTargetImpact>();
            if (!impact)
            {
                impact = arrowProjectile.AddComponent<ProjectileSingleTargetImpact>();
            }
            impact.destroyOnWorld = true;
            impact.destroyWhenNotAlive = true;

            Content.AddProjectilePrefab(arrowProjectile);
        }

        /// <summary>
        /// Same setup as CreateArrow, with venator speed, lifetime and homing values, plus an
        /// AdventurerVenatorBounce component.
        /// </summary>
        private static void CreateVenatorProjectile()
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SyringeProjectile"))
            {
                Log.Error("Projetil SyringeProjectile nao encontrado. A Venator Bow nao vai funcionar.");
                return;
            }

            venatorProjectile = Asset.CloneProjectilePrefab("SyringeProjectile", "AdventurerVenatorProjectile");
            SilenceProjectile(venatorProjectile);

            var simple = venatorProjectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = AdventurerStaticValues.venatorSpeed;
                simple.lifetime = AdventurerStaticValues.venatorLifetime;
                simple.updateAfterFiring = true;
            }

            AddHoming(venatorProjectile, AdventurerStaticValues.venatorHomingRange, AdventurerStaticValues.venatorHomingCone, AdventurerStaticValues.venatorHomingTurnSpeed);

            var impact = venatorProjectile.GetComponent<ProjectileSingleTargetImpact>();
            if (!impact)
            {
                impact = venatorProjectile.AddComponent<ProjectileSingleTargetImpact>();
            }
            impact.destroyOnWorld = true;
            impact.destroyWhenNotAlive = true;

            venatorProjectile.AddComponent<AdventurerVenatorBounce>();

            Content.AddProjectilePrefab(venatorProjectile);
        }

        /// <summary>
        /// Shared base for blowpipe, crossbow and chinchompa shots. It returns an unregistered
        /// prefab so each caller can add its own components before calling
        /// Content.AddProjectilePrefab. It returns null when the syringe prefab is missing.
        /// </summary>
        private static GameObject CreateDartProjectile(string prefabName, float speed, float lifetime)
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SyringeProjectile"))
            {
                Log.Error("Projetil SyringeProjectile nao encontrado. " + prefabName + " nao vai funcionar.");
                return null;
            }

            var dart = Asset.CloneProjectilePrefab("SyringeProjectile", prefabName);
            SilenceProjectile(dart);

            var simple = dart.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = speed;
                simple.lifetime = lifetime;
                simple.updateAfterFiring = true;
            }

            // Default homing of 50 range, 6 cone and 20 turn speed. Callers can call AddHoming
            // again to override these values, because AddHoming reuses the components it finds.
            AddHoming(dart, 50f, 6f, 20f);

            var impact = dart.GetComponent<ProjectileSingleTargetImpact>();
            if (!impact)
            {
                impact = dart.AddComponent<ProjectileSingleTargetImpact>();
            }
            impact.destroyOnWorld = true;
            impact.destroyWhenNotAlive = true;

            return dart;
        }

        private static void CreateBlowpipe()
        {
            // The dart's lifetime is a fixed value, while its speed comes from
            // AdventurerStaticValues.
            blowpipeProjectile = CreateDartProjectile("AdventurerBlowpipeProjectile", AdventurerStaticValues.blowpipeDartSpeed, 0.53333336f);
            if (!blowpipeProjectile)
            {
                return;
            }

            // This second AddHoming call finds the components the first call made and rewrites
            // them with the same range 50 and cone 6, so only the turn speed actually changes.
            AddHoming(blowpipeProjectile, 50f, 6f, AdventurerStaticValues.blowpipeHomingTurnSpeed);
            blowpipeProjectile.AddComponent<AdventurerBlowpipeVenom>();

            Content.AddProjectilePrefab(blowpipeProjectile);
        }

        private static void CreateCrossbow()
        {
            crossbowProjectile = CreateDartProjectile("AdventurerCrossbowProjectile", AdventurerStaticValues.crossbowBoltSpeed, 3f);
            if (!crossbowProjectile)
            {
                return;
            }

            // The ruby bolt component is added before registration so the registered prefab
            // includes it.
            crossbowProjectile.AddComponent<AdventurerRubyBolt>();

            Content.AddProjectilePrefab(crossbowProjectile);
        }

        /// <summary>
        /// Each call registers its own prefab, so this method only stores the two results.
        /// </summary>
        private static void CreateChinchompa()
        {
            chinchompaProjectile = CreateChinchompaProjectile("AdventurerChinchompaProjectile");
            blackChinchompaProjectile = CreateChinchompaProjectile("AdventurerBlackChinchompaProjectile");
        }

        /// <summary>
        /// Adds an AdventurerSplash and registers the dart itself, unlike CreateDartProjectile. The
        /// splash's visual effect is left unset here and filled in by CreateRangedEffects.
        /// </summary>
        private static GameObject CreateChinchompaProjectile(string prefabName)
        {
            var dart = CreateDartProjectile(prefabName, AdventurerStaticValues.chinchompaSpeed, 0.8f);
            if (!dart)
            {
                return null;
            }

            var splash = dart.AddComponent<AdventurerSplash>();
            splash.radius = AdventurerStaticValues.chinchompaSplashRadius;
            splash.fraction = AdventurerStaticValues.chinchompaSplashFraction;
            splash.procCoefficient = AdventurerStaticValues.chinchompaSplashProcCoefficient;

            Content.AddProjectilePrefab(dart);
            return dart;
        }

        /// <summary>
        /// Builds the ballista bolt from the syringe with its own speed, one-second lifetime and
        /// homing values. All collision parts are then stripped and an AdventurerBallistaBolt
        /// component is added.
        /// </summary>
        private static void CreateBallista()
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SyringeProjectile"))
            {
                Log.Error("Projetil SyringeProjectile nao encontrado. A Heavy ballista nao vai funcionar.");
                return;
            }

            ballistaProjectile = Asset.CloneProjectilePrefab("SyringeProjectile", "AdventurerBallistaProjectile");
            SilenceProjectile(ballistaProjectile);

            var simple = ballistaProjectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = AdventurerStaticValues.ballistaBoltSpeed;
                simple.lifetime = 1f;
                simple.updateAfterFiring = true;
            }

            AddHoming(ballistaProjectile, AdventurerStaticValues.ballistaRange, AdventurerStaticValues.ballistaHomingCone, AdventurerStaticValues.ballistaHomingTurnSpeed);

            // Removes every single-target impact and every Collider, including colliders on
            // inactive children. The registered prefab therefore has neither a contact impact
            // component nor any collider.
            foreach (var impact in ballistaProjectile.GetComponents<ProjectileSingleTargetImpact>())
            {
                UnityEngine.Object.DestroyImmediate(impact);
            }

            foreach (var collider in ballistaProjectile.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(collider);
            }

            ballistaProjectile.AddComponent<AdventurerBallistaBolt>();

            Content.AddProjectilePrefab(ballistaProjectile);
        }

        /// <summary>
        /// Builds ranged impact effects and attaches the chinchompa ones to the projectiles already
        /// created. The dark bow tracer falls back to the plain arrow tracer when its spotanim is
        /// unavailable.
        /// </summary>
        private static void CreateRangedEffects()
        {
            rubyBoltEffect = CreateOsrsEffect("AdventurerRubyBoltEffect", "ruby_bolt_impact", "OsrsRubyBolt");
            rubyBoltEffect.AddComponent<AdventurerDamageNumberEffect>();

            darkBowImpactEffect = CreateOsrsEffect("AdventurerDarkBowImpact", "dark_bow_impact", "OsrsDarkBowHit");
            chinchompaImpactEffect = CreateOsrsEffect("AdventurerChinchompaImpact", "chinchompa_impact", "OsrsChinchompaExplode");
            // Uses the same spotanim as the impact but an empty sound name, so splash hits on
            // nearby enemies show the burst without replaying the explosion sound.
            chinchompaSplashEffect = CreateOsrsEffect("AdventurerChinchompaSplashEffect", "chinchompa_impact", "");

            // Null projectiles are skipped. For a non-null one, GetComponent<AdventurerSplash>()
            // finds a component because CreateChinchompaProjectile adds it before returning
            // anything other than null.
            foreach (var projectile in new[] { chinchompaProjectile, blackChinchompaProjectile })
            {
                if (projectile)
                {
                    var impact = projectile.GetComponent<ProjectileSingleTargetImpact>();
                    if (impact)
                    {
                        impact.impactEffect = chinchompaImpactEffect;
                    }
                    projectile.GetComponent<AdventurerSplash>().effect = chinchompaSplashEffect;
                }
            }

            // With maxFlightTime 3.7, the tracer's DestroyOnTimer in CreateOsrsTracer runs for 3.7
            // + 0.5 = 4.2 seconds.
            darkBowTracerEffect = CreateOsrsTracer("AdventurerDarkBowTracer", "dark_bow_head_travel", AdventurerStaticValues.darkBowStartSpeed, 3.7f,
                AdventurerStaticValues.darkBowArcHeights, AdventurerStaticValues.darkBowMinArcDistance, AdventurerStaticValues.darkBowSpeedUpTime);
            if (!darkBowTracerEffect)
            {
                darkBowTracerEffect = arrowTracerEffect;
            }
        }

        /// <summary>
        /// Returns a registered effect even when the spotanim data is missing. In that case the
        /// effect has only its sound and a 0.6 s timer and no spotanim visual.
        /// </summary>
        private static GameObject CreateOsrsEffect(string prefabName, string spotanim, string sound, bool followTarget = false)
        {
            var data = AdventurerSpotanim.Get(spotanim);
            var effect = CreateEmptyPrefab(prefabName);

            var effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.soundName = sound;
            effectComponent.applyScale = false;
            // followTarget is true only for the volatile and redemption effects, which attach to
            // the referenced transform instead of staying where they spawn.
            effectComponent.parentToReferencedTransform = followTarget;
            effectComponent.positionAtReferencedTransform = false;

            var attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            var destroy = effect.AddComponent<DestroyOnTimer>();
            // With data.seconds of 1.2 the effect lives 1.3 s. Without data it lives 0.5 + 0.1 =
            // 0.6 s.
            destroy.duration = (data != null ? data.seconds : 0.5f) + 0.1f;
            destroy.resetAgeOnDisable = true;

            if (data != null)
            {
                AdventurerSpotanim.AddTo(effect, spotanim, false, true);
            }

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Clones the fire bolt into a homing single-target spell and gives it an impact effect
        /// that plays hitSound. The prefab is returned unregistered so callers can add components
        /// first. It returns null when the fire bolt prefab is missing.
        /// </summary>
        private static GameObject CreateSpellProjectile(string prefabName, string hitEffectName, string hitSound)
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/MageFireboltBasic"))
            {
                Log.Error("Projetil MageFireboltBasic nao encontrado. " + prefabName + " nao vai funcionar.");
                return null;
            }

            var spell = Asset.CloneProjectilePrefab("MageFireboltBasic", prefabName);
            SilenceProjectile(spell);
            // Resets the cloned fire bolt's damage type to Generic.
            ClearDamageFlags(spell);

            GameObject impactEffect = null;
            var impact = spell.GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                // Captures the impact effect, or failing that the explosion effect, before
                // DestroyImmediate removes the component that holds the reference.
                impactEffect = impact.impactEffect ? impact.impactEffect : impact.explosionEffect;
                UnityEngine.Object.DestroyImmediate(impact);
            }

            var hit = spell.GetComponent<ProjectileSingleTargetImpact>();
            if (!hit)
            {
                hit = spell.AddComponent<ProjectileSingleTargetImpact>();
            }
            hit.destroyOnWorld = true;
            hit.destroyWhenNotAlive = true;
            // CreateSpellSpotanims may later replace this effect with a spotanim impact when that
            // spotanim's data exists.
            hit.impactEffect = CloneEffectWithSound(impactEffect, hitEffectName, hitSound);

            var simple = spell.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = AdventurerStaticValues.boltSpeed;
                simple.lifetime = AdventurerStaticValues.boltLifetime;
                simple.updateAfterFiring = true;
            }

            AddHoming(spell, AdventurerStaticValues.boltHomingRange, AdventurerStaticValues.boltHomingCone, AdventurerStaticValues.boltHomingTurnSpeed);
            return spell;
        }

        private static void CreateMagicBolt()
        {
            // The fire bolt gets AdventurerSurgeBurn before registration. If it failed to clone,
            // registration is skipped and the field stays null.
            magicBoltProjectile = CreateSpellProjectile("AdventurerFireBoltProjectile", "AdventurerSurgeHit", "OsrsSurgeHit");
            if (!magicBoltProjectile)
            {
                return;
            }

            magicBoltProjectile.AddComponent<AdventurerSurgeBurn>();
            Content.AddProjectilePrefab(magicBoltProjectile);
        }

        /// <summary>
        /// Each surge is registered only if it cloned. Components are added before
        /// Content.AddProjectilePrefab, so the registered prefab carries them.
        /// </summary>
        private static void CreateSurges()
        {
            earthSurgeProjectile = CreateSpellProjectile("AdventurerEarthSurgeProjectile",
                "AdventurerEarthSurgeHit", "OsrsEarthSurgeHit");
            if (earthSurgeProjectile)
            {
                earthSurgeProjectile.AddComponent<AdventurerEarthSurge>();
                Content.AddProjectilePrefab(earthSurgeProjectile);
            }

            waterSurgeProjectile = CreateSpellProjectile("AdventurerWaterSurgeProjectile",
                "AdventurerWaterSurgeHit", "OsrsWaterSurgeHit");
            if (waterSurgeProjectile)
            {
                // The splash's visual effect is assigned later in CreateMagicEffects, once
                // waterSplashEffect exists.
                var splash = waterSurgeProjectile.AddComponent<AdventurerSplash>();
                splash.radius = AdventurerStaticValues.waterSplashRadius;
                splash.fraction = AdventurerStaticValues.waterSplashFraction;
                splash.procCoefficient = AdventurerStaticValues.waterSplashProcCoefficient;
                Content.AddProjectilePrefab(waterSurgeProjectile);
            }

            windSurgeProjectile = CreateSpellProjectile("AdventurerWindSurgeProjectile",
                "AdventurerWindSurgeHit", "OsrsWindSurgeHit");
            if (windSurgeProjectile)
            {
                windSurgeProjectile.AddComponent<AdventurerWindSurge>();
                Content.AddProjectilePrefab(windSurgeProjectile);
            }

            sanguinestiProjectile = CreateSpellProjectile("AdventurerSanguinestiProjectile",
                "AdventurerSanguinestiHit", "OsrsDarknessImpact");
            if (sanguinestiProjectile)
            {
                sanguinestiProjectile.AddComponent<AdventurerSanguinestiHeal>();
                Content.AddProjectilePrefab(sanguinestiProjectile);
            }

            // Tumeken's shadow is registered with no extra component, only the shared spell setup.
            tumekensShadowProjectile = CreateSpellProjectile("AdventurerTumekensShadowProjectile",
                "AdventurerTumekensShadowHit", "OsrsDarknessImpact");
            if (tumekensShadowProjectile)
            {
                Content.AddProjectilePrefab(tumekensShadowProjectile);
            }
        }

        /// <summary>
        /// Sets damageType to Generic, replacing whatever the source prefab had. Objects without a
        /// ProjectileDamage are left untouched.
        /// </summary>
        private static void ClearDamageFlags(GameObject projectile)
        {
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damageType = DamageType.Generic;
            }
        }

        /// <summary>
        /// Can be called repeatedly on the same prefab: each part is added only if missing, then
        /// overwritten. The finder searches every 0.1 s only while it has no target, may drop a
        /// target, requires line of sight and includes airborne targets. Steering turns on all
        /// axes.
        /// </summary>
        private static void AddHoming(GameObject projectile, float range, float cone, float turnSpeed)
        {
            if (!projectile.GetComponent<ProjectileTargetComponent>())
            {
                projectile.AddComponent<ProjectileTargetComponent>();
            }

            var finder = projectile.GetComponent<ProjectileDirectionalTargetFinder>();
            if (!finder)
            {
                finder = projectile.AddComponent<ProjectileDirectionalTargetFinder>();
            }
            finder.lookRange = range;
            finder.lookCone = cone;
            finder.targetSearchInterval = 0.1f;
            finder.onlySearchIfNoTarget = true;
            finder.allowTargetLoss = true;
            finder.testLoS = true;
            finder.ignoreAir = false;

            var steer = projectile.GetComponent<ProjectileSteerTowardTarget>();
            if (!steer)
            {
                steer = projectile.AddComponent<ProjectileSteerTowardTarget>();
            }
            steer.rotationSpeed = turnSpeed;
            steer.yAxisOnly = false;
        }

        /// <summary>
        /// Fills all four barrage slots in element order. A slot stays null if the fire bolt prefab
        /// is missing.
        /// </summary>
        private static void CreateBarrage()
        {
            for (int el = 0; el < barrageProjectiles.Length; el++)
            {
                barrageProjectiles[el] = CreateBarrageProjectile((BarrageElement)el);
            }
        }

        private static GameObject CreateBarrageProjectile(BarrageElement element)
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/MageFireboltBasic"))
            {
                Log.Error("Projetil MageFireboltBasic nao encontrado. Os Barrages nao vao funcionar.");
                return null;
            }

            // For example, element index 2 produces AdventurerShadowBarrageProjectile.
            var barrage = Asset.CloneProjectilePrefab("MageFireboltBasic", "Adventurer" + barrageNames[(int)element] + "BarrageProjectile");
            SilenceProjectile(barrage);
            ClearDamageFlags(barrage);

            // Removes every explosion and single-target impact component, so the
            // AdventurerBarrageImpact added below is the only impact logic on the prefab.
            foreach (var explosion in barrage.GetComponents<ProjectileImpactExplosion>())
            {
                UnityEngine.Object.DestroyImmediate(explosion);
            }
            foreach (var impact in barrage.GetComponents<ProjectileSingleTargetImpact>())
            {
                UnityEngine.Object.DestroyImmediate(impact);
            }

            var simple = barrage.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // Only speed and lifetime are set. Unlike the other projectiles, updateAfterFiring
                // and homing are left as the fire bolt had them.
                simple.desiredForwardSpeed = AdventurerStaticValues.barrageFallSpeed;
                simple.lifetime = 5f;
            }

            var controller = barrage.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.procCoefficient = 1f;

                // Borrows the ice bomb's ghost, reached either through ghostPrefab or through its
                // addressable reference in GetGhost. If neither yields a prefab, the fire bolt
                // ghost stays and a warning is logged. CreateOsrsSpotanims may still replace this
                // ghost later.
                var iceBomb = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/MageIceBombProjectile");
                var iceGhost = GetGhost(iceBomb ? iceBomb.GetComponent<ProjectileController>() : null);
                if (iceGhost)
                {
                    SetGhost(controller, iceGhost);
                }
                else
                {
                    Log.Warning(element + " Barrage: visual de gelo nao encontrado, usando o da bola de fogo");
                }
            }

            // Radius, lifetime and element are set on the component before the prefab is
            // registered.
            var barrageImpact = barrage.AddComponent<AdventurerBarrageImpact>();
            barrageImpact.radius = AdventurerStaticValues.magicSpecialRadius;
            barrageImpact.lifetime = AdventurerStaticValues.barrageLifetime;
            barrageImpact.element = element;

            Content.AddProjectilePrefab(barrage);
            return barrage;
        }

        /// <summary>
        /// Loads spotanim data and swaps spotanim ghosts and effects onto projectiles built
        /// earlier. It also creates the barrage target effects and the venator tracer.
        /// </summary>
        private static void CreateOsrsSpotanims()
        {
            // When LoadData fails, nothing below runs. The barrage target effects stay null,
            // projectiles keep their earlier ghosts, spell hits keep their cloned impact effects,
            // and venatorTracerEffect stays equal to arrowTracerEffect.
            if (!AdventurerSpotanim.LoadData())
            {
                return;
            }

            for (int i = 0; i < barrageProjectiles.Length; i++)
            {
                var name = "Adventurer" + barrageNames[i] + "Barrage";
                // The target effect is created before the controller check, so it exists even for
                // a barrage whose projectile failed to build.
                barrageTargetEffects[i] = CreateBarrageTargetEffect(name + "TargetEffect", barrageImpactSpotanims[i]);

                var controller = barrageProjectiles[i] ? barrageProjectiles[i].GetComponent<ProjectileController>() : null;
                if (!controller)
                {
                    continue;
                }

                var data = AdventurerSpotanim.Get(barrageTravelSpotanims[i]);
                if (data == null)
                {
                    // Leaves the barrage with the ghost assigned in CreateBarrageProjectile.
                    continue; // bola lisa sem efeito
                }

                var ghost = CreateEmptyPrefab(name + "Ghost");
                ghost.AddComponent<ProjectileGhostController>();

                var attributes = ghost.AddComponent<VFXAttributes>();
                attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

                // The travel ghost goes on an empty prefab that has a ProjectileGhostController,
                // so no visual from the source ghost carries over.
                var anchor = AdventurerSpotanim.AddTo(ghost, data.name, true, barrageTravelUpright[i]);
                if (!barrageTravelUpright[i])
                {
                    var center = data.bounds.center;
                    // Moves the anchor opposite the bounds center in x and y, scaled by 0.0099.
                    // For a center of (50, -20), localPosition becomes (-0.495, 0.198, 0).
                    anchor.transform.localPosition = new Vector3(-center.x, -center.y, 0f) * 0.0099f;
                }

                // Replaces the ice bomb ghost set earlier and clears the controller's ghost
                // address.
                SetGhost(controller, ghost);
            }

            // The arrow and venator need no null guard here because CreateArrowGhost returns when
            // the projectile or its controller is missing.
            CreateArrowGhost(arrowProjectile, "amethyst_arrow_travel", "AdventurerArrowGhost");
            CreateArrowGhost(venatorProjectile, "venator_arrow_travel", "AdventurerVenatorGhost");
            if (blowpipeProjectile)
            {
                CreateArrowGhost(blowpipeProjectile, "blowpipe_dart_travel", "AdventurerBlowpipeGhost");
            }
            if (crossbowProjectile)
            {
                CreateArrowGhost(crossbowProjectile, "armadyl_bolt_travel", "AdventurerCrossbowGhost");
            }
            if (chinchompaProjectile)
            {
                CreateArrowGhost(chinchompaProjectile, "chinchompa_red_travel", "AdventurerChinchompaGhost");
            }
            if (blackChinchompaProjectile)
            {
                CreateArrowGhost(blackChinchompaProjectile, "chinchompa_black_travel", "AdventurerBlackChinchompaGhost");
            }
            if (ballistaProjectile)
            {
                CreateArrowGhost(ballistaProjectile, "ballista_bolt_travel", "AdventurerBallistaGhost");
            }

            // Only the fire bolt passes true, so it is the only spell ghost that gets a point
            // light.
            CreateSpellSpotanims(magicBoltProjectile, "AdventurerSurge",
                "firesurge_travel", "firesurge_impact", "OsrsSurgeHit", true);
            CreateSpellSpotanims(earthSurgeProjectile, "AdventurerEarthSurge",
                "earthsurge_travel", "earthsurge_impact", "OsrsEarthSurgeHit", false);
            CreateSpellSpotanims(waterSurgeProjectile, "AdventurerWaterSurge",
                "watersurge_travel", "watersurge_impact", "OsrsWaterSurgeHit", false);
            CreateSpellSpotanims(windSurgeProjectile, "AdventurerWindSurge",
                "windsurge_travel", "windsurge_impact", "OsrsWindSurgeHit", false);
            CreateSpellSpotanims(sanguinestiProjectile, "AdventurerSanguinesti",
                "sanguinesti_travel", "sanguinesti_impact", "OsrsDarknessImpact", false);
            CreateSpellSpotanims(tumekensShadowProjectile, "AdventurerTumekensShadow",
                "tumekens_travel", "tumekens_impact", "OsrsDarknessImpact", false);

            CreateVenatorTracer();
        }

        /// <summary>
        /// Returns null without spotanim data. Otherwise the effect attaches to the referenced
        /// transform and applies the effect data's scale. It is destroyed 0.1 s after the
        /// spotanim's length.
        /// </summary>
        private static GameObject CreateBarrageTargetEffect(string prefabName, string spotanim)
        {
            var data = AdventurerSpotanim.Get(spotanim);
            if (data == null)
            {
                return null;
            }

            var effect = CreateEmptyPrefab(prefabName);

            var effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.applyScale = true;
            effectComponent.parentToReferencedTransform = true;
            effectComponent.positionAtReferencedTransform = false;

            var attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            var destroy = effect.AddComponent<DestroyOnTimer>();
            destroy.duration = data.seconds + 0.1f;

            AdventurerSpotanim.AddTo(effect, spotanim, false, true);

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Does two independent things. It builds a travel ghost when the projectile has a
        /// controller and the travel spotanim exists. It builds an impact effect when the
        /// projectile has a single-target impact and the impact spotanim exists. Either, both or
        /// neither can happen.
        /// </summary>
        private static void CreateSpellSpotanims(GameObject projectile, string prefix, string travel, string impactSpotanim, string hitSound, bool light)
        {
            var controller = projectile ? projectile.GetComponent<ProjectileController>() : null;
            if (controller && AdventurerSpotanim.Get(travel) != null)
            {
                var ghost = CreateEmptyPrefab(prefix + "Ghost");
                ghost.AddComponent<ProjectileGhostController>();

                var attributes = ghost.AddComponent<VFXAttributes>();
                attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

                AdventurerSpotanim.AddTo(ghost, travel, true, false);

                if (light)
                {
                    var lightComponent = ghost.AddComponent<Light>();
                    lightComponent.type = LightType.Point;
                    lightComponent.color = AdventurerStaticValues.surgeLightColor;
                    lightComponent.range = AdventurerStaticValues.surgeLightRange;
                    lightComponent.intensity = AdventurerStaticValues.surgeLightIntensity;
                    lightComponent.shadows = LightShadows.None;
                }

                // The new ghost replaces the fire bolt ghost the clone inherited.
                SetGhost(controller, ghost);
            }

            var hit = projectile ? projectile.GetComponent<ProjectileSingleTargetImpact>() : null;
            var impact = AdventurerSpotanim.Get(impactSpotanim);
            if (hit && impact != null)
            {
                var effect = CreateEmptyPrefab(prefix + "Impact");

                var effectComponent = effect.AddComponent<EffectComponent>();
                effectComponent.soundName = hitSound;
                effectComponent.applyScale = false;
                effectComponent.parentToReferencedTransform = false;
                effectComponent.positionAtReferencedTransform = false;

                var attributes = effect.AddComponent<VFXAttributes>();
                attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

                var destroy = effect.AddComponent<DestroyOnTimer>();
                destroy.duration = impact.seconds + 0.1f;
                destroy.resetAgeOnDisable = true;

                AdventurerSpotanim.AddTo(effect, impactSpotanim, false, true);
                Content.CreateAndAddEffectDef(effect);
                // Overwrites the sound-cloned effect that CreateSpellProjectile assigned. The same
                // hit sound name is kept on the new effect.
                hit.impactEffect = effect;
            }
        }

        /// <summary>
        /// Builds the water splash, sanguinesti heal, volatile and redemption effects. The water
        /// splash is also attached to the water surge's splash component.
        /// </summary>
        private static void CreateMagicEffects()
        {
            waterSplashEffect = CreateOsrsEffect("AdventurerWaterSplashEffect", "watersurge_impact", "");
            if (waterSurgeProjectile)
            {
                // AdventurerSplash is always present here because CreateSurges adds it before
                // registering the water surge.
                waterSurgeProjectile.GetComponent<AdventurerSplash>().effect = waterSplashEffect;
            }

            sanguinestiHealEffect = CreateOsrsEffect("AdventurerSanguinestiHealEffect", "sanguinesti_heal", "");

            // The volatile and redemption effects pass followTarget, so they are parented to the
            // referenced transform.
            volatileImpactEffect = CreateOsrsEffect("AdventurerVolatileImpact", "volatile_impact", "OsrsVolatileExplosion", true);
            // Searches inactive children too and sets startAgeFromEffectData on the first
            // AdventurerSpotanim found, if any. CreateOsrsEffect adds no spotanim when the data is
            // missing, and then nothing is changed.
            var player = volatileImpactEffect.GetComponentInChildren<AdventurerSpotanim>(true);
            if (player)
            {
                player.startAgeFromEffectData = true;
            }

            redemptionEffect = CreateOsrsEffect("AdventurerRedemptionEffect", "redemption", "OsrsRedemptionHeal", true);
        }

        /// <summary>
        /// Replaces venatorTracerEffect only when CreateOsrsTracer returns a prefab.
        /// </summary>
        private static void CreateVenatorTracer()
        {
            var tracer = CreateOsrsTracer("AdventurerVenatorTracer", "venator_arrow_travel", AdventurerStaticValues.venatorArrowVisualSpeed);
            if (tracer)
            {
                venatorTracerEffect = tracer;
            }
        }

        /// <summary>
        /// Returns null without touching anything when the spotanim has no data. Otherwise it
        /// registers a tracer effect that carries the spotanim, a copied syringe trail and an
        /// AdventurerArrowTracer configured from the arguments.
        /// </summary>
        private static GameObject CreateOsrsTracer(string prefabName, string spotanim, float speed, float maxFlightTime = 0.25f,
            float[] arcHeights = null, float minArcDistance = 0f, float accelerationTime = 0f)
        {
            if (AdventurerSpotanim.Get(spotanim) == null)
            {
                return null;
            }

            var tracer = CreateEmptyPrefab(prefabName);

            var effectComponent = tracer.AddComponent<EffectComponent>();
            effectComponent.applyScale = false;
            effectComponent.parentToReferencedTransform = false;
            effectComponent.positionAtReferencedTransform = false;

            var attributes = tracer.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            var arrowTracer = tracer.AddComponent<AdventurerArrowTracer>();
            arrowTracer.speed = speed;
            arrowTracer.maxFlightTime = maxFlightTime;
            arrowTracer.arcHeights = arcHeights;
            arrowTracer.minArcDistance = minArcDistance;
            arrowTracer.accelerationTime = accelerationTime;

            var destroy = tracer.AddComponent<DestroyOnTimer>();
            // With the default maxFlightTime of 0.25 the tracer is destroyed after 0.75 s, which
            // leaves half a second past the longest flight.
            destroy.duration = arrowTracer.maxFlightTime + 0.5f;
            destroy.resetAgeOnDisable = true;

            AdventurerSpotanim.AddTo(tracer, spotanim, true, false);
            CopySyringeTrail(tracer);

            Content.CreateAndAddEffectDef(tracer);
            return tracer;
        }

        /// <summary>
        /// Copies the syringe ghost's trail settings onto a new child named Trail. If the syringe,
        /// its ghost or its TrailRenderer cannot be found, it logs a warning and leaves the tracer
        /// without a trail.
        /// </summary>
        private static void CopySyringeTrail(GameObject target)
        {
            var syringe = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SyringeProjectile");
            var ghost = GetGhost(syringe ? syringe.GetComponent<ProjectileController>() : null);
            var original = ghost ? ghost.GetComponentInChildren<TrailRenderer>(true) : null;
            if (!original)
            {
                Log.Warning(target.name + ": rastro da seringa nao encontrado, tracer sem rastro");
                return;
            }

            var trail = new GameObject("Trail");
            trail.transform.SetParent(target.transform, false);

            var renderer = trail.AddComponent<TrailRenderer>();
            // sharedMaterial and the curve and gradient values are copied from the game's trail,
            // so the copy looks like the syringe's trail.
            renderer.sharedMaterial = original.sharedMaterial;
            renderer.time = original.time;
            renderer.widthCurve = original.widthCurve;
            renderer.widthMultiplier = original.widthMultiplier;
            renderer.colorGradient = original.colorGradient;
            renderer.minVertexDistance = original.minVertexDistance;
            renderer.alignment = original.alignment;
            renderer.textureMode = original.textureMode;
            renderer.numCapVertices = original.numCapVertices;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.autodestruct = false;
            // Shadows are off and the trail starts with emitting and autodestruct both off. It
            // therefore lays down no points and does not destroy its object on its own.
            renderer.emitting = false;
        }

        /// <summary>
        /// Reuses the syringe ghost as a base and hides its meshes, then adds the spotanim on top.
        /// It leaves the projectile unchanged when the controller, the spotanim data or the
        /// original ghost is missing.
        /// </summary>
        private static void CreateArrowGhost(GameObject projectile, string spotanim, string ghostName)
        {
            var controller = projectile ? projectile.GetComponent<ProjectileController>() : null;
            if (!controller || AdventurerSpotanim.Get(spotanim) == null)
            {
                return;
            }

            var ghost = GetGhost(controller);
            if (!ghost)
            {
                Log.Warning(ghostName + ": visual da seringa nao encontrado, fica sem a flecha do OSRS");
                return;
            }

            var clone = PrefabAPI.InstantiateClone(ghost, ghostName, false);
            // Only MeshRenderer and SkinnedMeshRenderer are disabled. Other renderer types, such
            // as trail or particle renderers, stay enabled in the clone.
            foreach (var renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
                {
                    renderer.enabled = false;
                }
            }

            AdventurerSpotanim.AddTo(clone, spotanim, true, false);
            SetGhost(controller, clone);
        }

        /// <summary>
        /// Returns the controller's direct ghostPrefab if set. Otherwise it reads the addressable
        /// reference through reflection and loads it synchronously. It returns null for a missing
        /// controller, a missing field or an invalid key.
        /// </summary>
        private static GameObject GetGhost(ProjectileController controller)
        {
            if (!controller)
            {
                return null;
            }
            if (controller.ghostPrefab)
            {
                return controller.ghostPrefab;
            }

            var reference = ghostAddressField != null ? ghostAddressField.GetValue(controller) as AssetReference : null;
            if (reference == null || !reference.RuntimeKeyIsValid())
            {
                return null;
            }

            // WaitForCompletion makes this a blocking load. The log line reports whether it
            // produced a prefab.
            var ghost = Addressables.LoadAssetAsync<GameObject>(reference.RuntimeKey).WaitForCompletion();
            Log.Info(controller.name + ": visual carregado pelo endereco (" + (ghost ? ghost.name : "nada") + ")");
            return ghost;
        }

        /// <summary>
        /// Expects a non-null controller and ghost, since both names are read for the log. Every
        /// caller checks both first. Clearing the address field leaves the assigned prefab as the
        /// only ghost reference on the controller.
        /// </summary>
        private static void SetGhost(ProjectileController controller, GameObject ghost)
        {
            controller.ghostPrefab = ghost;
            if (ghostAddressField != null)
            {
                ghostAddressField.SetValue(controller, null);
            }

            Log.Info(controller.name + ": visual " + ghost.name + (ghostAddressField != null ? " (endereco apagado)" : ""));
        }

        /// <summary>
        /// Makes a bare scene object, turns it into a prefab with PrefabAPI.InstantiateClone and
        /// destroys the scene object. Only the prefab copy is returned.
        /// </summary>
        private static GameObject CreateEmptyPrefab(string name)
        {
            var sceneObject = new GameObject(name);
            var prefab = PrefabAPI.InstantiateClone(sceneObject, name, false);
            UnityEngine.Object.Destroy(sceneObject);
            Log.Info("prefab " + name + " criado (ativo na cena: " + prefab.activeInHierarchy + ")");
            return prefab;
        }

        /// <summary>
        /// Clears the start sound and the flight loop inherited from the game prefab, logging what
        /// was removed. It does nothing for a null projectile or one without a controller.
        /// </summary>
        private static void SilenceProjectile(GameObject projectile)
        {
            var controller = projectile ? projectile.GetComponent<ProjectileController>() : null;
            if (!controller)
            {
                return;
            }

            Log.Info(projectile.name + ": sons do jogo base removidos (start '" + controller.startSound
                + "', loop " + (controller.flightSoundLoop ? controller.flightSoundLoop.name : "nenhum") + ")");
            controller.startSound = "";
            controller.flightSoundLoop = null;
        }

        /// <summary>
        /// With no source or no EffectComponent, it returns the original unchanged, which may be
        /// null. Otherwise it registers a renamed clone whose EffectComponent plays soundName.
        /// </summary>
        private static GameObject CloneEffectWithSound(GameObject original, string newName, string soundName)
        {
            if (!original || !original.GetComponent<EffectComponent>())
            {
                Log.Warning("Efeito para o som " + soundName + " nao encontrado. Fica sem som");
                return original;
            }

            var clone = PrefabAPI.InstantiateClone(original, newName, false);
            clone.GetComponent<EffectComponent>().soundName = soundName;
            Content.CreateAndAddEffectDef(clone);
            return clone;
        }

        /// <summary>
        /// Returns the given effect unchanged if it already scales with the effect data. Otherwise
        /// it returns a registered clone with applyScale switched on. It returns null when there is
        /// no input or no EffectComponent.
        /// </summary>
        private static GameObject CreateIceBurst(GameObject iceBurst)
        {
            var component = iceBurst ? iceBurst.GetComponent<EffectComponent>() : null;
            if (!component)
            {
                return null;
            }
            Log.Info("Ice Barrage: efeito " + iceBurst.name + ", cresce com o raio: " + component.applyScale);

            if (component.applyScale)
            {
                return iceBurst;
            }

            iceBurst = PrefabAPI.InstantiateClone(iceBurst, "AdventurerIceBurst", false);
            iceBurst.GetComponent<EffectComponent>().applyScale = true;
            Content.CreateAndAddEffectDef(iceBurst);
            return iceBurst;
        }

        /// <summary>
        /// Clones an addressable effect into a silent area effect that stays where it spawns. It
        /// returns null with a warning when the asset or its EffectComponent is missing.
        /// </summary>
        private static GameObject CreateBarrageArea(BarrageElement element, string address, float fixedScale)
        {
            var original = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
            if (!original || !original.GetComponent<EffectComponent>())
            {
                Log.Warning(element + " Barrage: efeito da area nao encontrado (" + address + "), sem area");
                return null;
            }

            var area = PrefabAPI.InstantiateClone(original, "Adventurer" + element + "BarrageArea", false);
            var component = area.GetComponent<EffectComponent>();
            component.soundName = "";

            // Removes a direct child named PP from the clone, if there is one.
            var pp = area.transform.Find("PP");
            if (pp)
            {
                UnityEngine.Object.DestroyImmediate(pp.gameObject);
            }

            component.positionAtReferencedTransform = false;
            component.parentToReferencedTransform = false;

            // fixedScale is used only when the effect does not scale itself. For blood, the value
            // 1 makes ScaleParticles return without changing anything.
            if (!component.applyScale)
            {
                ScaleParticles(area, fixedScale);
            }
            Log.Info(element + " Barrage: area " + original.name
                + (component.applyScale ? ", cresce com o raio" : ", tamanho fixo x" + fixedScale));
            Content.CreateAndAddEffectDef(area);
            return area;
        }

        /// <summary>
        /// Used only as a fallback when the pillar asset is missing. It builds a smoke area scaled
        /// 1.25, turns off its lights and recolors it with the shadow smoke tint.
        /// </summary>
        private static GameObject CreateShadowSmokeArea()
        {
            var area = CreateBarrageArea(BarrageElement.Shadow, "RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab", 1.25f);
            if (!area)
            {
                return null;
            }

            DisableLights(area);
            EffectRecolor.Recolor(area, AdventurerStaticValues.shadowBarrageSmokeTint);
            return area;
        }

        /// <summary>
        /// Turns a game pillar ghost into a standalone effect. It removes ghost and shake
        /// components, turns off lights, fits the pillar to the barrage radius, limits particle
        /// durations, recolors it, adds glow fades, and adds effect and timer components.
        /// </summary>
        private static GameObject CreateShadowPillarArea()
        {
            var original = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherFirePillarGhost.prefab").WaitForCompletion();
            if (!original)
            {
                Log.Warning("Shadow Barrage: pilar do Mithrix nao encontrado (RoR2/Base/Brother/BrotherFirePillarGhost.prefab), area com a fumaca escura");
                return CreateShadowSmokeArea();
            }

            var area = PrefabAPI.InstantiateClone(original, "AdventurerShadowBarrageArea", false);

            // Only components on the root are removed, since GetComponents does not search
            // children.
            foreach (var ghostController in area.GetComponents<ProjectileGhostController>())
            {
                UnityEngine.Object.DestroyImmediate(ghostController);
            }
            foreach (var shake in area.GetComponents<ShakeEmitter>())
            {
                UnityEngine.Object.DestroyImmediate(shake);
            }

            DisableLights(area);
            var fitDescription = FitPillarToArea(area, AdventurerStaticValues.magicSpecialRadius);

            // For a pillar duration of 3 s, no system may run longer than 2.5 s. A duration of 0.4
            // s would give -0.1, so the 0.1 floor applies.
            float maxDuration = Mathf.Max(0.1f, AdventurerStaticValues.shadowBarragePillarDuration - 0.5f);
            foreach (var system in area.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Each system is stopped and cleared before its main module is edited.
                system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = system.main;
                if (main.duration > maxDuration)
                {
                    main.duration = maxDuration;
                }
                if (system.name == "Glow, Looping")
                {
                    // The looping glow's particles live for the full pillar duration, while other
                    // systems only have their emission duration capped.
                    main.startLifetime = AdventurerStaticValues.shadowBarragePillarDuration;
                }
            }

            EffectRecolor.Recolor(area, AdventurerStaticValues.shadowBarragePillarTint);

            // The looping glow fades in over the first 10% of a particle's life, holds until 60%
            // and fades out by the end. The initial glow fades from full to zero over its whole
            // life.
            FadePillarGlow(area, "Scale/Glow, Looping", new[]
            {
                new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
                new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f),
            });
            FadePillarGlow(area, "Scale/Glow, Initial", new[]
            {
                new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f),
            });

            var component = area.AddComponent<EffectComponent>();
            component.soundName = "";
            component.applyScale = false;
            component.positionAtReferencedTransform = false;
            component.parentToReferencedTransform = false;

            var attributes = area.GetComponent<VFXAttributes>();
            if (!attributes)
            {
                attributes = area.AddComponent<VFXAttributes>();
            }
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            // The timer runs 0.1 s past the pillar duration.
            var destroy = area.AddComponent<DestroyOnTimer>();
            destroy.duration = AdventurerStaticValues.shadowBarragePillarDuration + 0.1f;
            destroy.resetAgeOnDisable = true;

            Log.Info("Shadow Barrage: area " + original.name + ", " + AdventurerStaticValues.shadowBarragePillarDuration + " s, " + fitDescription);
            Content.CreateAndAddEffectDef(area);
            return area;
        }

        /// <summary>
        /// Resizes the pillar so that its height and half-width both equal radius. Child systems
        /// that would stretch with the parent get their sizes baked in instead. It returns a text
        /// for the log describing the old and new size, or "tamanho original" when the body cannot
        /// be measured.
        /// </summary>
        private static string FitPillarToArea(GameObject area, float radius)
        {
            var scale = area.transform.Find("Scale");
            var body = scale ? scale.Find("Glow, Looping") : null;
            var system = body ? body.GetComponent<ParticleSystem>() : null;
            var meshRenderer = body ? body.GetComponent<ParticleSystemRenderer>() : null;
            var mesh = meshRenderer ? meshRenderer.mesh : null;
            if (!system || !mesh)
            {
                Log.Warning("Shadow Barrage: corpo do pilar nao encontrado, tamanho original");
                return "tamanho original";
            }

            var main = system.main;
            // Uses the largest start size per axis. With startSize3D off, one size is applied to
            // all three axes.
            Vector3 startSize = main.startSize3D
                ? new Vector3(MaxOf(main.startSizeX), MaxOf(main.startSizeY), MaxOf(main.startSizeZ))
                : Vector3.one * MaxOf(main.startSize);
            Bounds bounds = mesh.bounds;
            float top = float.MinValue;
            float side = 0f;

            // Visits the eight corners of the mesh bounds: bit 0 picks x, bit 1 picks y and bit 2
            // picks z. For example, i = 5 (binary 101) gives max.x, min.y, max.z. Each corner is
            // scaled by the start size and placed by the body's local rotation and position.
            for (int i = 0; i < 8; i++)
            {
                Vector3 point = new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x, (i & 2) == 0 ? bounds.min.y : bounds.max.y, (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                point = body.localPosition + body.localRotation * Vector3.Scale(point, startSize);
                top = Mathf.Max(top, point.y);
                side = Mathf.Max(new[] { side, Mathf.Abs(point.x), Mathf.Abs(point.z) });
            }
            // Guards the divisions below. A pillar with no height or width above its origin keeps
            // its original size.
            if (top <= 0f || side <= 0f)
            {
                Log.Warning("Shadow Barrage: medida do pilar invalida, tamanho original");
                return "tamanho original";
            }

            Vector3 originalScale = scale.localScale;
            // Sizes in the text are the measured values times the Scale object's old scale, taken
            // before it is changed.
            string originalDescription = string.Format("original {0:0.#} m de altura, {1:0.#} m de diametro", top * originalScale.y, 2f * side * originalScale.x);

            // Skips the body, the initial glow and any system not in Hierarchy mode. The rest
            // switch to Local mode, with the old Scale y factor multiplied into their size, speed
            // and shape radius, so resizing Scale no longer changes them.
            foreach (var child in scale.GetComponentsInChildren<ParticleSystem>(true))
            {
                var childMain = child.main;
                if (child == system || child.name == "Glow, Initial"
                    || childMain.scalingMode != ParticleSystemScalingMode.Hierarchy)
                {
                    continue;
                }
                childMain.scalingMode = ParticleSystemScalingMode.Local;
                childMain.startSize = Scale(childMain.startSize, originalScale.y);
                childMain.startSpeed = Scale(childMain.startSpeed, originalScale.y);
                var childShape = child.shape;
                childShape.radius *= originalScale.y;
            }
            // For radius 10, top 5 and side 2, the scale becomes (5, 2, 5). Every corner then
            // reaches at most 10 up and 10 to the side.
            scale.localScale = new Vector3(radius / side, radius / top, radius / side);

            // The initial glow copies the body's start sizes and position, so after the resize it
            // covers the same space as the body.
            var initial = scale.Find("Glow, Initial");
            var initialSystem = initial ? initial.GetComponent<ParticleSystem>() : null;
            if (initialSystem)
            {
                var initialMain = initialSystem.main;
                initialMain.startSize3D = main.startSize3D;
                initialMain.startSizeX = main.startSizeX;
                initialMain.startSizeY = main.startSizeY;
                initialMain.startSizeZ = main.startSizeZ;
                initialMain.startSize = main.startSize;
                initial.localPosition = body.localPosition;
            }

            // Every system now in Local mode is spread and capped. That includes the ones
            // converted above and any that were already Local.
            foreach (var child in scale.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child.main.scalingMode == ParticleSystemScalingMode.Local)
                {
                    SpreadPillarParticles(child, radius);
                    CapPillarParticles(child, area.transform, radius);
                }
            }

            // Height and diameter are reported as radius and 2 × radius, since the fit makes the
            // pillar as tall as the radius.
            return string.Format("{0:0.#} m de altura, {1:0.#} m de diametro ({2})", radius, 2f * radius, originalDescription);
        }

        /// <summary>
        /// Slows particles whose straight travel would pass above height. For a lifetime of 2, a
        /// top speed of 4 (reach 8) and a spawn height of 3 under a cap of 10, speed is scaled by
        /// 7/8 to 3.5. A spawn at or above the cap scales speed to 0.
        /// </summary>
        private static void CapPillarParticles(ParticleSystem system, Transform root, float height)
        {
            var main = system.main;
            float life = MaxOf(main.startLifetime);
            // Spawn height is measured in the root's local space, which is the same space the cap
            // applies in.
            float spawn = root.InverseTransformPoint(system.transform.position).y;
            float reach = MaxOf(main.startSpeed) * life;
            if (reach > 0f && spawn + reach > height)
            {
                main.startSpeed = Scale(main.startSpeed, Mathf.Max(0f, height - spawn) / reach);
            }
        }

        /// <summary>
        /// Widens the emitter shape to radius and raises emission by the area ratio so the particle
        /// density stays the same. It does nothing when the shape module is off or its radius is
        /// not positive.
        /// </summary>
        private static void SpreadPillarParticles(ParticleSystem system, float radius)
        {
            var shape = system.shape;
            if (!shape.enabled || shape.radius <= 0f)
            {
                return;
            }

            // For radius 10 and a shape radius of 2, density is 25, so a rate of 4 becomes 100.
            // With a lifetime of 1.5, maxParticles is raised to at least ceil(150) + 1 = 151.
            float density = radius / shape.radius * (radius / shape.radius);
            shape.radius = radius;
            var emission = system.emission;
            emission.rateOverTime = Scale(emission.rateOverTime, density);
            var main = system.main;
            main.maxParticles = Mathf.Max(main.maxParticles, Mathf.CeilToInt(MaxOf(emission.rateOverTime) * MaxOf(main.startLifetime)) + 1);
        }

        /// <summary>
        /// For constant modes it returns the value or the larger of the two values. For curve modes
        /// it returns only curveMultiplier, which is the same part Scale multiplies.
        /// </summary>
        private static float MaxOf(ParticleSystem.MinMaxCurve curve)
        {
            switch (curve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return curve.constant;
                case ParticleSystemCurveMode.TwoConstants:
                    return Mathf.Max(curve.constantMin, curve.constantMax);
                default:
                    return curve.curveMultiplier;
            }
        }

        /// <summary>
        /// Adds an alpha-only fade to the particle system at path. It does nothing when the path or
        /// the system is missing, and skips the material step when the renderer has no material.
        /// </summary>
        private static void FadePillarGlow(GameObject area, string path, GradientAlphaKey[] alphaKeys)
        {
            var glow = area.transform.Find(path);
            var glowSystem = glow ? glow.GetComponent<ParticleSystem>() : null;
            if (!glowSystem)
            {
                return;
            }

            var main = glowSystem.main;
            // Start color and gradient color keys are all white, so only the alpha keys change a
            // particle's color over its life.
            main.startColor = Color.white;

            var fade = new Gradient();
            fade.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, alphaKeys);
            var colorOverLifetime = glowSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;
            colorOverLifetime.color = fade;

            var material = glowSystem.GetComponent<ParticleSystemRenderer>().sharedMaterial;
            if (!material)
            {
                return;
            }
            // sharedMaterial is the material asset itself, not a copy. The keyword and property
            // therefore also apply wherever else that material is used.
            material.EnableKeyword("VERTEXCOLOR");
            if (material.HasProperty("_VertexColorOn"))
            {
                material.SetFloat("_VertexColorOn", 1f);
            }
        }

        /// <summary>
        /// Includes lights on inactive children. The lights are disabled, not removed.
        /// </summary>
        private static void DisableLights(GameObject root)
        {
            foreach (var component in root.GetComponentsInChildren<Light>(true))
            {
                component.enabled = false;
            }
        }

        /// <summary>
        /// Multiplies every size-, speed- and distance-like particle setting and light range by
        /// factor. A factor of exactly 1 returns at once. Modules that are disabled are left alone,
        /// except the main and shape modules, which are always scaled.
        /// </summary>
        private static void ScaleParticles(GameObject root, float factor)
        {
            if (factor == 1f)
            {
                return;
            }

            foreach (var system in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = system.main;
                main.startSpeed = Scale(main.startSpeed, factor);
                if (main.startSize3D)
                {
                    main.startSizeX = Scale(main.startSizeX, factor);
                    main.startSizeY = Scale(main.startSizeY, factor);
                    main.startSizeZ = Scale(main.startSizeZ, factor);
                }
                else
                {
                    main.startSize = Scale(main.startSize, factor);
                }
                main.gravityModifier = Scale(main.gravityModifier, factor);

                var shape = system.shape;
                shape.radius *= factor;

                var limitVelocity = system.limitVelocityOverLifetime;
                if (limitVelocity.enabled)
                {
                    if (limitVelocity.separateAxes)
                    {
                        limitVelocity.limitX = Scale(limitVelocity.limitX, factor);
                        limitVelocity.limitY = Scale(limitVelocity.limitY, factor);
                        limitVelocity.limitZ = Scale(limitVelocity.limitZ, factor);
                    }
                    else
                    {
                        limitVelocity.limit = Scale(limitVelocity.limit, factor);
                    }
                }

                var velocity = system.velocityOverLifetime;
                if (velocity.enabled)
                {
                    velocity.x = Scale(velocity.x, factor);
                    velocity.y = Scale(velocity.y, factor);
                    velocity.z = Scale(velocity.z, factor);
                    velocity.radial = Scale(velocity.radial, factor);
                }

                var noise = system.noise;
                if (noise.enabled)
                {
                    if (noise.separateAxes)
                    {
                        noise.strengthX = Scale(noise.strengthX, factor);
                        noise.strengthY = Scale(noise.strengthY, factor);
                        noise.strengthZ = Scale(noise.strengthZ, factor);
                    }
                    else
                    {
                        noise.strength = Scale(noise.strength, factor);
                    }
                }

                var trails = system.trails;
                if (trails.enabled)
                {
                    trails.widthOverTrail = Scale(trails.widthOverTrail, factor);
                }
            }

            foreach (var light in root.GetComponentsInChildren<Light>(true))
            {
                light.range *= factor;
            }
        }

        /// <summary>
        /// MinMaxCurve is a struct, so the scaled copy has to be returned and reassigned. A
        /// TwoConstants curve of (1, 3) scaled by 2 becomes (2, 6).
        /// </summary>
        private static ParticleSystem.MinMaxCurve Scale(ParticleSystem.MinMaxCurve curve, float factor)
        {
            switch (curve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    curve.constant *= factor;
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    curve.constantMin *= factor;
                    curve.constantMax *= factor;
                    break;
                default:
                    curve.curveMultiplier *= factor;
                    break;
            }
            return curve;
        }

        /// <summary>
        /// Copies the sword swing as a registered effect that is neither parented to nor placed at
        /// the referenced transform. It does nothing when the sword swing failed to load.
        /// </summary>
        private static void CreateWhipSwing()
        {
            if (!swordSwingEffect)
            {
                return;
            }

            whipSwingEffect = PrefabAPI.InstantiateClone(swordSwingEffect, "AdventurerWhipSwingEffect", false);
            var effectComponent = whipSwingEffect.GetComponent<EffectComponent>();
            effectComponent.parentToReferencedTransform = false;
            effectComponent.positionAtReferencedTransform = false;
            Content.CreateAndAddEffectDef(whipSwingEffect);
        }

        /// <summary>
        /// Requires a SwingTrail child on the sword swing. Without it, maulSwingEffect stays null
        /// and the warning is logged.
        /// </summary>
        private static void CreateMaulSwing()
        {
            var trail = swordSwingEffect ? swordSwingEffect.transform.Find("SwingTrail") : null;
            if (!trail)
            {
                Log.Warning("Elder maul: SwingTrail nao encontrado, a marreta usa o corte da espada");
                return;
            }

            maulSwingEffect = PrefabAPI.InstantiateClone(swordSwingEffect, "AdventurerMaulSwingEffect", false);
            // Looks SwingTrail up again on the clone so that the changes below do not touch the
            // sword swing's own trail.
            trail = maulSwingEffect.transform.Find("SwingTrail");
            // Multiplying on the left applies the quarter turn about Z after the trail's existing
            // rotation.
            trail.localRotation = Quaternion.AngleAxis(90f, Vector3.forward) * trail.localRotation;
            foreach (var system in maulSwingEffect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = system.main;
                // Halves the start size multiplier of every particle system in the clone,
                // including those on inactive objects.
                main.startSizeMultiplier *= 0.5f;
            }
            Content.CreateAndAddEffectDef(maulSwingEffect);
        }

        /// <summary>
        /// Works only after Init has built whipSwingEffect, and it warns and returns otherwise. For
        /// width 4.508 and length 2.3, the trail gets startSizeX 2 and startSizeY 2, while Z keeps
        /// the previous thickness.
        /// </summary>
        public static void SetWhipSwingSize(float width, float length)
        {
            var trail = whipSwingEffect ? whipSwingEffect.transform.Find("SwingTrail") : null;
            var system = trail ? trail.GetComponent<ParticleSystem>() : null;
            if (!system)
            {
                Log.Warning("Abyssal whip: SwingTrail nao encontrado, o efeito fica do tamanho do corte da espada");
                return;
            }

            var main = system.main;
            // The thickness is read from the single start size before startSize3D is switched on,
            // since the per-axis sizes take over afterwards.
            float thickness = main.startSize.constant;
            main.startSize3D = true;
            main.startSizeX = width / 2.254f;
            main.startSizeY = length / 1.15f;
            main.startSizeZ = thickness;
        }

        /// <summary>
        /// Returns the first path that loads, in argument order. If none load, it logs every path
        /// tried and returns null.
        /// </summary>
        private static GameObject LoadFirst(params string[] paths)
        {
            foreach (var path in paths)
            {
                var effect = LegacyResourcesAPI.Load<GameObject>(path);
                if (effect)
                {
                    return effect;
                }
            }
            Log.Warning("Nenhum efeito encontrado em: " + string.Join(", ", paths));
            return null;
        }
    }
}
