// Stand-in for the game's entity states (EntityStates): the state base classes the plug-in derives
// from, the character's main and death states, and the spawn, idle and crowd-control states.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    [Serializable]
    public struct SerializableEntityStateType
    {
        /// <summary>
        /// Holds the Type itself, while the game's struct stores the type's name as a serialized
        /// string and looks the type up when stateType is read.
        /// </summary>
        private Type type;

        public SerializableEntityStateType(Type stateType)
        {
            type = stateType;
        }

        public Type stateType => type;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        public bool isAuthority => Util.HasEffectiveAuthority(outer.gameObject);

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        public Animator GetModelAnimator()
        {
            ModelLocator locator = modelLocator;
            return locator && locator.modelTransform ? locator.modelTransform.GetComponent<Animator>() : null;
        }

        public TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer >= 0) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            animator.SetFloat(playbackRateParam, 1f);
            PlayCrossfade(layerName, animationStateName, crossfadeDuration);
            AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(Mathf.Max(0, animator.GetLayerIndex(layerName)));
            if (clips.Length > 0 && duration > 0f) animator.SetFloat(playbackRateParam, clips[0].clip.length / duration);
        }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (!body) return;
            attackSpeedStat = body.attackSpeed;
            damageStat = body.damage;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        public Ray GetAimRay()
        {
            InputBankTest input = inputBank;
            return input ? new Ray(input.aimOrigin, input.aimDirection) : new Ray(transform.position, transform.forward);
        }

        /// <summary>Turns the character toward the aim; with snap it faces it at once.</summary>
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            // Duration and snap go unused in this stub, which only turns the facing direction; the
            // game's version also sets the body's aim timer for the duration and, with snap,
            // points the character along the aim at once.
            CharacterDirection direction = characterDirection;
            if (!direction) return;
            Vector3 flat = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
            if (flat.sqrMagnitude > 1e-6f) direction.moveVector = flat.normalized;
        }

        public bool RollCrit() => Util.CheckRoll(critStat);
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    /// <summary>Walking, facing, jumping and the skill buttons, read from the input bank.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void Update()
        {
            base.Update();
            HandleMovements();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority) PerformInputs();
        }

        public virtual void HandleMovements()
        {
            InputBankTest input = inputBank;
            if (!input) return;
            if (characterMotor) characterMotor.moveDirection = input.moveVector;
            if (!characterDirection) return;
            Vector3 aim = new Vector3(input.aimDirection.x, 0f, input.aimDirection.z);
            characterDirection.moveVector = characterBody && characterBody.alwaysAim && aim.sqrMagnitude > 1e-6f ? aim.normalized : input.moveVector;
        }

        private static void Press(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }

        protected virtual void PerformInputs()
        {
            InputBankTest input = inputBank;
            SkillLocator skills = skillLocator;
            if (!input) return;
            if (skills)
            {
                Press(skills.primary, input.skill1);
                Press(skills.secondary, input.skill2);
                Press(skills.utility, input.skill3);
                Press(skills.special, input.skill4);
            }
            CharacterMotor motor = characterMotor;
            if (input.jump.justPressed && motor && characterBody && (motor.isGrounded || motor.jumpCount < characterBody.maxJumpCount))
            {
                Vector3 velocity = motor.velocity;
                velocity.y = characterBody.jumpPower;
                motor.velocity = velocity;
                if (motor.Motor) motor.Motor.ForceUnground(0.1f);
                motor.jumpCount++;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class GenericCharacterDeath : BaseState
    {
        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayDeathAnimation();
        }

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) => PlayCrossfade("Body", "Death", crossfadeDuration);

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && shouldAutoDestroy && fixedAge >= 2f) UnityEngine.Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>Crowd control: the character does nothing until the duration ends.</summary>
    public class StunState : BaseState
    {
        public float duration;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class FrozenState : StunState
    {
    }
}
