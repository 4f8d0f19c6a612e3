/*
 * Runs a timed multi-shot special (shotCount, two by default). OnEnter scales the cast to attack
 * speed, turns each shot's animation time into a state time, and picks a target on the authority.
 * FixedUpdate fires each shot as its time passes. Animation, sound and recoil play locally, while
 * the server sends an AdventurerDarkBowOrb at the target or a miss tracer. The target travels from
 * the authority to the server through OnSerialize and OnDeserialize, and the server searches again
 * when it has none or the target died. LobbyCues builds the same timeline for preview from the raw
 * animation times.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using UnityEngine.Networking;
using UnityEngine;
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class DarkBowSpecial : BaseSkillState
    {
        /// <summary>
        /// Cast length in seconds at attack speed 1; OnEnter divides it by attack speed, so 4.8
        /// becomes 4.0 at attack speed 1.2.
        /// </summary>
        public static float baseDuration = 4.8f;
        /// <summary>
        /// Sizes shotTimes and bounds both firing loops; shots beyond the number of fireSounds
        /// reuse the sounds by index modulo.
        /// </summary>
        public static int shotCount = 2;
        public static float recoil = 1.5f;
        public static float force = 800f;
        /// <summary>
        /// Shot i plays fireSounds[i % 2], so with two shots the first shot uses the first sound
        /// and the second shot the second.
        /// </summary>
        public static readonly string[] fireSounds = new string[] { "OsrsDarkBowFire", "OsrsDarkBowHead" };

        /// <summary>
        /// Preview timeline: the cast spotanim at time 0 and one fire sound per shot at its
        /// unscaled animation time, put in time order by AdventurerWeapons.Sorted.
        /// </summary>
        public static AdventurerActionCue[] LobbyCues()
        {
            var cues = new System.Collections.Generic.List<AdventurerActionCue>();
            AdventurerWeapons.AddCue(cues, 0f, null, "dark_bow_cast", AdventurerStaticValues.darkBowCastHeight);
            for (int i = 0; i < shotCount; i++)
                AdventurerWeapons.AddCue(cues, ShotAnimTime(i), fireSounds[i % fireSounds.Length], null, 0f);
            return AdventurerWeapons.Sorted(cues);
        }

        /// <summary>
        /// Shot 0 is at arrowReleaseTime and each later shot one darkBowSecondShotDelay after the
        /// previous one, in animation time; OnEnter maps these into state time.
        /// </summary>
        private static float ShotAnimTime(int index) => AdventurerStaticValues.arrowReleaseTime + index * AdventurerStaticValues.darkBowSecondShotDelay;

        private float duration;
        private float exitTime;
        /// <summary>
        /// State time of each shot; shotsFired points at the next one, so shots always go out in
        /// order and each fires once.
        /// </summary>
        private float[] shotTimes;
        private int shotsFired;
        /// <summary>
        /// Chosen on the authority in OnEnter or received in OnDeserialize; ServerShot replaces it
        /// when it is missing or dead.
        /// </summary>
        private HurtBox target;
        // Resolved on the authority and synced to the server.
        private bool hasTargetInfo;
        /// <summary>
        /// Static, so the origin diagnostic in ShotOrigin is logged once per process rather than
        /// once per cast.
        /// </summary>
        private static bool loggedOrigin;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = DarkBowSpecial.baseDuration / this.attackSpeedStat;
            shotTimes = new float[DarkBowSpecial.shotCount];
            for (int i = 0; i < DarkBowSpecial.shotCount; i++)
                shotTimes[i] = AdventurerOsrsModel.ActionTime("bow", DarkBowSpecial.ShotAnimTime(i), duration);
            // The state never ends before its last shot, even when the animation ends sooner.
            exitTime = Mathf.Max(AdventurerOsrsModel.ActionEnd("bow", duration), shotTimes[DarkBowSpecial.shotCount - 1]);
            if (base.isAuthority)
            {
                // Only the authority has the player's aim, so it picks here; OnSerialize then
                // carries the choice to the server.
                target = this.FindTarget();
                hasTargetInfo = true;
            }

            base.characterBody.SetAimTimer(exitTime + 0.5f);
            var model = base.GetModelTransform();
            AdventurerSpotanim.PlayOnModel(model, "dark_bow_cast", AdventurerStaticValues.darkBowCastHeight, AdventurerOsrsModel.ActionSpeed("bow", duration));
            AdventurerOsrsModel.PlayAction(model, "bow", duration, AdventurerOsrsModel.Weapon.DarkBow);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Visual + local sound driven from time, replicated on server and client; damage is
            // resolved on the server.
            while (shotsFired < DarkBowSpecial.shotCount && base.fixedAge >= shotTimes[shotsFired])
            {
                // The while loop catches up every shot whose time has passed, so a long frame
                // still fires each shot once and in order.
                this.FireShot(shotsFired);
                shotsFired++;
            }

            // Only the authority leaves the state, and only after all shots and the exit time;
            // other copies follow its transition.
            if (shotsFired >= DarkBowSpecial.shotCount && base.fixedAge >= exitTime && base.isAuthority)
                this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // On the server, catch up any unfired shots unless the state machine is being
            // destroyed or the body is dead.
            if (NetworkServer.active && !isAuthority && !this.outer.destroying && healthComponent && healthComponent.alive)
            {
                // The !isAuthority condition limits this to bodies controlled elsewhere, whose
                // state can end on the server before every shot time is reached.
                while (shotsFired < shotCount)
                {
                    ServerShot(shotsFired);
                    shotsFired++;
                }
            }

            base.OnExit();
        }

        private void FireShot(int index)
        {
            // Animation and sound play on every copy, recoil only on the authority, and damage
            // only on the server.
            base.PlayAnimation("LeftArm, Override", "ShootGun", "ShootGun.playbackRate", 0.3f);
            Util.PlaySound(fireSounds[index % fireSounds.Length], base.gameObject);

            if (isAuthority)
                base.AddRecoil(-1f * DarkBowSpecial.recoil, -2f * DarkBowSpecial.recoil, -0.5f * DarkBowSpecial.recoil, 0.5f * DarkBowSpecial.recoil);

            if (NetworkServer.active)
                ServerShot(index);
        }

        private void ServerShot(int index)
        {
            // With nothing synced or found yet, search now so the server still has a target if
            // nothing arrived from the authority.
            if (!hasTargetInfo)
            {
                target = this.FindTarget();
                hasTargetInfo = true;
            }
            // Re-aims when the target vanished or died between the cast and this shot, so a later
            // arrow can switch to another enemy.
            if (!target || !target.healthComponent || !target.healthComponent.alive)
                target = this.FindTarget();

            Ray aimRay = base.GetAimRay();
            Vector3 origin = this.ShotOrigin(aimRay);
            HealthComponent targetHealth = target ? target.healthComponent : null;
            TeamIndex attackerTeam = TeamComponent.GetObjectTeam(base.gameObject);

            // A live target that may be hit gets the orb; anything else shoots a miss tracer
            // into the world.
            if (!targetHealth || !targetHealth.alive ||
                !FriendlyFireManager.ShouldDirectHitProceed(targetHealth, attackerTeam) ||
                !OrbManager.instance)
            {
                SpawnMissTracer(aimRay, origin, index);
                return;
            }

            var orb = new AdventurerDarkBowOrb();
            orb.origin = origin;
            orb.target = target;
            orb.attacker = base.gameObject;
            // Per-shot damage is damageStat × darkBowHitCoefficient × AttackSpeedMultiplier, so
            // extra attack speed raises damage as well as shortening the cast.
            orb.damageValue = this.damageStat * AdventurerStaticValues.darkBowHitCoefficient * DarkBowSpecial.AttackSpeedMultiplier(base.characterBody);
            // Crit is rolled per shot, so each arrow can crit independently.
            orb.isCrit = base.RollCrit();
            orb.force = DarkBowSpecial.force;
            orb.shotIndex = (uint)index;
            OrbManager.instance.AddOrb(orb);
        }

        // Shoots from the weapon's centre when it can be read, else from the aim-ray origin.
        private Vector3 ShotOrigin(Ray aimRay)
        {
            if (AdventurerOsrsModel.TryGetWeaponCenter(base.GetModelTransform(), out Vector3 center))
            {
                if (!loggedOrigin && base.characterBody)
                {
                    loggedOrigin = true;
                    // The offsets are rotated by the inverse of the flat facing yaw, so the log
                    // shows body-relative axes measured from the feet; a near-zero facing uses no
                    // rotation.
                    var facing = base.characterDirection ? base.characterDirection.forward : aimRay.direction;
                    facing.y = 0f;
                    var yawInv = facing.sqrMagnitude > 1e-6f
                        ? Quaternion.Inverse(Quaternion.LookRotation(facing))
                        : Quaternion.identity;
                    Log.Info("Dark bow: flecha sai do arco em "
                             + (yawInv * (center - base.characterBody.footPosition)).ToString("F2")
                             + " (m, pes do corpo); mira em "
                             + (yawInv * (aimRay.origin - base.characterBody.footPosition)).ToString("F2"));
                }
                return center;
            }
            return aimRay.origin;
        }

        /// <summary>
        /// Returns 1 + darkBowAttackSpeedBonus × excess, where excess is attack speed above base,
        /// capped at 1. With base 1 and attack speed 1.5 the excess is 0.5. At 2.0 or more it stays
        /// 1, and at or below base it is 0. A missing body gives 1.
        /// </summary>
        public static float AttackSpeedMultiplier(CharacterBody body)
        {
            if (!body)
                return 1f;
            // The 0.01 floor keeps a zero base attack speed from dividing by zero.
            float excess = Mathf.Clamp01(body.attackSpeed / Mathf.Max(body.baseAttackSpeed, 0.01f) - 1f);
            return 1f + AdventurerStaticValues.darkBowAttackSpeedBonus * excess;
        }

        private static void SpawnMissTracer(Ray aimRay, Vector3 from, int index)
        {
            if (!AdventurerAssets.darkBowTracerEffect)
                return;
            // The tracer ends on the world surface under the aim ray, else far out.
            Vector3 end = aimRay.GetPoint(AdventurerStaticValues.darkBowMissDistance);
            // The raycast reaches at most 1000 units and tests only world geometry, so enemies in
            // the line don't cut the tracer short.
            if (Physics.Raycast(aimRay, out RaycastHit hit, 1000f, LayerIndex.world.mask))
                end = hit.point;
            // genericFloat carries the orb's flight time for this distance and shot index, so the
            // tracer moves like a real arrow.
            EffectManager.SpawnEffect(AdventurerAssets.darkBowTracerEffect,
                new EffectData
                {
                    start = from,
                    origin = end,
                    genericFloat = AdventurerDarkBowOrb.FlightTime(Vector3.Distance(from, end), (uint)index),
                    genericUInt = (uint)index
                }, true);
        }

        /// <summary>
        /// Returns the live enemy hurtbox nearest in angle to the aim, within darkBowSearchCone and
        /// darkBowRange, in line of sight, with one per entity; null if there is none.
        /// </summary>
        private HurtBox FindTarget()
        {
            Ray aimRay = base.GetAimRay();
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                maxAngleFilter = AdventurerStaticValues.darkBowSearchCone,
                maxDistanceFilter = AdventurerStaticValues.darkBowRange,
                teamMaskFilter = TeamMask.GetEnemyTeams(TeamComponent.GetObjectTeam(base.gameObject)),
                filterByLoS = true,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            foreach (HurtBox result in search.GetResults())
            {
                if (result && result.healthComponent && result.healthComponent.alive)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Writes the target's object, not the hurtbox; null is written when there is no target.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            var targetObject = (target && target.healthComponent) ? target.healthComponent.gameObject : null;
            writer.Write(targetObject);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            var targetObject = reader.ReadGameObject();
            var body = targetObject ? targetObject.GetComponent<CharacterBody>() : null;
            // The receiver targets the body's main hurtbox, which may not be the hurtbox the
            // authority found.
            target = body ? body.mainHurtBox : null;
            // Set even when the target is null; ServerShot's alive check then does the search.
            hasTargetInfo = true;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
