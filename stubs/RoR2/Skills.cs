// Stand-in for the game (RoR2): state machines, skill slots, skill definitions and families, and the
// skill transformation controller.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));

        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject ? gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName) : null;

        private void Start()
        {
            if (state == null) SetState(EntityStateCatalog.InstantiateState(initialStateType));
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = null;
            old?.OnExit();
            state = newState;
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            if (state == null) return;
            state.fixedAge += Time.fixedDeltaTime;
            state.FixedUpdate();
        }

        private void Update()
        {
            if (state == null) return;
            state.age += Time.deltaTime;
            state.Update();
        }

        private void OnDestroy()
        {
            state?.OnExit();
            state = null;
        }
    }

    /// <summary>
    /// In this stub the class only holds the list. In the game it sends the listed machines' state
    /// changes over the network.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }

    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }
    }

    /// <summary>
    /// A skill slot: its family's chosen definition, overridden by the highest-priority override,
    /// with stock that recharges over the definition's interval unless the cooldown is blocked.
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public string loadoutTitleToken;
        public bool hideInCharacterSelect;
        public int stock;
        public float rechargeStopwatch;
        public float cooldownScale = 1f;
        private SkillDef baseSkill;
        private SkillDef currentSkill;
        private bool cooldownBlocked;
        private EntityState heldState;
        private readonly List<Override> overrides = new List<Override>();

        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Replacement,
            Contextual,
            Network
        }

        private struct Override
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef => currentSkill;
        public SkillDef baseSkillDef => baseSkill;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        /// <summary>
        /// In this stub maxStock is only the definition's baseMaxStock. In the game, bonus stock
        /// that the body gets from its items is added on top.
        /// </summary>
        public int maxStock => currentSkill ? Mathf.Max(0, currentSkill.baseMaxStock) : 0;
        public int rechargeStock => currentSkill ? currentSkill.rechargeStock : 0;

        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, GetFinalRechargeInterval() - rechargeStopwatch);

        public EntityStateMachine stateMachine => currentSkill ? EntityStateMachine.FindByCustomName(gameObject, currentSkill.activationStateMachineName) : null;

        private void Awake()
        {
            if (!baseSkill && _skillFamily && _skillFamily.variants.Length > 0) SetBaseSkill(_skillFamily.variants[0].skillDef);
        }

        public void SetBaseSkill(SkillDef newSkill)
        {
            baseSkill = newSkill;
            Refresh();
        }

        private void Refresh()
        {
            SkillDef chosen = overrides.Count > 0 ? overrides.OrderByDescending(o => o.priority).First().skillDef : baseSkill;
            if (chosen == currentSkill) return;
            currentSkill = chosen;
            rechargeStopwatch = 0f;
            if (currentSkill && currentSkill.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.Any(o => o.source == source && o.skillDef == skillDef && o.priority == priority)) return;
            overrides.Add(new Override { source = source, skillDef = skillDef, priority = priority });
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            Refresh();
        }

        /// <summary>
        /// This stub only multiplies the interval by cooldownScale and floors it at zero. The game
        /// also subtracts flat cooldown reduction, and it keeps a reduced interval from going below
        /// half a second.
        /// </summary>
        public float GetFinalRechargeInterval() => currentSkill ? Mathf.Max(0f, currentSkill.GetRechargeInterval(this) * cooldownScale) : 0f;

        public void SetBlockedCooldownSkillState(bool state) => cooldownBlocked = state;

        public void AddOneStock() => stock = Mathf.Min(stock + 1, Mathf.Max(stock, maxStock));

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        public bool CanExecute() => currentSkill && currentSkill.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            heldState = currentSkill.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (!currentSkill || stock >= maxStock || cooldownBlocked || rechargeStock <= 0) return;
            // A skill that begins its cooldown at its end does not recharge while its state runs.
            if (currentSkill.beginSkillCooldownOnSkillEnd && heldState != null)
            {
                EntityStateMachine machine = heldState.outer;
                if (machine && (machine.state == heldState || machine.nextState == heldState)) return;
                heldState = null;
            }
            rechargeStopwatch += Time.fixedDeltaTime * currentSkill.GetRechargeRate(this);
            float interval = GetFinalRechargeInterval();
            if (rechargeStopwatch < interval) return;
            stock = Mathf.Min(maxStock, stock + rechargeStock);
            rechargeStopwatch = stock >= maxStock ? 0f : rechargeStopwatch - interval;
        }
    }

    public class SkillTransformationController : MonoBehaviour
    {
        public string customName;
        public List<SkillDefRelationship> transformationSkillDefs = new List<SkillDefRelationship>();

        [Serializable]
        public class SkillDefRelationship
        {
            public SkillDef skillDef;
            public SkillDef overrideSkillDef;
            public GenericSkill.SkillOverridePriority priority;
        }

        public static bool TryFindByCustomName(GameObject gameObject, string name, out SkillTransformationController controller)
        {
            controller = gameObject ? gameObject.GetComponents<SkillTransformationController>().FirstOrDefault(c => c.customName == name) : null;
            return controller;
        }

        /// <summary>Each slot holding a listed definition takes its override.</summary>
        public void SetAllOverrides()
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
            {
                foreach (SkillDefRelationship relationship in transformationSkillDefs)
                {
                    if (skill.baseSkillDef == relationship.skillDef) skill.SetSkillOverride(this, relationship.overrideSkillDef, relationship.priority);
                }
            }
        }

        public void UnSetAllOverrides()
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
            {
                foreach (SkillDefRelationship relationship in transformationSkillDefs) skill.UnsetSkillOverride(this, relationship.overrideSkillDef, relationship.priority);
            }
        }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = Array.Empty<Variant>();

        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }
    }

    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = Array.Empty<string>();
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool attackSpeedBuffsRestockSpeed;
        public float attackSpeedBuffsRestockSpeed_Multiplier = 1f;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        public bool mustKeyPress;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;

        /// <summary>Attack speed above 1 speeds the recharge when the definition asks for it.</summary>
        public virtual float GetRechargeRate(GenericSkill skillSlot)
        {
            CharacterBody body = skillSlot ? skillSlot.characterBody : null;
            if (!attackSpeedBuffsRestockSpeed || !body) return 1f;
            return Mathf.Max(1f, 1f + (body.attackSpeed - 1f) * attackSpeedBuffsRestockSpeed_Multiplier);
        }

        /// <summary>Interrupts the slot's state machine with the activation state and spends the stock.</summary>
        public virtual EntityState OnExecute(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            // Unlike the game, this stub does not stop sprinting when cancelSprintingOnActivation
            // is set. It also does not report the activation to the character body.
            skillSlot.DeductStock(stockToConsume);
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            return state;
        }
    }
}
