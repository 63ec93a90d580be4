/*
 * Arming state for the salvo special. It finds or adds the salvo mode component, defers the
 * special's cooldown through it when the special is this skill, and pauses the magazine reload for
 * the arm time. On the authority it either captures the primary stock and starts the salvo after 1
 * s, or, with HasReignOfTerror, starts at once with no captured ammo. With empty primary stock and
 * no HasReignOfTerror, it refunds the activating slot's stock and starts the cooldown instead.
 */
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace DrogozSurvivor.SkillStates
{
    public class Salvo : BaseSkillState
    {
        public static SkillDef barrageSkillDef;
        private bool canArm;
        private bool began;
        private float armDuration;
        /// <summary>
        /// Null means no ammo count was captured; this is the HasReignOfTerror path.
        /// </summary>
        private int? armedAmmo;
        private DrogozSalvoModeComponent mode;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "SalvoArm", 0.1f);

            StartAimMode(GetAimRay(), 1f, false);
            DrogozSounds.PlaySalvoArm(characterBody ? characterBody.corePosition : transform.position);
            var misc = GetComponent<DrogozMiscComponent>();
            var immediate = misc && misc.HasReignOfTerror;
            // The arm time is not scaled by attack speed.
            armDuration = immediate ? 0.15f : 1f;
            var magazine = GetComponent<DrogozMagazineRechargeComponent>();
            if (magazine)
            {
                magazine.InterruptReload(armDuration);
            }
            mode = GetComponent<DrogozSalvoModeComponent>();
            if (!mode)
            {
                mode = gameObject.AddComponent<DrogozSalvoModeComponent>();
            }

            var special = skillLocator ? skillLocator.special : null;
            if (special && special.skillDef && special.skillDef.skillName == "DrogozSalvo")
            {
                mode.DeferCooldown(special);
            }

            // Everything above runs on every instance; stock checks and starting the salvo run
            // only on the authority.
            if (!isAuthority)
            {
                return;
            }

            var primary = skillLocator ? skillLocator.primary : null;
            if (!primary)
            {
                mode.StartCooldown();
                return;
            }

            // Nothing can fire, so the spent stock goes back to the activating slot and canArm
            // stays false, which leaves BeginSalvo inert.
            if (!immediate && primary.stock <= 0)
            {
                if (activatorSkillSlot)
                {
                    activatorSkillSlot.AddOneStock();
                }

                mode.StartCooldown();
                return;
            }

            // With 3 rockets in stock, 3 is captured and passed to Begin.
            armedAmmo = immediate ? (int?)null : primary.stock;
            canArm = true;
            if (immediate)
            {
                // If Begin fails here, the call from FixedUpdate after 0.15 s tries once more.
                BeginSalvo();
            }
        }

        private void BeginSalvo()
        {
            // Guards against a second start and against starting when arming was refused.
            if (began || !canArm || !mode)
            {
                return;
            }

            began = mode.Begin(characterBody, armedAmmo);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Nothing happens before the arm time ends, whichever instance this is.
            if (fixedAge < armDuration)
            {
                return;
            }

            if (!isAuthority)
            {
                return;
            }

            BeginSalvo();
            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
