// Stand-in for the game's entity states (EntityStates namespace): the state base classes the mod's
// skill states derive from, the character's main state and the generic projectile state. Written from
// the mod's calls; the states run on RoR2.EntityStateMachine.
using System;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => gameObject ? gameObject.transform : null;
        /// <summary>
        /// This is always true in this stub, so every authority-only branch of a state runs. In the
        /// game it is true only on the side with network authority over the object.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => Get<CharacterBody>();
        public HealthComponent healthComponent => Get<HealthComponent>();
        public SkillLocator skillLocator => Get<SkillLocator>();
        public InputBankTest inputBank => Get<InputBankTest>();
        public CharacterMotor characterMotor => Get<CharacterMotor>();
        public CharacterDirection characterDirection => Get<CharacterDirection>();
        public ModelLocator modelLocator => Get<ModelLocator>();
        T Get<T>() where T : Component => gameObject ? gameObject.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public T GetComponent<T>() where T : Component => Get<T>();
        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        // The stand-in has no animator: the mod's animation calls find none and play nothing.
        public Animator GetModelAnimator() => null;
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f) { }
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) { }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
            }
        }

        public Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        public bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        public TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);
        /// <summary>
        /// Only the aim timer is set here, and the snap flag is ignored. The game's StartAimMode
        /// also turns the character direction along the aim ray, and does so at once when snap is
        /// set.
        /// </summary>
        public void StartAimMode(float duration = 2f, bool snap = false) { if (characterBody) characterBody.SetAimTimer(duration); }
        /// <summary>
        /// This does nothing in this stub, unlike the game, which applies the given vertical and
        /// horizontal ranges as recoil to the body's camera.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected void SmallHop(CharacterMotor motor, float hopVelocity) { if (motor) motor.Jump(Mathf.Max(motor.velocity.y, hopVelocity)); }

        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
                if (group.groupName == groupName) return group;
            return null;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    /// The body's main state: turns held input into movement, jumps and skill use.
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            InputBankTest input = inputBank;
            if (!input) return;
            if (characterMotor)
            {
                characterMotor.moveDirection = input.moveVector;
                if (input.jump.justPressed && characterMotor.isGrounded) characterMotor.Jump(characterBody ? characterBody.jumpPower : 15f);
            }
            if (characterDirection && input.moveVector.sqrMagnitude > 0f) characterDirection.forward = input.moveVector;
            SkillLocator skills = skillLocator;
            if (!skills) return;
            Handle(skills.primary, input.skill1);
            Handle(skills.secondary, input.skill2);
            Handle(skills.utility, input.skill3);
            Handle(skills.special, input.skill4);
        }

        static void Handle(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && button.down && (!skill.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }

    /// The body's first state: a short arrival, then the main state.
    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 0.1f) outer.SetNextStateToMain();
        }
    }

    public class Idle : EntityState { }

    /// Fires projectilePrefab after delayBeforeFiringProjectile, then leaves after duration.
    public class GenericProjectileBaseState : BaseState
    {
        public GameObject projectilePrefab;
        public string attackSoundString;
        public float baseDuration, baseDelayBeforeFiringProjectile, damageCoefficient, force, recoilAmplitude, bloom;
        protected float stopwatch, duration, delayBeforeFiringProjectile;
        protected bool firedProjectile;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            delayBeforeFiringProjectile = baseDelayBeforeFiringProjectile / attackSpeedStat;
            if (characterBody) characterBody.SetAimTimer(2f);
            PlayAnimation(duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= delayBeforeFiringProjectile && !firedProjectile)
            {
                firedProjectile = true;
                FireProjectile();
            }
            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        protected virtual void FireProjectile()
        {
            Util.PlaySound(attackSoundString, gameObject);
            if (!isAuthority || !projectilePrefab) return;
            Ray aimRay = GetAimRay();
            var info = new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner = gameObject,
                damage = damageStat * damageCoefficient,
                force = force,
                crit = RollCrit()
            };
            ModifyProjectileInfo(ref info);
            ProjectileManager.instance.FireProjectile(info);
        }

        public virtual void ModifyProjectileInfo(ref FireProjectileInfo fireProjectileInfo) { }
        public virtual void PlayAnimation(float duration) { }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseState
    {
        public static GameObject hitEffectPrefab;
    }
}
