/*
 * Grants one stack of the wyrm jets air buff while a living body with the WyrmJets talent is off
 * the ground, and clears it otherwise. FixedUpdate runs on the server or the owning client and
 * calls SetBuffCount only when the airborne result changes, which it tracks in lastActive.
 * OnDisable sets the count back to zero.
 */
using DrogozSurvivor.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Components
{
    public class DrogozWyrmJetsComponent : MonoBehaviour
    {
        private CharacterBody body;
        private DrogozMiscComponent talents;
        private bool lastActive;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            talents = GetComponent<DrogozMiscComponent>();
        }

        private void FixedUpdate()
        {
            if (!body || !DrogozCards.wyrmJetsAirBuff)
            {
                return;
            }

            if (!NetworkServer.active && !body.hasEffectiveAuthority)
            {
                return;
            }

            bool airborne = talents && talents.HasWyrmJets && body.healthComponent && body.healthComponent.alive &&
                body.characterMotor && !body.characterMotor.isGrounded;

            // For example, leaving the ground flips the result from false to true and sets the
            // count to 1, while staying airborne changes nothing.
            if (airborne == lastActive)
            {
                return;
            }

            lastActive = airborne;
            body.SetBuffCount(DrogozCards.wyrmJetsAirBuff.buffIndex, airborne ? 1 : 0);
        }

        private void OnDisable()
        {
            if (body && DrogozCards.wyrmJetsAirBuff)
            {
                body.SetBuffCount(DrogozCards.wyrmJetsAirBuff.buffIndex, 0);
            }
        }
    }
}
