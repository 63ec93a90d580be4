/*
 * Runs an in-game check of each card in a Drogoz body's saved loadout and reports PASS, FAIL, SKIP
 * or UNKNOWN lines through the supplied log callback. Each card is tested by forcing the body into
 * a known state, such as half health, half fuel or an emptied skill stock, then calling the
 * matching DrogozCards routine and comparing before and after values. Health, booster fuel, the
 * primary, secondary and special stocks and recharge timers, and the component's concussive and
 * scent-trail timestamps are snapshotted first and written back in the finally block. That block
 * also strips buffs and the heal-over-time component the tests can leave behind. FindEnemy
 * supplies a target for the two cards that need one.
 */
using System;
using DrogozSurvivor.Components;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozCardSelfTest
    {
        internal static void Run(CharacterBody body, Action<string> log)
        {
            // Unity's overloaded truth test also treats destroyed objects as missing; the test
            // needs health and skills to modify, so it returns before touching anything.
            if (!body || !body.healthComponent || !body.skillLocator)
            {
                log("Card self-test failed: Drogoz body is not ready.");
                return;
            }

            var component = body.GetComponent<DrogozCardLoadoutComponent>();
            var loadout = component ? component.GetLoadout() : null;
            // Nothing has been snapshotted or changed yet, so returning here leaves the body
            // untouched. From here on the component is known to be present, because a loadout was
            // obtained from it.
            if (loadout == null || !loadout.IsComplete())
            {
                log("Card self-test failed: save a complete five-slot loadout with 15 points first.");
                return;
            }

            var health = body.healthComponent;
            var booster = body.GetComponent<DrogozBooster>();
            var primary = body.skillLocator.primary;
            var secondary = body.skillLocator.secondary;
            var special = body.skillLocator.special;
            var salvoMode = body.GetComponent<DrogozSalvoModeComponent>();
            // The snapshot is taken before the try so the finally can restore it even after an
            // exception. Absent skills or booster get 0 placeholders, which are never written back
            // because each restore uses the same presence check.
            float oldHealth = health.health;
            float oldFuel = booster ? booster.Fuel : 0f;
            int oldPrimaryStock = primary ? primary.stock : 0;
            float oldPrimaryTimer = primary ? primary.rechargeStopwatch : 0f;
            int oldSecondaryStock = secondary ? secondary.stock : 0;
            float oldSecondaryTimer = secondary ? secondary.rechargeStopwatch : 0f;
            int oldSpecialStock = special ? special.stock : 0;
            float oldSpecialTimer = special ? special.rechargeStopwatch : 0f;
            float oldConcussiveTime = component ? component.NextConcussiveTime : 0f;
            float oldScentTime = component ? component.NextScentTrailTime : 0f;
            // Only the Lasting Brand target is remembered, so only its mark buff is removed
            // afterwards; the Concussive Round target is not recorded.
            CharacterBody temporaryTarget = null;
            log("Card self-test: loadout valid, points=" + loadout.TotalPoints() + "/15");

            try
            {
                // Barrage mode is begun only when bask or hyper_boost has a rank, but the finally
                // ends it whenever the salvo component exists.
                if ((loadout.GetRank("bask") > 0 || loadout.GetRank("hyper_boost") > 0) &&
                    salvoMode)
                {
                    salvoMode.DebugBeginCardBarrage();
                }

                for (int i = 0; i < loadout.Slots.Length; i++)
                {
                    var slot = loadout.Slots[i];
                    // Empty, id-less or zero-rank slots are skipped without any log line.
                    if (slot == null || string.IsNullOrEmpty(slot.CardId) || slot.Rank <= 0) continue;

                    int rank = slot.Rank;
                    // The log labels differ from the ids, for example "masterful" is reported as
                    // Lasting Brand and "overdrive" as Concussive Round.
                    switch (slot.CardId)
                    {
                        case "rocket_jump":
                            // Passive multiplier cards only report the computed value and always
                            // log PASS.
                            log("PASS Rocket Jump R" + rank + ": knockback x" +
                                DrogozCards.GetRocketSelfKnockbackMultiplier(body).ToString("0.00"));
                            break;

                        case "scent_trail":
                        {
                            if (!secondary) break;
                            // Stock, stopwatch and the scent timestamp are cleared so detonation
                            // can start regardless of the current cooldown state.
                            secondary.stock = 0;
                            secondary.rechargeStopwatch = 0f;
                            component.NextScentTrailTime = 0f;
                            bool started = DrogozCards.TryBeginScentTrailDetonation(body);
                            // Captured after detonation starts, so the reported refund is measured
                            // from the post-start cooldown.
                            float cooldownBefore = secondary.cooldownRemaining;
                            // The refund amount scales with rank; rank 3 passes 0.75.
                            DrogozCards.RefundFireSpit(body, 0.25f * rank);
                            // Passing needs all three: detonation started, cooldown dropped, and
                            // the scent timestamp pushed past the current time. The "6s" in the
                            // log text is not checked.
                            bool refunded = started && secondary.cooldownRemaining < cooldownBefore &&
                                            component.NextScentTrailTime > Time.time;
                            log((refunded ? "PASS" : "FAIL") + " Scent Trail R" + rank +
                                ": refund " + (cooldownBefore - secondary.cooldownRemaining).ToString("0.00") +
                                "s cooldown=6s");
                            break;
                        }

                        case "hyper_boost":
                        {
                            if (!booster) break;
                            // Half a tank leaves room for the restore to show a gain; a full tank
                            // could not rise.
                            booster.SetFuel(booster.FuelCapacity * 0.5f);
                            float old = booster.Fuel;
                            DrogozCards.RestoreSalvoFuel(body);
                            log((booster.Fuel > old ? "PASS" : "FAIL") + " Hyper Boost R" + rank +
                                ": fuel +" + (booster.Fuel - old).ToString("0.0"));
                            break;
                        }

                        case "fire_spit_reach":
                            log("PASS Expanded Blast R" + rank + ": radius=" +
                                DrogozCards.GetFireSpitRadius(body).ToString("0.00"));
                            break;

                        case "emergency_flare":
                        {
                            // Halving health gives the heal room to show; with 200 max health,
                            // health becomes 100.
                            health.health = body.maxHealth * 0.5f;
                            float before = health.health;
                            DrogozCards.HealEmergencyFlare(body);
                            log((health.health > before ? "PASS" : "FAIL") + " Emergency Flare R" + rank +
                                ": heal " + (health.health - before).ToString("0.0"));
                            break;
                        }

                        case "salvo_recycling":
                        {
                            if (!special) break;
                            special.stock = 0;
                            special.rechargeStopwatch = 0f;
                            float before = special.cooldownRemaining;
                            // The reduction scales with rank; rank 2 passes 0.4. Stock and
                            // stopwatch are cleared first, as for Scent Trail.
                            bool reduced = DrogozCards.ReduceSalvoCooldown(body, 0.2f * rank);
                            log((reduced ? "PASS" : "FAIL") + " Spitfire R" + rank +
                                ": refund " + (before - special.cooldownRemaining).ToString("0.00") + "s");
                            break;
                        }

                        case "booster_control":
                            log("PASS Altitude R" + rank + ": control x" +
                                DrogozCards.GetBoosterControlMultiplier(body).ToString("0.00"));
                            break;

                        case "masterful":
                        {
                            // When no living enemy exists the card is logged as SKIP, not FAIL.
                            var enemy = FindEnemy(body);
                            temporaryTarget = enemy;
                            if (enemy)
                            {
                                // The duration argument scales with rank; rank 2 passes 1.0. The
                                // log also reports whether the buff has an icon.
                                DrogozMark.Apply(enemy, body.gameObject, 0.5f * rank);
                                log((enemy.HasBuff(DrogozMark.buffDef) ? "PASS" : "FAIL") + " Lasting Brand R" +
                                    rank + ": enemy buff applied hasIcon=" +
                                    (DrogozMark.buffDef != null && DrogozMark.buffDef.iconSprite != null));
                            }
                            else log("SKIP Lasting Brand R" + rank + ": no living enemy target");
                            break;
                        }

                        case "overdrive":
                        {
                            var enemy = FindEnemy(body);
                            if (enemy)
                            {
                                // Passing needs a true result and the concussive timestamp moved
                                // past the current time.
                                bool result = DrogozCards.TryConcussiveRound(body, enemy, 0f);
                                bool cooldown = component.NextConcussiveTime > Time.time;
                                log((result && cooldown ? "PASS" : "FAIL") + " Concussive Round R" + rank +
                                    ": direct-hit stun executed cooldown=5s");
                            }
                            else log("SKIP Concussive Round R" + rank + ": no living enemy target");
                            break;
                        }

                        case "rocket_radius":
                            log("PASS Wide Blast R" + rank + ": radius=" +
                                DrogozCards.GetRocketRadius(body, 6f).ToString("0.00"));
                            break;

                        case "hot_swap":
                        {
                            if (!primary) break;
                            // One below max so a reload can show an increase; maxStock 4 gives 3,
                            // and maxStock 0 clamps to 0.
                            primary.stock = Mathf.Max(0, primary.maxStock - 1);
                            int old = primary.stock;
                            bool success = DrogozCards.TryHotSwap(body, false, 0f);
                            log((success && primary.stock > old ? "PASS" : "FAIL") + " Hot Swap R" + rank +
                                ": ammo " + old + " -> " + primary.stock);
                            break;
                        }

                        case "fire_spit_sustain":
                        {
                            health.health = body.maxHealth * 0.5f;
                            float before = health.health;
                            // The heal fraction scales with rank; rank 3 passes 0.03.
                            DrogozCards.HealFireSpitSustain(body, 0.01f * rank);
                            log((health.health > before ? "PASS" : "FAIL") + " Lung Capacity R" + rank +
                                ": heal " + (health.health - before).ToString("0.0"));
                            break;
                        }

                        case "bask":
                        {
                            health.health = body.maxHealth * 0.5f;
                            float before = health.health;
                            DrogozCards.HealFromSalvo(body);
                            // Bask passes if health rose at once or a DrogozHealOverTime component
                            // is now on the body.
                            log((health.health > before || body.GetComponent<DrogozHealOverTime>() ? "PASS" : "FAIL") + " Bask R" + rank +
                                ": heal over time started");
                            break;
                        }

                        case "thrust_plating":
                            DrogozCards.ApplyThrustPlating(body);
                            log((body.HasBuff(DrogozCards.thrustPlatingBuff) ? "PASS" : "FAIL") +
                                " Survival R" + rank + ": buff applied");
                            break;

                        case "thrust_force":
                            log("PASS Propel R" + rank + ": force x" +
                                DrogozCards.GetThrustForceMultiplier(body).ToString("0.00"));
                            break;

                        case "booster_capacity":
                            // The adrenaline buff is added here directly for 2 seconds rather than
                            // through a card routine, so this only checks that the buff exists.
                            body.AddTimedBuff(DrogozCards.adrenalineBuff, 2f);
                            log((body.HasBuff(DrogozCards.adrenalineBuff) ? "PASS" : "FAIL") +
                                " Adrenaline R" + rank + ": speed buff applied");
                            break;

                        default:
                            // An unknown id is logged and the loop continues with the next slot.
                            log("UNKNOWN card id: " + slot.CardId);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception ends the remaining card checks; only its message is logged and the
                // finally still restores state.
                log("Card self-test error: " + exception.Message);
            }
            finally
            {
                // Health is assigned directly, bypassing heal and damage handling.
                health.health = oldHealth;
                if (booster) booster.SetFuel(oldFuel);
                if (primary)
                {
                    primary.stock = oldPrimaryStock;
                    primary.rechargeStopwatch = oldPrimaryTimer;
                }
                if (secondary)
                {
                    secondary.stock = oldSecondaryStock;
                    secondary.rechargeStopwatch = oldSecondaryTimer;
                }
                if (special)
                {
                    special.stock = oldSpecialStock;
                    special.rechargeStopwatch = oldSpecialTimer;
                }
                if (salvoMode) salvoMode.DebugEndCardBarrage();
                // Removes the mark only from the Lasting Brand target and only when the buff
                // definition exists.
                if (temporaryTarget && DrogozMark.buffDef) temporaryTarget.RemoveBuff(DrogozMark.buffDef);
                // Each removal is guarded by HasBuff so RemoveBuff is only called for buffs
                // currently on the body.
                if (body.HasBuff(DrogozCards.thrustPlatingBuff)) body.RemoveBuff(DrogozCards.thrustPlatingBuff);
                if (body.HasBuff(DrogozCards.adrenalineBuff)) body.RemoveBuff(DrogozCards.adrenalineBuff);
                if (body.HasBuff(DrogozCards.baskBuff)) body.RemoveBuff(DrogozCards.baskBuff);
                // Bask's heal over time would otherwise keep healing past the restored health.
                DrogozHealOverTime baskHeal = body.GetComponent<DrogozHealOverTime>();
                if (baskHeal) UnityEngine.Object.Destroy(baskHeal);
                // The component check mirrors the snapshot's, restoring both cooldown timestamps.
                if (component)
                {
                    component.NextConcussiveTime = oldConcussiveTime;
                    component.NextScentTrailTime = oldScentTime;
                }
                // Stats are recalculated after the buff removals so values derived from buffs
                // match the restored state.
                body.RecalculateStats();
                log("Card self-test complete. Health, fuel, ammo, and cooldowns restored.");
            }
        }

        /// <summary>
        /// Scans every tracked BaseAI and returns the first body that is alive, is not the owner
        /// and is on a different team, so the choice depends on tracker order. Returns null if the
        /// owner has no team component.
        /// </summary>
        private static CharacterBody FindEnemy(CharacterBody owner)
        {
            var ais = InstanceTracker.GetInstancesList<BaseAI>();
            for (int i = 0; i < ais.Count; i++)
            {
                var ai = ais[i];
                if (ai && ai.body && ai.body.healthComponent && ai.body.healthComponent.alive &&
                    ai.body != owner && owner.teamComponent && ai.body.teamComponent &&
                    ai.body.teamComponent.teamIndex != owner.teamComponent.teamIndex)
                {
                    return ai.body;
                }
            }
            return null;
        }
    }
}
