/*
 * Spreads queued healing over time on the server, and destroys itself when the pool is used up, on
 * a non-server instance, or once the target has died.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Components
{
    public class DrogozHealOverTime : MonoBehaviour
    {
        private HealthComponent health;
        private float remainingAmount;
        private float totalAmount;
        private float duration;

        private void Awake()
        {
            health = GetComponent<HealthComponent>();
        }

        public void AddHeal(float amount, float seconds)
        {
            if (amount <= 0f) return;
            remainingAmount += amount;
            totalAmount += amount;
            duration = Mathf.Max(0.05f, seconds);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !health || !health.alive)
            {
                Destroy(this);
                return;
            }

            // Each tick heals totalAmount × step ÷ duration, capped by what remains: 10 queued
            // over 2 s heals 0.1 per 0.02 s step. totalAmount only grows and each AddHeal replaces
            // duration, so a later heal raises the rate.
            float amount = Mathf.Min(remainingAmount,
                totalAmount * Time.fixedDeltaTime / Mathf.Max(0.05f, duration));
            if (amount > 0f)
            {
                health.Heal(amount, default, true);
                remainingAmount -= amount;
            }
            if (remainingAmount <= 0.0001f) Destroy(this);
        }
    }
}
