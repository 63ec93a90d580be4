/*
 * Holds a body's card loadout and answers rank queries from it. Until DrogozCards initializes the
 * body, or SetLoadout is called, it retries initialization each physics step. Once initialized it
 * watches health and grants a timed adrenaline buff when health falls through 30%, with a
 * cooldown. It also counts consecutive failures of two card abilities for callers to read.
 */
using RoR2;
using UnityEngine;
using DrogozSurvivor.Modules;

namespace DrogozSurvivor.Components
{
    public class DrogozCardLoadoutComponent : MonoBehaviour
    {
        CharacterBody body;
        /// <summary>
        /// Starts empty until a loadout is set.
        /// </summary>
        CardLoadout loadout = new CardLoadout();
        bool initialized;
        int hotSwapFailures;
        int concussiveFailures;
        float lastHealthPercent = -1f;
        float nextAdrenalineTime;
        internal float NextConcussiveTime;
        internal float NextScentTrailTime;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            if (!initialized && DrogozCards.InitializeBodyLoadout(body))
            {
                initialized = true;
            }

            if (!initialized || !body || !body.healthComponent || body.maxHealth <= 0f)
            {
                return;
            }

            float healthPercent = Mathf.Clamp01(body.healthComponent.health / body.maxHealth);
            // Fires only on a crossing, for example 0.35 to 0.28; the -1 start means the first
            // sample never triggers, and it re-arms after 10 s.
            if (lastHealthPercent > 0.30f && healthPercent <= 0.30f && Time.time >= nextAdrenalineTime)
            {
                int rank = DrogozCards.GetRank(body, "booster_capacity");
                if (rank > 0 && DrogozCards.adrenalineBuff)
                {
                    body.AddTimedBuff(DrogozCards.adrenalineBuff, 2f);
                    nextAdrenalineTime = Time.time + 10f;
                    // The logged speed bonus is 0.10 per rank computed just for this message.
                    Log.Debug("Buffs", $"Adrenaline applied body={body.name} rank={rank} speedBonus={0.10f * rank:0.00} duration=2s");
                }
            }
            lastHealthPercent = healthPercent;
        }

        public void SetLoadout(CardLoadout value)
        {
            bool valid = value != null && value.IsComplete();
            // Null or incomplete loadouts are replaced by an empty one; valid ones are stored as a
            // clone.
            loadout = valid ? value.Clone() : new CardLoadout();
            // Marks initialized even on rejection, which stops the FixedUpdate initialization
            // retries.
            initialized = true;
            Log.Debug("Loadouts", $"{name} loadout accepted={valid} requestedPoints={(value != null ? value.TotalPoints() : 0)}/{CardLoadout.PointBudget} requested={Describe(value)} active={Describe(loadout)}");
        }

        static string Describe(CardLoadout value)
        {
            if (value == null || value.Slots == null)
            {
                return "none";
            }

            string text = "";
            for (int i = 0; i < value.Slots.Length; i++)
            {
                var slot = value.Slots[i];
                // Each slot prints as id:R plus rank, or "empty".
                text += (i > 0 ? ", " : "") + (slot != null && !string.IsNullOrEmpty(slot.CardId) ? slot.CardId + ":R" + slot.Rank : "empty");
            }
            return text;
        }

        public CardLoadout GetLoadout()
        {
            // Hands out a clone rather than the held instance.
            return loadout.Clone();
        }

        public int GetRank(string cardId)
        {
            return loadout != null ? loadout.GetRank(cardId) : 0;
        }

        public int HotSwapFailures => hotSwapFailures;
        public void RegisterHotSwapAttempt(bool success)
        {
            // Counts consecutive failures; any success resets the count to 0.
            hotSwapFailures = success ? 0 : hotSwapFailures + 1;
        }

        public int ConcussiveFailures => concussiveFailures;
        public void RegisterConcussiveAttempt(bool success)
        {
            concussiveFailures = success ? 0 : concussiveFailures + 1;
        }
    }
}
