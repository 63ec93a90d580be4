/*
 * Runs a temporary salvo mode on the rocket-launcher primary and keeps the card-barrage
 * bookkeeping. Begin swaps the primary to the barrage skill and fills its stock to a clamped ammo
 * count. End removes the swap and empties the stock, and OnDisable also calls it. During a card
 * barrage the component tracks refunds, heal and fuel percentages, extra card ammo and rockets
 * still in flight. BeginCardBarrage zeroes all of these, and EndCardBarrage clears the ammo and
 * rocket counts. DeferCooldown holds a salvo skill's recharge at zero each tick until
 * StartCooldown or End releases it.
 */
using RoR2;
using UnityEngine;
using DrogozSurvivor.Modules;
using DrogozSurvivor.Survivors.Drogoz;

namespace DrogozSurvivor.Components
{
    public class DrogozSalvoModeComponent : MonoBehaviour
    {
        private GenericSkill primary;
        private SkillTransformationController transformation;
        /// <summary>
        /// True only when this component set the override itself, so End removes only what Begin
        /// added.
        /// </summary>
        private bool manualOverride;
        private bool active;
        private GenericSkill cooldownSkill;
        private bool cooldownDeferred;
        private bool cardBarrageActive;
        private float baseRefundUsed;
        private float cardRefundUsed;
        private float cardHealPercentUsed;
        private float cardFuelPercentUsed;
        private int cardAmmo;
        /// <summary>
        /// Raised by RegisterRocket during a card barrage and lowered by each salvo rocket's
        /// UnregisterRocket; it never goes below zero.
        /// </summary>
        private int pendingRockets;

        public bool IsActive
        {
            get { return active; }
        }

        public bool CardBarrageActive
        {
            get { return cardBarrageActive; }
        }

        public float BaseRefundUsed
        {
            get { return baseRefundUsed; }
        }

        public float CardRefundUsed
        {
            get { return cardRefundUsed; }
        }

        public float CardHealPercentUsed
        {
            get { return cardHealPercentUsed; }
        }

        public float CardFuelPercentUsed
        {
            get { return cardFuelPercentUsed; }
        }

        public int CardAmmo
        {
            get { return cardAmmo; }
        }

        public bool HasPendingRockets
        {
            get { return pendingRockets > 0; }
        }

        public int PendingRocketCount
        {
            get { return pendingRockets; }
        }

        /// <summary>
        /// When set, replaces the survivor's SalvoBarrageDef as the skill Begin swaps in.
        /// </summary>
        public RoR2.Skills.SkillDef primarySkillOverride;

        public void BeginCardBarrage()
        {
            cardBarrageActive = true;
            baseRefundUsed = 0f;
            cardRefundUsed = 0f;
            cardHealPercentUsed = 0f;
            cardFuelPercentUsed = 0f;
            cardAmmo = 0;
            pendingRockets = 0;
        }

        public void EndCardBarrage()
        {
            cardBarrageActive = false;
            cardAmmo = 0;
            pendingRockets = 0;
        }

        public void AddBaseRefund(float amount)
        {
            // Negative amounts count as zero, so each total only grows until the next
            // BeginCardBarrage.
            baseRefundUsed += Mathf.Max(0f, amount);
        }

        public void AddCardRefund(float amount)
        {
            cardRefundUsed += Mathf.Max(0f, amount);
        }

        public void AddCardHealPercent(float amount)
        {
            cardHealPercentUsed += Mathf.Max(0f, amount);
        }

        public void AddCardFuelPercent(float amount)
        {
            cardFuelPercentUsed += Mathf.Max(0f, amount);
        }

        public bool AddCardAmmo(int amount)
        {
            // Example with a cap of 3: ammo 2 plus 5 gives 3 and returns true; at 3 the call
            // returns false and adds nothing.
            if (!cardBarrageActive || amount <= 0 || cardAmmo >= DrogozCards.HotSwapSalvoExtraCap)
            {
                return false;
            }

            cardAmmo = Mathf.Min(cardAmmo + amount, DrogozCards.HotSwapSalvoExtraCap);
            return true;
        }

        public bool ConsumeCardAmmo()
        {
            if (cardAmmo <= 0)
            {
                return false;
            }

            cardAmmo--;
            return true;
        }

        internal void DebugBeginCardBarrage()
        {
            BeginCardBarrage();
        }

        internal void DebugEndCardBarrage()
        {
            EndCardBarrage();
        }

        public void RegisterRocket()
        {
            if (cardBarrageActive)
            {
                pendingRockets++;
            }
        }

        public void UnregisterRocket()
        {
            if (pendingRockets > 0)
            {
                pendingRockets--;
            }
        }

        public int TotalAmmo(GenericSkill slot)
        {
            // Negative stock and a missing slot both count as zero before card ammo is added.
            return Mathf.Max(0, slot ? slot.stock : 0) + cardAmmo;
        }

        public void DeferCooldown(GenericSkill skill)
        {
            // Applies only to the skill whose def is named "DrogozSalvo".
            if (!skill || !skill.skillDef || skill.skillDef.skillName != "DrogozSalvo") return;
            cooldownSkill = skill;
            cooldownDeferred = true;
            cooldownSkill.rechargeStopwatch = 0f;
        }

        public void StartCooldown()
        {
            if (!cooldownDeferred) return;
            cooldownDeferred = false;
            if (cooldownSkill) cooldownSkill.rechargeStopwatch = 0f;
            cooldownSkill = null;
        }

        private void FixedUpdate()
        {
            // Zeroing the stopwatch each tick keeps the deferred skill's recharge from advancing.
            if (cooldownDeferred && cooldownSkill) cooldownSkill.rechargeStopwatch = 0f;
        }

        private RoR2.Skills.SkillDef BarrageSkill {
            get { return primarySkillOverride ? primarySkillOverride : DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance?.SalvoBarrageDef; }
        }

        public bool Begin(
            CharacterBody body,
            int? ammoOverride = null)
        {
            // Refuses to start if salvo mode is already running or if the primary is not the
            // rocket launcher.
            if (active || !body || !body.skillLocator || !body.skillLocator.primary) return false;
            if (DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance == null) return false;
            primary = body.skillLocator.primary;
            if (primary.skillDef != DrogozSurvivor.Survivors.Drogoz.DrogozSurvivor.instance.RocketLauncherDef) return false;
            transformation = GetComponent<SkillTransformationController>();
            manualOverride = false;

            // The config amount is clamped to 1..maxStock, and any override is clamped again. With
            // maxStock 4, a config of 6 gives 4 and an override of 0 gives 1.
            int ammo = Mathf.Clamp(ammoOverride ?? 
                Mathf.Clamp(DrogozConfig.ReignOfTerrorAmmo.Value, 1, primary.maxStock), 1, primary.maxStock);
            if (transformation)
            {
                transformation.SetAllOverrides();
                // SetAllOverrides may already have swapped in the barrage skill; the manual
                // override is added only if it has not.
                if (primary.skillDef != BarrageSkill)
                {
                    primary.SetSkillOverride(this, BarrageSkill, GenericSkill.SkillOverridePriority.Upgrade);
                    manualOverride = true;
                }
            }
            else
            {
                primary.SetSkillOverride(this, BarrageSkill, GenericSkill.SkillOverridePriority.Upgrade);
                manualOverride = true;
            }
            // Stock is set after the swap, so the count lands on the barrage skill.
            primary.stock = ammo;
            active = true;
            return true;
        }

        public void End()
        {
            EndCardBarrage();
            // The deferred cooldown and the barrage counters are released even when salvo mode is
            // not active.
            if (cooldownDeferred) StartCooldown();
            if (!active)
            {
                CharacterBody body = GetComponent<CharacterBody>();
                // If the mode is not marked active, cleanup still runs when the primary currently
                // holds the barrage skill; otherwise End stops here.
                GenericSkill candidate = primary ? primary : (body && body.skillLocator ? body.skillLocator.primary : null);
                if (!candidate || candidate.skillDef != BarrageSkill) return;
                primary = candidate;
            }
            active = false;
            if (!transformation) transformation = GetComponent<SkillTransformationController>();
            if (primary)
            {
                if (manualOverride) primary.UnsetSkillOverride(this, BarrageSkill, GenericSkill.SkillOverridePriority.Upgrade);
                if (transformation) transformation.UnSetAllOverrides();
                // Leaves the primary empty with its recharge progress reset.
                primary.stock = 0;
                primary.rechargeStopwatch = 0f;
            }
            transformation = null;
            manualOverride = false;
        }

        private void OnDisable()
        {
            // Ending on disable keeps the barrage override from lingering on the primary.
            End();
        }
    }
}
