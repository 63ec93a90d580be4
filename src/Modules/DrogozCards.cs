/*
 * Implements the Drogoz loadout card effects: it creates five buffs, hooks damage intake, body
 * awake and stat recalculation, and gives other code entry points that scale radii, forces, heals
 * and cooldowns by card rank. Every effect reads its rank through GetRank, which gives 0 when
 * cards are disabled or the body has no DrogozCardLoadoutComponent, so rank 0 leaves values at
 * their base. Rocket hits enter through OnRocketHit. It rolls Concussive Round and Hot Swap, then
 * applies the salvo-only refunds, healing and fuel, each capped by a running total kept on
 * DrogozSalvoModeComponent. Cooldown refunds are applied in place when the server has authority
 * over the body, and otherwise sent to the owning client. Init must run before the buffs exist or
 * the hooks fire; calling it again does nothing.
 */
#nullable enable
using System;
using DrogozSurvivor.Components;
using R2API;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Modules
{
    internal static class DrogozCards
    {
        /// <summary>
        /// Total seconds RefundSalvo may take off the Salvo cooldown, checked against the
        /// component's CardRefundUsed.
        /// </summary>
        internal const float SalvoRefundCap = 5f;
        /// <summary>
        /// Total for RefundBaseSalvo, checked against BaseRefundUsed; at 0.225 s per hit the cap is
        /// reached after 20 hits.
        /// </summary>
        internal const float SalvoBaseRefundCap = 4.5f;
        internal const float SalvoBaseRefundPerHit = 0.225f;
        internal const float ScentTrailRefundCap = 5f;
        /// <summary>
        /// Minimum gap in seconds between Scent Trail detonations for one body, stored as the
        /// loadout's NextScentTrailTime.
        /// </summary>
        internal const float ScentTrailCooldown = 6f;
        /// <summary>
        /// Started only by a successful stun; failed rolls leave NextConcussiveTime unchanged.
        /// </summary>
        internal const float ConcussiveCooldown = 5f;
        /// <summary>
        /// Chance per rank for Hot Swap, so rank 3 rolls against 0.18.
        /// </summary>
        internal const float HotSwapChancePerRank = 0.06f;
        /// <summary>
        /// Ceiling on bonus Salvo ammo; once CardAmmo reaches 6, TryHotSwap returns before rolling.
        /// </summary>
        internal const int HotSwapSalvoExtraCap = 6;
        internal const float SpitfireSpeedDuration = 3f;
        /// <summary>
        /// Added to moveSpeedMultAdd per rank while the Spitfire buff is active, so rank 2 gives
        /// +0.20.
        /// </summary>
        internal const float SpitfireSpeedPerRank = 0.10f;
        /// <summary>
        /// The buff fields are set once by Init; readers test them with Unity's truthiness, so
        /// buff-based effects quietly do nothing until Init has run.
        /// </summary>
        internal static BuffDef thrustPlatingBuff;
        internal static BuffDef baskBuff;
        internal static BuffDef adrenalineBuff;
        internal static BuffDef wyrmJetsAirBuff;
        internal static BuffDef spitfireBuff;
        /// <summary>
        /// Keeps the three event subscriptions from being added twice.
        /// </summary>
        private static bool hooked;

        internal static void Init()
        {
            // The first buff doubles as an "already initialised" marker, which makes repeat calls
            // return at once.
            if (thrustPlatingBuff)
            {
                return;
            }

            // Takes the vanilla armor boost icon and color when it loads, and falls back to a
            // fixed blue otherwise; RefreshBuffIcons can later replace the icon.
            BuffDef armor = RoR2Content.Buffs.ArmorBoost;
            thrustPlatingBuff = Content.CreateAndAddBuff(
                "PERSONAL_DROGOZ_THRUST_PLATING", armor ? armor.iconSprite : null,
                armor ? armor.buffColor : new Color(0.6f, 0.8f, 1f), false, false);
            thrustPlatingBuff.isCooldown = false;
            thrustPlatingBuff.isHidden = false;

            // Bask: orange heal buff.
            baskBuff = Content.CreateAndAddBuff(
                "PERSONAL_DROGOZ_BASK", null,
                new Color(1f, 0.45f, 0.1f), false, false);
            baskBuff.isCooldown = false;
            baskBuff.isHidden = false;

            // Overdrive: dashing adrenaline spark buff.
            adrenalineBuff = Content.CreateAndAddBuff(
                "PERSONAL_DROGOZ_ADRENALINE", null,
                new Color(1f, 0.65f, 0.2f), false, false);
            adrenalineBuff.isCooldown = false;
            adrenalineBuff.isHidden = false;

            // Wyrm Jets: thermalshielding icon signals airborne damage reduction.
            wyrmJetsAirBuff = Content.CreateAndAddBuff(
                "PERSONAL_DROGOZ_WYRM_JETS_AIR",
                DrogozIcons.LoadEmbeddedSprite("thermalshielding.png"),
                new Color(1f, 0.55f, 0.15f), false, false);
            wyrmJetsAirBuff.isCooldown = false;
            wyrmJetsAirBuff.isHidden = false;

            // Spitfire: orange speed buff.
            spitfireBuff = Content.CreateAndAddBuff(
                "PERSONAL_DROGOZ_SPITFIRE_SPEED", null,
                new Color(1f, 0.6f, 0.2f), false, false);
            spitfireBuff.isCooldown = false;
            spitfireBuff.isHidden = false;

            if (!hooked)
            {
                // Damage reductions are applied in this hook before the original TakeDamage runs.
                On.RoR2.HealthComponent.TakeDamage += HandleTakeDamage;
                // Every body that wakes gets a chance to set up its card loadout;
                // InitializeBodyLoadout filters out the ones that don't apply.
                CharacterBody.onBodyAwakeGlobal += HandleBodyAwake;
                RecalculateStatsAPI.GetStatCoefficients += HandleStatCoefficients;
                hooked = true;
            }
        }

        /// <summary>
        /// Replaces buff icons with card icons looked up by card ID. A buff keeps its current icon
        /// when the card, its icon or the buff is missing, so the method can be called at any time
        /// after Init.
        /// </summary>
        internal static void RefreshBuffIcons()
        {
            CardDefinition? survival = DrogozCardCatalog.Find("thrust_plating");
            CardDefinition? bask = DrogozCardCatalog.Find("bask");
            CardDefinition? overdrive = DrogozCardCatalog.Find("booster_capacity");
            CardDefinition? spitfire = DrogozCardCatalog.Find("salvo_recycling");

            if (survival != null && survival.Icon && thrustPlatingBuff)
            {
                thrustPlatingBuff.iconSprite = survival.Icon;
            }
            if (bask != null && bask.Icon && baskBuff)
            {
                baskBuff.iconSprite = bask.Icon;
            }
            // Adrenaline buff uses Overdrive card icon.
            if (overdrive != null && overdrive.Icon && adrenalineBuff)
            {
                adrenalineBuff.iconSprite = overdrive.Icon;
            }
            // Spitfire buff uses Spitfire card icon.
            if (spitfire != null && spitfire.Icon && spitfireBuff)
            {
                spitfireBuff.iconSprite = spitfire.Icon;
            }

            Log.Debug("Buffs",
                FormattableString.Invariant(
                    $"Card buff icons: Survival={survival?.Icon != null} Bask={bask?.Icon != null} Adrenaline={overdrive?.Icon != null}"));
        }

        /// <summary>
        /// Returns 0 when cards are disabled in config, the body is null, the ID is empty or the
        /// body carries no loadout component; callers treat 0 as "card not taken".
        /// </summary>
        internal static int GetRank(CharacterBody? body, string cardId)
        {
            if (!DrogozConfig.LoadoutCardsEnabled.Value || body == null || string.IsNullOrEmpty(cardId))
            {
                return 0;
            }

            DrogozCardLoadoutComponent? loadout = body.GetComponent<DrogozCardLoadoutComponent>();
            return loadout ? loadout.GetRank(cardId) : 0;
        }

        /// <summary>
        /// Both speed bonuses need the buff and a positive rank of the matching card, and they add
        /// together: booster_capacity rank 2 plus salvo_recycling rank 1 gives +0.30.
        /// </summary>
        private static void HandleStatCoefficients(CharacterBody? body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body == null)
            {
                return;
            }

            // Overdrive speed bonus (travel speed).
            if (adrenalineBuff && body.HasBuff(adrenalineBuff))
            {
                int rank = GetRank(body, "booster_capacity");
                if (rank > 0)
                {
                    // The Overdrive bonus is read from the booster_capacity card and uses an
                    // inline 0.10 per rank.
                    args.moveSpeedMultAdd += 0.10f * rank;
                }
            }

            // Spitfire speed bonus (travel speed).
            if (spitfireBuff && body.HasBuff(spitfireBuff))
            {
                int rank = GetRank(body, "salvo_recycling");
                if (rank > 0)
                {
                    args.moveSpeedMultAdd += SpitfireSpeedPerRank * rank;
                }
            }
        }

        private static void HandleBodyAwake(CharacterBody body)
        {
            InitializeBodyLoadout(body);
        }

        /// <summary>
        /// Returns false for missing or non-player bodies and for client bodies without authority,
        /// true otherwise. It adds the loadout component on first use. On a host both network
        /// branches below run, so the loadout is set locally and also sent as a message.
        /// </summary>
        internal static bool InitializeBodyLoadout(CharacterBody body)
        {
            // && binds tighter than ||, so the authority test applies only while a client is
            // active; a server with no client passes here and is filtered by the branch below.
            if (!body || !body.isPlayerControlled || NetworkClient.active && !body.hasEffectiveAuthority)
            {
                return false;
            }

            DrogozCardLoadoutComponent? loadout = body.GetComponent<DrogozCardLoadoutComponent>();
            if (!loadout)
            {
                loadout = body.gameObject.AddComponent<DrogozCardLoadoutComponent>();
            }

            if (!DrogozConfig.LoadoutCardsEnabled.Value)
            {
                // Disabled cards still get an empty loadout, so stale ranks from an earlier state
                // are cleared.
                loadout.SetLoadout(new CardLoadout());
                return true;
            }

            CardLoadout current = DrogozCardLoadoutStorage.Current;
            Log.Debug("Networking",
                FormattableString.Invariant(
                    $"Body loadout init {body.name} server={NetworkServer.active} client={NetworkClient.active} authority={body.hasEffectiveAuthority} localComplete={current.IsComplete()} points={current.TotalPoints()}"));
            // The server sets the loadout directly only for bodies it has authority over; other
            // players' loadouts reach it through the message below.
            if (NetworkServer.active && body.hasEffectiveAuthority)
            {
                loadout.SetLoadout(current);
            }

            if (NetworkClient.active && body.hasEffectiveAuthority)
            {
                NetworkIdentity? identity = body.GetComponent<NetworkIdentity>();
                if (identity)
                {
                    // The authoritative client sends its stored loadout, keyed by the body's
                    // network ID, so the server can attach it to the matching body.
                    new Networking.SyncDrogozCards(identity.netId, current).Send(R2API.Networking.NetworkDestination.Server);
                }
            }

            return true;
        }

        /// <summary>
        /// GetRank runs before the body check because it returns 0 for a null body. The buff marks
        /// the 3 s window; at rank 4 hits taken during it are cut by 20%.
        /// </summary>
        internal static void ApplyThrustPlating(CharacterBody body)
        {
            int rank = GetRank(body, "thrust_plating");
            if (!body || !thrustPlatingBuff || rank <= 0)
            {
                return;
            }

            // The buff lasts 3 s. The 5% per rank reduction itself is applied in HandleTakeDamage.
            body.AddTimedBuff(thrustPlatingBuff, 3f);
            Log.Debug("Buffs",
                FormattableString.Invariant(
                    $"Survival applied body={body.name} rank={rank} reduction={0.05f * rank:0.00} duration=3s buffIndex={thrustPlatingBuff.buffIndex} hasIcon={thrustPlatingBuff.iconSprite != null}"));
        }

        /// <summary>
        /// Server only; heals 2% of max health per rank in one instant heal, so rank 3 on 500 max
        /// health restores 30.
        /// </summary>
        internal static void HealEmergencyFlare(CharacterBody body)
        {
            int rank = GetRank(body, "emergency_flare");
            if (!NetworkServer.active || !body || !body.healthComponent || rank <= 0)
            {
                return;
            }

            float amount = body.maxHealth * 0.02f * rank;
            body.healthComponent.Heal(amount, new ProcChainMask());
            Log.Debug("Abilities",
                FormattableString.Invariant($"Emergency Flare healed body={body.name} rank={rank} amount={amount:0.0}"));
        }

        /// <summary>
        /// healPercent is a fraction of max health: 0.05 on 400 max health heals 20, and zero or
        /// negative values do nothing.
        /// </summary>
        internal static void HealFireSpitSustain(CharacterBody body, float healPercent)
        {
            if (!NetworkServer.active || !body || !body.healthComponent || healPercent <= 0f)
            {
                return;
            }

            float amount = body.maxHealth * healPercent;
            body.healthComponent.Heal(amount, new ProcChainMask());
            Log.Debug("Abilities",
                FormattableString.Invariant($"Lung Capacity healed body={body.name} percent={healPercent:0.00} amount={amount:0.0}"));
        }

        internal static float GetFireSpitRadius(CharacterBody body)
        {
            // Config radius plus 0.7 per rank of fire_spit_reach, never below 0.5; config 3 at
            // rank 2 gives 4.4.
            return Mathf.Max(0.5f, DrogozConfig.FireSpitDetonationRadius.Value + (0.7f * GetRank(body, "fire_spit_reach")));
        }

        internal static float GetRocketRadius(CharacterBody body, float baseRadius)
        {
            int rank = GetRank(body, "rocket_radius");
            // Adds 0.25 per rank with the same 0.5 floor; a base of 5 at rank 2 gives 5.5.
            float radius = Mathf.Max(0.5f, baseRadius + (0.25f * rank));
            if (rank > 0)
            {
                Log.Debug(
                    "Abilities",
                    FormattableString.Invariant($"Wide Blast body={body.name} rank={rank} base={baseRadius:0.00} radius={radius:0.00}"));
            }

            return radius;
        }

        internal static float GetRocketSelfKnockbackMultiplier(CharacterBody body)
        {
            int rank = GetRank(body, "rocket_jump");
            if (rank > 0)
            {
                Log.Debug(
                    "Abilities",
                    FormattableString.Invariant($"Rocket Jump body={body.name} rank={rank} multiplier={1f + (0.15f * rank):0.00}"));
            }

            // Rank 3 gives 1.45 and rank 0 leaves knockback unscaled at 1.
            return 1f + (0.15f * rank);
        }

        internal static float GetThrustForceMultiplier(CharacterBody body)
        {
            int rank = GetRank(body, "thrust_force");
            // A negative config value is clamped to 0 before scaling; a config of 1.2 at rank 2
            // gives 1.2 × 1.2 = 1.44.
            float multiplier = Mathf.Max(0f, DrogozConfig.ThrustForceMultiplier.Value)
                                * (1f + (0.10f * rank));

            if (rank > 0)
            {
                Log.Debug("Abilities",
                    FormattableString.Invariant($"Propel body={body.name} rank={rank} forceMultiplier={multiplier:0.00}"));
            }

            return multiplier;
        }

        internal static float GetBoosterControlMultiplier(CharacterBody body)
        {
            // Rank 4 gives 1.2.
            return 1f + (0.05f * GetRank(body, "booster_control"));
        }

        /// <summary>
        /// Server only. Returns true and starts the 6 s cooldown when the owner has the card and
        /// the cooldown has passed, so a second call within 6 s returns false.
        /// </summary>
        internal static bool TryBeginScentTrailDetonation(CharacterBody owner)
        {
            int rank = GetRank(owner, "scent_trail");
            DrogozCardLoadoutComponent? loadout = owner ? owner.GetComponent<DrogozCardLoadoutComponent>() : null;
            // A null owner yields a null loadout and returns here, which is why owner.name below
            // is reached only with a real body.
            if (!NetworkServer.active || rank <= 0 || !loadout || Time.time < loadout.NextScentTrailTime)
            {
                return false;
            }

            loadout.NextScentTrailTime = Time.time + ScentTrailCooldown;
            Log.Debug(
                "Abilities",
                FormattableString.Invariant($"Scent Trail detonation started body={owner.name} rank={rank} cooldown={ScentTrailCooldown:0.0}s cap={ScentTrailRefundCap:0.0}s"));
            return true;
        }

        internal static void RefundFireSpit(CharacterBody owner, float seconds)
        {
            // Zero, negative, NaN and infinite refunds are rejected before touching any skill
            // state.
            if (!NetworkServer.active || seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds))
            {
                return;
            }

            // The refund is applied where the body has authority: in place for the host's own
            // body, otherwise sent to the owning client's connection. Nothing is sent when the
            // body has no client connection.
            if (owner.hasEffectiveAuthority)
            {
                bool changed = SkillStates.FireSpit.ReduceCooldown(owner, seconds);
                Log.Debug("Abilities", FormattableString.Invariant($"Fire Spit refund body={owner.name} seconds={seconds:0.00} changed={changed}"));
                return;
            }

            NetworkIdentity? identity = owner.GetComponent<NetworkIdentity>();
            if (identity && identity.connectionToClient != null)
            {
                new Networking.SyncFireSpitRefund(identity.netId, seconds).Send(identity.connectionToClient);
            }
        }

        /// <summary>
        /// Server-side entry for every rocket hit. The tracker gate runs first, then Concussive
        /// Round for direct non-salvo hits and Hot Swap for all hits; only salvo hits go on to the
        /// base refund, card refund, heal and fuel steps, in that order.
        /// </summary>
        internal static void OnRocketHit(CharacterBody owner, HealthComponent victim, GameObject rocket, bool salvo, bool directHit)
        {
            if (!NetworkServer.active || !owner || !victim || !rocket)
            {
                return;
            }

            DrogozSalvoCardTracker? tracker = rocket.GetComponent<DrogozSalvoCardTracker>();
            // Rockets without a DrogozSalvoCardTracker never trigger cards, and a hit whose victim
            // TryReport rejects triggers nothing.
            if (!tracker || !tracker.TryReport(victim))
            {
                return;
            }

            if (!salvo && directHit)
            {
                TryConcussiveRound(owner, victim.body);
            }
            TryHotSwap(owner, salvo);

            if (!salvo)
            {
                return;
            }

            RefundBaseSalvo(owner);
            RefundSalvo(owner);
            HealFromSalvo(owner);
            RestoreSalvoFuel(owner);
        }

        /// <summary>
        /// The rank is read from the "overdrive" card ID. A forcedRoll skips the cooldown check but
        /// still goes through the chance test and is still recorded as an attempt.
        /// </summary>
        internal static bool TryConcussiveRound(CharacterBody owner, CharacterBody? victim, float? forcedRoll = null)
        {
            int rank = GetRank(owner, "overdrive");
            DrogozCardLoadoutComponent? loadout = owner.GetComponent<DrogozCardLoadoutComponent>();
            if (rank <= 0 || !loadout || !victim)
            {
                return false;
            }

            if (!forcedRoll.HasValue && Time.time < loadout.NextConcussiveTime)
            {
                return false;
            }

            int nextFailure = loadout.ConcussiveFailures + 1;
            // Pity limit: at rank 2 it is max(8, 14) = 14 with a 0.16 chance, so the attempt whose
            // nextFailure reaches 14 succeeds whatever the roll. From rank 8 up the floor keeps
            // the limit at 8.
            int maxFailures = Mathf.Max(8, 16 - rank);
            float roll = forcedRoll ?? UnityEngine.Random.value;
            float chance = 0.08f * rank;
            bool guaranteed = nextFailure >= maxFailures;
            bool success = guaranteed || roll <= chance;
            // The outcome is recorded on the loadout before the result is used; that record
            // supplies ConcussiveFailures for the next attempt.
            loadout.RegisterConcussiveAttempt(success);
            Log.Debug("Loadouts",
                FormattableString.Invariant(
                    $"Concussive Round roll body={owner.name} target={victim.name} rank={rank} roll={roll:0.000} chance={chance:0.000} failures={nextFailure}/{maxFailures} guaranteed={guaranteed} success={success}"));
            if (!success)
            {
                return false;
            }

            loadout.NextConcussiveTime = Time.time + ConcussiveCooldown;
            SetStateOnHurt.SetStunOnObject(victim.gameObject, 0.5f);
            Log.Debug("Abilities",
                FormattableString.Invariant($"Concussive Round stunned target={victim.name} duration=0.5s cooldown={ConcussiveCooldown:0.0}s"));
            return true;
        }

        /// <summary>
        /// In an active salvo barrage a success adds bonus Salvo ammo; otherwise it returns one
        /// primary stock. A full primary, or bonus ammo at the cap, returns before rolling, so
        /// those hits neither roll nor count toward the pity limit.
        /// </summary>
        internal static bool TryHotSwap(CharacterBody owner, bool salvo, float? forcedRoll = null)
        {
            int rank = GetRank(owner, "hot_swap");
            DrogozCardLoadoutComponent? loadout = owner.GetComponent<DrogozCardLoadoutComponent>();
            if (rank <= 0 || !loadout)
            {
                return false;
            }

            // With salvo false no Salvo component is fetched, so even during a barrage a non-salvo
            // hit takes the primary path.
            DrogozSalvoModeComponent? salvoMode = salvo ? owner.GetComponent<DrogozSalvoModeComponent>() : null;
            bool salvoBarrage = salvoMode != null && salvoMode.CardBarrageActive;
            if (salvoBarrage && salvoMode!.CardAmmo >= HotSwapSalvoExtraCap)
            {
                return false;
            }

            GenericSkill? primary = null;
            if (!salvoBarrage)
            {
                primary = owner.skillLocator ? owner.skillLocator.primary : null;
                if (primary == null || primary.stock >= primary.maxStock)
                {
                    return false;
                }
            }

            int nextFailure = loadout.HotSwapFailures + 1;
            // Rank 3 gives max(10, 14) = 14 with a 0.18 chance; from rank 5 up the limit stays at
            // 10.
            int maxFailures = Mathf.Max(10, 20 - (2 * rank));
            float roll = forcedRoll ?? UnityEngine.Random.value;
            float chance = HotSwapChancePerRank * rank;
            bool guaranteed = nextFailure >= maxFailures;
            bool success = guaranteed || roll <= chance;
            loadout.RegisterHotSwapAttempt(success);
            Log.Debug("Loadouts",
                FormattableString.Invariant(
                    $"Hot Swap roll body={owner.name} salvo={salvoBarrage} rank={rank} roll={roll:0.000} chance={chance:0.000} failures={nextFailure}/{maxFailures} guaranteed={guaranteed} success={success}"));
            if (!success)
            {
                return false;
            }

            if (salvoBarrage)
            {
                salvoMode!.AddCardAmmo(1);
                Log.Debug("Loadouts",
                    FormattableString.Invariant($"Hot Swap refunded Salvo ammo body={owner.name} bonusAmmo={salvoMode.CardAmmo}"));
                return true;
            }

            primary!.AddOneStock();
            Log.Debug("Loadouts",
                FormattableString.Invariant($"Hot Swap refunded Primary ammo body={owner.name} stock={primary.stock}/{primary.maxStock}"));
            return true;
        }

        /// <summary>
        /// Needs no card rank: every accepted hit during a card barrage refunds up to 0.225 s. With
        /// 4.4 s already used the next hit refunds only 0.1 s, and after that none.
        /// </summary>
        private static void RefundBaseSalvo(CharacterBody owner)
        {
            DrogozSalvoModeComponent? salvo = owner.GetComponent<DrogozSalvoModeComponent>();
            if (!salvo || !salvo.CardBarrageActive)
            {
                return;
            }

            float amount = Mathf.Min(SalvoBaseRefundPerHit, Mathf.Max(0f, SalvoBaseRefundCap - salvo.BaseRefundUsed));
            if (amount <= 0f)
            {
                return;
            }

            // The amount is recorded before it is applied, so it counts toward the cap even if the
            // refund is applied remotely.
            salvo.AddBaseRefund(amount);
            Log.Debug(
                "Abilities",
                FormattableString.Invariant($"Salvo base refund body={owner.name} amount={amount:0.00} used={salvo.BaseRefundUsed:0.00}/{SalvoBaseRefundCap:0.00}"));

            if (owner.hasEffectiveAuthority)
            {
                ReduceSalvoCooldown(owner, amount);
                return;
            }

            NetworkIdentity? identity = owner.GetComponent<NetworkIdentity>();
            if (identity && identity.connectionToClient != null)
            {
                new Networking.SyncSalvoRefund(identity.netId, amount).Send(identity.connectionToClient);
            }
        }

        /// <summary>
        /// 0.20 s per rank, capped at 5 s in total: at rank 3 eight hits refund 4.8 s, the ninth
        /// refunds 0.2 s, and later hits refund nothing.
        /// </summary>
        private static void RefundSalvo(CharacterBody owner)
        {
            int rank = GetRank(owner, "salvo_recycling");
            if (rank <= 0)
            {
                return;
            }

            DrogozSalvoModeComponent? salvo = owner.GetComponent<DrogozSalvoModeComponent>();
            if (!salvo || !salvo.CardBarrageActive)
            {
                return;
            }

            float amount = Mathf.Min(0.20f * rank, Mathf.Max(0f, SalvoRefundCap - salvo.CardRefundUsed));
            if (amount <= 0f)
            {
                return;
            }

            salvo.AddCardRefund(amount);
            Log.Debug(
                "Abilities",
                FormattableString.Invariant($"Spitfire Salvo refund body={owner.name} rank={rank} amount={amount:0.00} used={salvo.CardRefundUsed:0.00}/{SalvoRefundCap:0.00}"));

            if (owner.hasEffectiveAuthority)
            {
                ReduceSalvoCooldown(owner, amount);
                return;
            }

            NetworkIdentity? identity = owner.GetComponent<NetworkIdentity>();
            if (identity && identity.connectionToClient != null)
            {
                new Networking.SyncSalvoRefund(identity.netId, amount).Send(identity.connectionToClient);
            }
        }

        /// <summary>
        /// Acts only on a special skill named DrogozSalvo that is below max stock, recharging and
        /// on cooldown. It advances the recharge stopwatch, clamped to the interval, so a large
        /// refund never goes past one recharge here; with a 12 s interval and the stopwatch at
        /// 11.8, a 0.6 s refund stops at 12.
        /// </summary>
        internal static bool ReduceSalvoCooldown(CharacterBody body, float seconds)
        {
            if (!body || seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds) || !body.skillLocator)
            {
                return false;
            }

            GenericSkill? skill = body.skillLocator.special;
            if (!skill || !skill.skillDef || skill.skillDef.skillName != "DrogozSalvo")
            {
                return false;
            }

            if (skill.stock >= skill.maxStock || skill.rechargeStock <= 0 || skill.cooldownRemaining <= 0f)
            {
                return false;
            }

            float before = skill.cooldownRemaining;
            float rechargeInterval = skill.GetFinalRechargeInterval();
            skill.rechargeStopwatch = Mathf.Min(rechargeInterval, skill.rechargeStopwatch + Mathf.Max(0f, seconds));
            // Reports whether the visible cooldown actually dropped, with a small tolerance for
            // float noise.
            return skill.cooldownRemaining < before - 0.0001f;
        }

        /// <summary>
        /// A dead or missing owner gets nothing. The heal is queued on a DrogozHealOverTime
        /// component, added on first use, rather than given through an instant Heal call.
        /// </summary>
        internal static void ApplyDragonPunchKillCards(CharacterBody owner, ref float healPercentUsed)
        {
            if (!owner || !owner.healthComponent || !owner.healthComponent.alive)
            {
                return;
            }

            int baskRank = GetRank(owner, "bask");
            if (baskRank > 0)
            {
                // Total Bask healing from kills is capped at 10% of max health. The running total
                // lives in the caller's healPercentUsed. At rank 3 the first kill heals 6%, the
                // second 4%, and later kills nothing.
                float amount = Mathf.Min(0.02f * baskRank, Mathf.Max(0f, 0.10f - healPercentUsed));
                if (amount > 0f)
                {
                    healPercentUsed += amount;
                    if (baskBuff)
                    {
                        owner.AddTimedBuff(baskBuff, 0.5f);
                    }
                    DrogozHealOverTime heal = owner.gameObject.GetComponent<DrogozHealOverTime>();
                    if (!heal)
                    {
                        heal = owner.gameObject.AddComponent<DrogozHealOverTime>();
                    }
                    heal.AddHeal(owner.maxHealth * amount, 0.5f);
                    Log.Debug(
                        "Buffs",
                        FormattableString.Invariant($"Bask Dragon Punch heal body={owner.name} rank={baskRank} percent={amount:0.00} used={healPercentUsed:0.00}/0.10"));
                }
            }

        }

        /// <summary>
        /// Grants the Spitfire speed buff for 3 s when salvo_recycling is taken; the buff is added
        /// on the server or on the authoritative client. HandleStatCoefficients then turns it into
        /// move speed.
        /// </summary>
        internal static void ApplyDragonPunchEndCards(CharacterBody owner)
        {
            if (!owner || !spitfireBuff)
            {
                return;
            }

            int rank = GetRank(owner, "salvo_recycling");
            if (rank <= 0)
            {
                return;
            }

            if (!NetworkServer.active && !owner.hasEffectiveAuthority)
            {
                return;
            }

            owner.AddTimedBuff(spitfireBuff, SpitfireSpeedDuration);
            Log.Debug(
                "Buffs",
                FormattableString.Invariant($"Spitfire Dragon Punch aftermath speed body={owner.name} rank={rank} bonus={SpitfireSpeedPerRank * rank:0.00} duration={SpitfireSpeedDuration:0.0}s"));
        }

        /// <summary>
        /// 1% of max health per rank per salvo hit, capped at 10% in total through
        /// CardHealPercentUsed: rank 4 gives 4%, 4%, then 2%.
        /// </summary>
        internal static void HealFromSalvo(CharacterBody owner)
        {
            int rank = GetRank(owner, "bask");
            DrogozSalvoModeComponent? salvo = owner.GetComponent<DrogozSalvoModeComponent>();
            if (rank <= 0 || !salvo)
            {
                return;
            }

            float amount = Mathf.Min(0.01f * rank, Mathf.Max(0f, 0.10f - salvo.CardHealPercentUsed));
            if (amount <= 0f)
            {
                return;
            }

            salvo.AddCardHealPercent(amount);
            if (baskBuff)
            {
                owner.AddTimedBuff(baskBuff, 0.5f);
            }

            Log.Debug(
                "Buffs",
                FormattableString.Invariant($"Bask healing body={owner.name} rank={rank} percent={amount:0.00} used={salvo.CardHealPercentUsed:0.00}/0.10 buff={(baskBuff ? baskBuff.buffIndex.ToString() : "none")}"));
            DrogozHealOverTime heal = owner.gameObject.GetComponent<DrogozHealOverTime>();
            if (!heal)
            {
                heal = owner.gameObject.AddComponent<DrogozHealOverTime>();
            }
            heal.AddHeal(owner.maxHealth * amount, 0.5f);
        }

        /// <summary>
        /// 1% of fuel capacity per rank per salvo hit, capped at 20% in total: with capacity 100 at
        /// rank 2 each hit adds 2 fuel for ten hits.
        /// </summary>
        internal static void RestoreSalvoFuel(CharacterBody owner)
        {
            int rank = GetRank(owner, "hyper_boost");
            DrogozSalvoModeComponent? salvo = owner.GetComponent<DrogozSalvoModeComponent>();
            if (rank <= 0 || !salvo)
            {
                return;
            }

            float amount = Mathf.Min(0.01f * rank, Mathf.Max(0f, 0.2f - salvo.CardFuelPercentUsed));
            if (amount <= 0f)
            {
                return;
            }

            // The booster is checked before the amount is recorded, so a body without a booster
            // does not use up the cap.
            DrogozBooster? booster = owner.GetComponent<DrogozBooster>();
            if (!booster)
            {
                return;
            }

            salvo.AddCardFuelPercent(amount);
            booster.SetFuel(booster.Fuel + (booster.FuelCapacity * amount));
            Log.Debug(
                "Abilities",
                FormattableString.Invariant($"Hyper Boost fuel body={owner.name} rank={rank} percent={amount:0.00} used={salvo.CardFuelPercentUsed:0.00}/0.20 fuel={booster.Fuel:0.0}/{booster.FuelCapacity:0.0}"));
        }

        /// <summary>
        /// Applies up to three multiplicative reductions on the server before the original runs.
        /// Airborne Wyrm Jets at 0.3 plus Thrust Plating rank 3 turns a 100 damage hit into 70,
        /// then 59.5.
        /// </summary>
        private static void HandleTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (NetworkServer.active && damageInfo.damage > 0f && self.body && self.body.characterMotor && !self.body.characterMotor.isGrounded)
            {
                DrogozMiscComponent? talent = self.body.GetComponent<DrogozMiscComponent>();
                // Either the buff or the talent flag on DrogozMiscComponent enables the airborne
                // reduction.
                if ((wyrmJetsAirBuff && self.body.GetBuffCount(wyrmJetsAirBuff.buffIndex) > 0)
                    || (talent && talent.HasWyrmJets))
                {
                    // Clamp01 keeps the configured value between 0 and 1, so this step can only
                    // lower damage, never raise it or make it negative.
                    float reduction = Mathf.Clamp01(DrogozConfig.WyrmJetsAirDamageReduction.Value);
                    if (reduction > 0f)
                    {
                        float before = damageInfo.damage;
                        damageInfo.damage *= 1f - reduction;
                        Log.Debug("Talents",
                            FormattableString.Invariant(
                                $"Wyrm Jets reduced airborne damage body={self.body.name} reduction={reduction:0.00} before={before:0.0} after={damageInfo.damage:0.0}"));
                    }
                }
            }

            if (NetworkServer.active && damageInfo.damage > 0f && self.body)
            {
                DrogozDragonPunchComponent? dragonPunch = self.body.GetComponent<DrogozDragonPunchComponent>();
                if (dragonPunch && dragonPunch.IsActive && !dragonPunch.IsFlying)
                {
                    int hyperBoostRank = GetRank(self.body, "hyper_boost");
                    if (hyperBoostRank > 0)
                    {
                        // 10% per rank of hyper_boost, capped at 50% from rank 5, while Dragon
                        // Punch is active but not in its flying phase.
                        float reduction = Mathf.Min(0.50f, 0.10f * hyperBoostRank);
                        float before = damageInfo.damage;
                        damageInfo.damage *= 1f - reduction;
                        Log.Debug("Buffs",
                            FormattableString.Invariant($"Hyper Boost channel damage reduction body={self.body.name} rank={hyperBoostRank} reduction={reduction:0.00} before={before:0.0} after={damageInfo.damage:0.0}"));
                    }
                }
            }

            // Read before the checks below; GetRank returns 0 for a missing body.
            int thrustPlatingRank = GetRank(self.body, "thrust_plating");
            if (NetworkServer.active && damageInfo.damage > 0f
                && self.body && thrustPlatingBuff
                && self.body.GetBuffCount(thrustPlatingBuff.buffIndex) > 0
                && thrustPlatingRank > 0)
            {
                float before = damageInfo.damage;
                // Clamp01 keeps the reduction at 100% or less even at very high ranks.
                damageInfo.damage *= 1f - Mathf.Clamp01(0.05f * thrustPlatingRank);
                Log.Debug(
                    "Buffs",
                    FormattableString.Invariant($"Survival reduced damage body={self.body.name} rank={thrustPlatingRank} before={before:0.0} after={damageInfo.damage:0.0}"));
            }

            // The original is always called with the adjusted damage, so these reductions scale
            // hits but never cancel them.
            orig(self, damageInfo);
        }
    }
}
