/*
 * Runs a three-phase ability (Channel, Flight, Recovery), and only the authority advances it in
 * FixedUpdate. The channel holds the character weightless in place and turns it toward the aim.
 * After the channel it launches along the aim direction, and the player can steer every fixed
 * step. During flight a sphere cast ahead of the body finds enemies. Without Reign of Terror, the
 * first enemy found takes a single punch, which can be an execute, and the flight ends. With it,
 * the ram keeps going and strikes many enemies with hit-stop and a growing multiplier. EndPunch
 * moves the state into a short recovery, and OnExit undoes every flag, buff and gravity change
 * made on entry.
 */
using EntityStates;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using DrogozSurvivor.Networking;
using RoR2;
using R2API.Networking.Interfaces;
using System.Collections.Generic;
using System;
using R2API.Networking;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.SkillStates {
    public class DragonPunch : BaseSkillState {
        /// <summary>
        /// Seconds of standing channel before launch. It comes from config, has a floor of 0.1 and
        /// is compared against fixedAge.
        /// </summary>
        private float channelDuration;
        /// <summary>
        /// Maximum flight length in seconds. It is chosen in OnEnter by Reign state, and RamHit
        /// raises it during flight for each ram kill.
        /// </summary>
        private float flightMaxTime;
        private float flightSpeed;
        /// <summary>
        /// Counts only fixed steps that are not spent in hit-stop, so hit-stop lengthens the real
        /// flight without using up flightMaxTime.
        /// </summary>
        private float flightTime;
        /// <summary>
        /// fixedAge captured when EndPunch runs. TickRecovery measures recoveryDuration from this
        /// point.
        /// </summary>
        private float recoveryStart;
        private float recoveryDuration = 0.35f;
        /// <summary>
        /// Victims already punched in single-target mode. Impact checks it so one use cannot strike
        /// the same HealthComponent twice.
        /// </summary>
        private readonly HashSet<HealthComponent> damaged = new HashSet<HealthComponent>();
        /// <summary>
        /// Time.time of the last ram hit on each victim. CanRamHit compares against it to space out
        /// repeat hits on the same enemy.
        /// </summary>
        private readonly Dictionary<HealthComponent, float> reignHitTimes = new Dictionary<HealthComponent, float>();
        private DrogozDragonPunchComponent punchComponent;
        private DrogozSittingDuckComponent sittingDuck;
        private Vector3 flightDirection;
        /// <summary>
        /// Gravity settings captured before FreezeCharacter overrides them. EndPunch and OnExit
        /// write them back.
        /// </summary>
        private CharacterGravityParameters originalGravityParameters;
        private bool hitEnemy;
        private bool payloadFired;
        private bool gravityOverridden;
        private Phase phase;
        private DrogozMiscComponent misc;
        private Vector3 lastHitPosition;
        private int reignHits;
        private int reignKills;
        /// <summary>
        /// Starts at 1 each use and grows after every ram hit. It scales ram damage, flight speed
        /// and ram radius through the Current* helpers.
        /// </summary>
        private float reignDamageMultiplier = 1f;
        /// <summary>
        /// Seconds of freeze left after a ram hit. While it is above zero, TickFlight holds the
        /// character still and skips hit checks.
        /// </summary>
        private float hitStopTimer;
        private GameObject punchLoopObject;
        /// <summary>
        /// Passed by ref to the kill-card helper, so the amount it records builds up across every
        /// kill in one use. OnEnter resets it.
        /// </summary>
        private float cardHealPercentUsed;
        private Animator cachedAnimator;
        /// <summary>
        /// Animator layer indices, where -1 means the layer was not found. Each user checks for
        /// &gt;= 0 before touching a layer.
        /// </summary>
        private int aimLayerIndex = -1;
        private int fullBodyLayerIndex = -1;
        private int dragonPunchBodyLayerIndex = -1;
        /// <summary>
        /// Starts at 0, so the first UpdatePunchAim call logs right away and then once every 0.5
        /// seconds.
        /// </summary>
        private float aimDebugTimer;

        public override void OnEnter() {
            base.OnEnter();
            // Config values get floors here: channel at least 0.1 s and speed at least 1. A zero
            // or negative setting therefore cannot stall the state or stop the flight.
            channelDuration = Mathf.Max(0.1f, DrogozConfig.DragonPunchChannel.Value);
            flightSpeed = Mathf.Max(1f, DrogozConfig.DragonPunchSpeed.Value);
            misc = GetComponent<DrogozMiscComponent>();
            bool reignState = misc && misc.HasReignOfTerror;
            // The flight cap is picked once at entry, so Reign gained or lost mid-use does not
            // change it. CurrentFlightSpeed and the ram checks do read Reign live.
            flightMaxTime = Mathf.Max(
                0.1f,
                reignState ? DrogozConfig.DragonPunchReignFlightTime.Value : DrogozConfig.DragonPunchFlightTime.Value);
            // State fields are reset explicitly so no hit, kill or multiplier data carries over
            // from an earlier use.
            damaged.Clear();
            reignHitTimes.Clear();
            reignHits = 0;
            reignKills = 0;
            reignDamageMultiplier = 1f;
            hitStopTimer = 0f;
            cardHealPercentUsed = 0f;

            // The helper components are added on first use if the body lacks them. OnExit only
            // deactivates them, so later uses reuse the same instances.
            punchComponent = GetComponent<DrogozDragonPunchComponent>();
            if (!punchComponent) {
                punchComponent = gameObject.AddComponent<DrogozDragonPunchComponent>();
            }
            sittingDuck = GetComponent<DrogozSittingDuckComponent>();
            if (!sittingDuck) {
                sittingDuck = gameObject.AddComponent<DrogozSittingDuckComponent>();
            }

            // During the channel the punch component is active but not yet flying. BeginFlight
            // turns flying on.
            punchComponent.SetActive(true);
            punchComponent.SetFlying(false);
            sittingDuck.SetActive(true);
            // Ironclad stays on for the whole state, and OnExit removes it.
            DrogozIronclad.Apply(characterBody);

            StartAimMode(GetAimRay(), 2f, false);
            // The animator and its layer indices must be cached before any aim or layer-weight
            // calls. UpdatePunchAim retries if this finds no animator.
            CacheAimAnimator();
            PlayChannelAnimation();
            // Freezing must come after the channel animation has been chosen, because
            // PlayChannelAnimation reads isGrounded and FreezeCharacter forces the motor off the
            // ground.
            FreezeCharacter();
            DrogozSounds.PlayDragonPunchLaunch(characterBody ? characterBody.corePosition : transform.position);
            Log.Debug("Abilities", "DragonPunch channel started body=" + (characterBody ? characterBody.name : "null"));
        }

        /// <summary>
        /// Picks the air or ground channel clip from whether the motor is grounded when the state
        /// starts. With no motor it counts as grounded.
        /// </summary>
        private void PlayChannelAnimation() {
            bool airborne = characterMotor && !characterMotor.isGrounded;
            PlayCrossfade("FullBody, Override", airborne ? "DragonPunchChannelAir" : "DragonPunchChannel", 0.1f);
        }

        /// <summary>
        /// Saves the current gravity, then swaps in parameters with one anti-gravity granter,
        /// zeroes velocity and ungrounds the motor so the character hangs in place. With no motor
        /// nothing is changed, and gravityOverridden stays false so no later restore happens.
        /// </summary>
        private void FreezeCharacter() {
            if (!characterMotor) {
                return;
            }

            // This must be read before the override below, or the restore would put back the
            // anti-gravity parameters.
            originalGravityParameters = characterMotor.gravityParameters;
            gravityOverridden = true;
            characterMotor.gravityParameters = new CharacterGravityParameters {
                environmentalAntiGravityGranterCount = 1
            };
            characterMotor.velocity = Vector3.zero;
            characterMotor.Motor?.ForceUnground(0.1f);
        }

        /// <summary>
        /// Only the authority runs the phases. Other instances just run the base update, so damage,
        /// movement and state changes all start on the authority.
        /// </summary>
        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!isAuthority) {
                return;
            }

            if (phase == Phase.Channel) {
                TickChannel();
                return;
            }
            if (phase == Phase.Flight) {
                TickFlight();
                return;
            }

            TickRecovery();
        }

        /// <summary>
        /// Runs every fixed step of the channel. It reapplies the freeze, updates aim animation,
        /// faces the aim, clears any queued cancel and launches once channelDuration has passed.
        /// </summary>
        private void TickChannel() {
            if (characterMotor) {
                // Anti-gravity and zero velocity are reapplied every tick so anything that resets
                // the motor during the channel cannot make the character drop or drift.
                if (gravityOverridden) {
                    characterMotor.gravityParameters = new CharacterGravityParameters {
                        environmentalAntiGravityGranterCount = 1
                    };
                }
                characterMotor.velocity = Vector3.zero;
                characterMotor.Motor?.ForceUnground(0.1f);
            }

            UpdatePunchAim();
            if (characterDirection && inputBank) {
                Vector3 aimPlanar = inputBank.aimDirection;
                // Only the horizontal part of the aim turns the body. A straight-up or
                // straight-down aim leaves the last facing in place.
                aimPlanar.y = 0f;
                if (aimPlanar.sqrMagnitude > 0.0001f) {
                    characterDirection.moveVector = aimPlanar.normalized;
                }
            }

            if (punchComponent) {
                // The return value is ignored. A cancel queued during the channel is thrown away
                // so it cannot end the flight the moment it starts.
                punchComponent.ConsumeCancel();
            }
            if (fixedAge >= channelDuration) {
                BeginFlight();
            }
        }

        /// <summary>
        /// Switches to Flight, sets the flight layer, takes the launch direction from the aim and
        /// gives the motor its starting velocity.
        /// </summary>
        private void BeginFlight() {
            phase = Phase.Flight;
            flightTime = 0f;
            SetDragonPunchBodyActive(true);
            punchComponent.SetFlying(true);
            flightDirection = inputBank ? inputBank.aimDirection : transform.forward;
            // A zero aim vector would normalize to zero and leave the character motionless, so the
            // body's forward is used in that case.
            if (flightDirection.sqrMagnitude <= 0.0001f) {
                flightDirection = transform.forward;
            }
            flightDirection.Normalize();

            PlayCrossfade("FullBody, Override", "DragonPunchFlight", 0.1f);
            // The loop handle is kept so EndPunch or OnExit can stop this loop.
            punchLoopObject = DrogozSounds.StartDragonPunchLoop(gameObject);

            if (characterMotor) {
                characterMotor.velocity = flightDirection * CurrentFlightSpeed();
                characterMotor.Motor?.ForceUnground(0.1f);
            }
        }

        /// <summary>
        /// Returns the plain configured speed without Reign. With Reign it is speed times the start
        /// factor times the damage multiplier, capped at speed times the max factor. Example: speed
        /// 40, start 0.8, max 1.5, multiplier 1.5 gives min(60, 48) = 48.
        /// </summary>
        private float CurrentFlightSpeed() {
            if (!misc || !misc.HasReignOfTerror) {
                return flightSpeed;
            }

            float minFactor = Mathf.Clamp(DrogozConfig.DragonPunchReignStartSpeedFactor.Value, 0.1f, 2f);
            // The max factor is never below the start factor, so the cap cannot drop the speed
            // under the starting Reign speed.
            float maxFactor = Mathf.Max(minFactor, DrogozConfig.DragonPunchReignMaxSpeedFactor.Value);
            return Mathf.Min(flightSpeed * maxFactor, flightSpeed * minFactor * Mathf.Max(1f, reignDamageMultiplier));
        }

        /// <summary>
        /// Radius scale for ram hits. It is 1 without Reign, otherwise the damage multiplier capped
        /// by the configured maximum with both floored at 1. Example: multiplier 1.44 and max 2
        /// give 1.44.
        /// </summary>
        private float CurrentRamRadiusFactor() {
            if (!misc || !misc.HasReignOfTerror) {
                return 1f;
            }

            return Mathf.Min(
                Mathf.Max(1f, DrogozConfig.DragonPunchReignMaxRadiusFactor.Value),
                Mathf.Max(1f, reignDamageMultiplier));
        }

        /// <summary>
        /// Base radius from config with a floor of 0.1, times the Reign factor. Example: radius 2
        /// and factor 1.44 give 2.88.
        /// </summary>
        private float CurrentRamRadius() {
            return Mathf.Max(0.1f, DrogozConfig.DragonPunchRadius.Value) * CurrentRamRadiusFactor();
        }

        /// <summary>
        /// Runs every fixed step of the flight. It handles cancel, steering, hit-stop, movement,
        /// hit detection and the time limit, in that order.
        /// </summary>
        private void TickFlight() {
            // A cancel is honored only after the configured lockout of flight time has passed.
            bool cancelAllowed = flightTime >= Mathf.Max(0f, DrogozConfig.DragonPunchCancelLockout.Value);
            bool cancelPressed = inputBank && inputBank.skill4.justPressed;
            // ConsumeCancel is called whenever the component exists, so a cancel queued during the
            // lockout is used up and lost instead of firing later.
            bool componentCancel = punchComponent && punchComponent.ConsumeCancel();
            if (cancelAllowed && (cancelPressed || componentCancel)) {
                EndPunch(didHit: false, cancelled: true);
                return;
            }

            if (inputBank) {
                // Re-aim every fixed frame so the player can steer the ram while it is active.
                if (inputBank.aimDirection.sqrMagnitude > 0.0001f) {
                    flightDirection = inputBank.aimDirection.normalized;
                }
            }
            UpdatePunchAim();
            // Faces the horizontal part of the flight direction. A vertical flight keeps the
            // previous facing.
            if (characterDirection) {
                Vector3 planar = flightDirection;
                planar.y = 0f;
                if (planar.sqrMagnitude > 0.0001f) {
                    characterDirection.moveVector = planar.normalized;
                }
            }

            // While hit-stop lasts the character is pinned in place, flightTime does not advance
            // and no new hits are checked. The time counted down is fixedDeltaTime per step.
            if (hitStopTimer > 0f) {
                hitStopTimer -= Time.fixedDeltaTime;
                if (characterMotor) {
                    characterMotor.velocity = Vector3.zero;
                    characterMotor.Motor?.ForceUnground(0.1f);
                }
                return;
            }

            flightTime += Time.fixedDeltaTime;
            if (characterMotor) {
                // Weightlessness is reapplied each tick, as in the channel, before the velocity is
                // set.
                if (gravityOverridden) {
                    characterMotor.gravityParameters = new CharacterGravityParameters {
                        environmentalAntiGravityGranterCount = 1
                    };
                }
                // Velocity is overwritten every tick rather than added to, so speed follows
                // CurrentFlightSpeed exactly as the Reign multiplier grows.
                characterMotor.velocity = flightDirection * CurrentFlightSpeed();
                characterMotor.Motor?.ForceUnground(0.1f);
            }

            TryHitEnemy();

            // The phase is checked again because TryHitEnemy may already have ended the punch
            // through Impact. Without this check EndPunch could be reached a second time.
            if (phase == Phase.Flight && flightTime >= flightMaxTime) {
                EndPunch(didHit: false, cancelled: false);
            }
        }

        /// <summary>
        /// Sweeps a sphere from the body's core along the flight direction about one step ahead.
        /// Single-target mode punches the nearest valid enemy and stops. Reign mode rams every
        /// valid enemy that is off its per-victim cooldown.
        /// </summary>
        private void TryHitEnemy() {
            if (!characterBody || !characterBody.coreTransform) {
                return;
            }

            Vector3 origin = characterBody.corePosition;
            float radius = CurrentRamRadius();
            // The sweep covers one tick of travel with a floor of 0.5. Example: speed 40 at 0.02 s
            // per tick gives 0.8, while speed 20 gives 0.4 and is raised to 0.5.
            float distance = Mathf.Max(0.5f, CurrentFlightSpeed() * Time.fixedDeltaTime);
            int mask = LayerIndex.entityPrecise.mask;
            RaycastHit[] hits = Physics.SphereCastAll(
                origin,
                radius,
                flightDirection,
                distance,
                mask,
                QueryTriggerInteraction.Ignore);
            if (hits == null || hits.Length == 0) {
                return;
            }

            // Physics.SphereCastAll does not return hits in order, so they are sorted nearest
            // first. Single-target mode depends on this to punch the closest enemy.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            bool reignRam = misc && misc.HasReignOfTerror;
            for (int i = 0; i < hits.Length; i++) {
                HurtBox hurtBox = hits[i].collider ? hits[i].collider.GetComponent<HurtBox>() : null;
                // Colliders with no hurt box, or whose health component is dead or has no body,
                // are skipped.
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive || !hurtBox.healthComponent.body) {
                    continue;
                }

                CharacterBody body = hurtBox.healthComponent.body;
                // Skips the user and anything on the user's team.
                if (body == characterBody || body && body.teamComponent && body.teamComponent.teamIndex == GetTeam()) {
                    continue;
                }

                // In Reign mode the loop goes on after a hit, so one sweep can ram several
                // enemies. A second hurt box of an enemy just rammed fails CanRamHit because its
                // time was just recorded.
                if (reignRam) {
                    if (CanRamHit(hurtBox.healthComponent)) {
                        RamHit(hurtBox.healthComponent);
                    }
                }
                else if (!damaged.Contains(hurtBox.healthComponent)) {
                    Impact(hurtBox.healthComponent);
                    return;
                }
            }
        }

        /// <summary>
        /// Records the victim, stores the hit point for effects, deals the punch and ends the
        /// flight as a hit. A victim already in damaged is ignored.
        /// </summary>
        private void Impact(HealthComponent victim) {
            if (!victim || damaged.Contains(victim)) {
                return;
            }

            damaged.Add(victim);
            lastHitPosition = victim.body ? victim.body.corePosition : victim.transform.position;
            FireSingleTarget(victim);
            EndPunch(didHit: true, cancelled: false);
        }

        /// <summary>
        /// Returns true when the victim has never been rammed, or when its last ram was at least
        /// the configured cooldown ago, with a floor of 0.05 s. Example: cooldown 0.5 and a last
        /// hit at 10.2 refuse any hit before 10.7.
        /// </summary>
        private bool CanRamHit(HealthComponent victim) {
            if (!victim || !victim.alive) {
                return false;
            }

            if (reignHitTimes.TryGetValue(victim, out float lastHitTime)) {
                if (Time.time - lastHitTime < Mathf.Max(0.05f, DrogozConfig.DragonPunchReignHitCooldown.Value)) {
                    return false;
                }
            }
            return true;
        }

        private void RamHit(HealthComponent victim) {
            // The hit time is recorded before damage so that later hurt boxes of the same victim
            // in this sweep see a zero gap and are refused.
            reignHitTimes[victim] = Time.time;
            Vector3 hitPosition = victim.body ? victim.body.corePosition : victim.transform.position;
            lastHitPosition = hitPosition;

            // Damage uses the multiplier as it was before this hit. The growth below only affects
            // the next hit.
            bool killed = ApplyRamDamage(victim, reignDamageMultiplier);
            SpawnImpactVfx(hitPosition, 1.8f * CurrentRamRadiusFactor());
            reignHits++;
            // Max keeps a longer hit-stop already running from being shortened by this hit.
            hitStopTimer = Mathf.Max(hitStopTimer, Mathf.Max(0f, DrogozConfig.DragonPunchReignHitStop.Value));

            // Each kill adds flight time that shrinks geometrically. Example: bonus 0.5 and
            // falloff 0.5 add 0.5, then 0.25, then 0.125 seconds for the first three kills.
            if (killed) {
                float falloff = Mathf.Clamp01(DrogozConfig.DragonPunchReignKillDurationFalloff.Value);
                float bonus = Mathf.Max(0f, DrogozConfig.DragonPunchReignKillDurationBonus.Value) * Mathf.Pow(falloff, reignKills);
                flightMaxTime += bonus;
                Log.Debug("Abilities", $"DragonPunch ram kill duration bonus=+{bonus:0.00}s newMax={flightMaxTime:0.00}");
                reignKills++;
                ReduceCooldownForKills(1);
                DrogozCards.ApplyDragonPunchKillCards(characterBody, ref cardHealPercentUsed);
            }

            // The multiplier grows by a factor of at least 1 per hit, up to the cap. Example:
            // growth 1.2 and cap 3 give 1.2, 1.44, 1.728 and so on until 3.
            float growth = Mathf.Max(1f, DrogozConfig.DragonPunchReignDamageGrowthPerHit.Value);
            float maxMultiplier = Mathf.Max(1f, DrogozConfig.DragonPunchReignMaxDamageMultiplier.Value);
            reignDamageMultiplier = Mathf.Min(maxMultiplier, reignDamageMultiplier * growth);
            Log.Debug(
                "Abilities",
                $"DragonPunch ram hit victim={(victim.body ? victim.body.name : victim.name)} killed={killed} hits={reignHits} kills={reignKills} nextMultiplier={reignDamageMultiplier:0.00} nextSpeed={CurrentFlightSpeed():0.0} nextRadius={CurrentRamRadius():0.00}");
        }

        /// <summary>
        /// Builds a DamageInfo from base damage times the coefficient, or from an overkill value
        /// when executing. It returns true only when the host applies the damage and the victim
        /// dies.
        /// </summary>
        private bool ApplyPunchDamage(HealthComponent victim, float coefficient, float proc, bool execute) {
            if (!victim || !victim.alive || !characterBody) {
                return false;
            }

            float baseDamage = Mathf.Max(1f, characterBody.baseDamage);
            // Execute damage is current plus full combined health plus 1, which overshoots any
            // remaining health. Example: 100 of 1000 gives 1101.
            float damage = execute ? victim.combinedHealth + victim.fullCombinedHealth + 1f : baseDamage * Mathf.Max(0f, coefficient);
            DamageInfo damageInfo = new DamageInfo {
                attacker = gameObject,
                inflictor = gameObject,
                damage = damage,
                position = victim.body ? victim.body.corePosition : victim.transform.position,
                force = Vector3.zero,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                procCoefficient = Mathf.Max(0f, proc),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special)
            };
            Log.Debug(
                "Abilities",
                $"DragonPunch damage victim={(victim.body ? victim.body.name : victim.name)} execute={execute} damage={damage:0.0} baseDamage={baseDamage:0.00} coefficient={coefficient:0.00} proc={proc:0.00} server={NetworkServer.active}");

            // On the host, damage is applied directly and the global hit events fire so on-hit
            // item effects run. The kill result is read right after.
            if (NetworkServer.active) {
                victim.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
                // A kill is counted when the victim is no longer alive or its health is at or
                // below zero.
                return !victim.alive || victim.health <= 0f;
            }

            // On a client, the damage, proc and position go to the host as a network message. The
            // result is unknown here, so false is returned and kill rewards such as duration
            // bonus, cooldown cut and kill cards do not fire on this path.
            NetworkIdentity victimIdentity = victim.gameObject.GetComponent<NetworkIdentity>();
            NetworkIdentity attackerIdentity = GetComponent<NetworkIdentity>();
            if (victimIdentity && attackerIdentity) {
                new SyncDragonPunchDamage(
                    attackerIdentity.netId,
                    victimIdentity.netId,
                    damageInfo.damage,
                    damageInfo.procCoefficient,
                    damageInfo.position).Send(NetworkDestination.Server);
            }
            return false;
        }

        /// <summary>
        /// The ram coefficient is the Reign damage setting times the current multiplier, with the
        /// multiplier floored at 1. A ram hit never executes.
        /// </summary>
        private bool ApplyRamDamage(HealthComponent victim, float multiplier) {
            return ApplyPunchDamage(
                victim,
                Mathf.Max(0f, DrogozConfig.DragonPunchReignDamage.Value) * Mathf.Max(1f, multiplier),
                DrogozConfig.DragonPunchReignProc.Value,
                false);
        }

        /// <summary>
        /// Decides whether to execute, deals the one punch and grants kill rewards if the host
        /// reports a kill.
        /// </summary>
        private void FireSingleTarget(HealthComponent victim) {
            if (!victim || !victim.body) {
                return;
            }

            // An execute happens when the victim lacks ImmuneToExecutes and its health fraction is
            // at or below the threshold, clamped to 0..1. Example: 100 of 1000 is 0.1, which meets
            // a threshold of 0.15.
            bool execute =
                (victim.body.bodyFlags & CharacterBody.BodyFlags.ImmuneToExecutes) == 0 &&
                victim.combinedHealth / Mathf.Max(1f, victim.fullCombinedHealth) <= Mathf.Clamp01(DrogozConfig.DragonPunchExecuteThreshold.Value);

            bool killed = ApplyPunchDamage(
                victim,
                DrogozConfig.DragonPunchDamage.Value,
                DrogozConfig.DragonPunchProc.Value,
                execute);

            if (killed) {
                ReduceCooldownForKills(1);
                DrogozCards.ApplyDragonPunchKillCards(characterBody, ref cardHealPercentUsed);
            }
        }

        private void FireReignCone(HealthComponent primaryVictim) {
            if (!characterBody) {
                return;
            }

            Vector3 origin = primaryVictim && primaryVictim.body ? primaryVictim.body.corePosition : characterBody.corePosition;
            Vector3 direction = flightDirection.sqrMagnitude > 0.0001f ? flightDirection.normalized : GetAimRay().direction;
            float radius = Mathf.Max(1f, DrogozConfig.DragonPunchReignConeRadius.Value);
            float halfAngle = Mathf.Clamp(DrogozConfig.DragonPunchReignConeAngle.Value, 1f, 360f) * 0.5f;
            BullseyeSearch search = new BullseyeSearch {
                searchOrigin = origin,
                searchDirection = direction,
                maxAngleFilter = halfAngle,
                maxDistanceFilter = radius,
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                sortMode = BullseyeSearch.SortMode.None,
            };
            search.RefreshCandidates();

            IEnumerable<HurtBox> results = search.GetResults();
            int killed = 0;
            HashSet<HealthComponent> victims = new HashSet<HealthComponent>();
            if (primaryVictim) {
                victims.Add(primaryVictim);
            }

            foreach (HurtBox hurtBox in results) {
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) {
                    continue;
                }
                if (!victims.Add(hurtBox.healthComponent)) {
                    continue;
                }
                if (ApplyConeDamage(hurtBox.healthComponent)) {
                    killed++;
                }
            }

            if (primaryVictim && primaryVictim.alive && ApplyConeDamage(primaryVictim)) {
                killed++;
            }

            SpawnConeVfx(origin, direction);
            ReduceCooldownForKills(killed);
        }

        private bool ApplyConeDamage(HealthComponent victim) {
            if (!victim || !victim.alive || !characterBody) {
                return false;
            }

            DamageInfo info = new DamageInfo {
                attacker = gameObject,
                inflictor = gameObject,
                damage = Mathf.Max(1f, characterBody.baseDamage) * Mathf.Max(0f, DrogozConfig.DragonPunchReignDamage.Value),
                position = victim.body ? victim.body.corePosition : victim.transform.position,
                force = Vector3.zero,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                procCoefficient = Mathf.Max(0f, DrogozConfig.DragonPunchReignProc.Value),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special)
            };
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            return !victim.alive || victim.health <= 0f;
        }

        /// <summary>
        /// Advances the special slot's recharge stopwatch by the configured seconds per kill, never
        /// past the full recharge interval. Example: 2 kills at 1.5 s add 3 seconds.
        /// </summary>
        private void ReduceCooldownForKills(int kills) {
            if (kills <= 0) {
                return;
            }

            GenericSkill special = skillLocator ? skillLocator.special : null;
            // Nothing happens when no kills are given, when there is no special skill, or when it
            // is not cooling down.
            if (!special || special.cooldownRemaining <= 0f) {
                return;
            }

            float perKill = Mathf.Max(0f, DrogozConfig.DragonPunchReignCooldownReductionPerKill.Value);
            float recharge = special.GetFinalRechargeInterval();
            float reduction = perKill * kills;
            special.rechargeStopwatch = Mathf.Min(recharge, special.rechargeStopwatch + reduction);
            Log.Debug("Abilities", $"DragonPunch kill cooldown reduction kills={kills} perKill={perKill:0.00} reduction={reduction:0.00} cooldownRemaining={special.cooldownRemaining:0.00}");
        }

        private void FireOnHitPayload(HealthComponent victim) {
            if (payloadFired || !characterBody || !victim) {
                return;
            }

            payloadFired = true;
            Vector3 center = victim.body ? victim.body.corePosition : victim.transform.position;
            BlastAttack attack = new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                baseDamage = characterBody.baseDamage * Mathf.Max(0f, DrogozConfig.DragonPunchKillDamage.Value),
                baseForce = 0f,
                radius = Mathf.Max(0f, DrogozConfig.DragonPunchKillRadius.Value),
                position = center,
                procChainMask = default,
                procCoefficient = 1f,
                teamIndex = GetTeam(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special),
                crit = RollCrit()
            };
            attack.Fire();
        }

        /// <summary>
        /// Moves into Recovery. It turns off the components and flight layer, stops the loop, plays
        /// the end sound and effect, restores gravity, sets the exit velocity and refunds cooldown
        /// when nothing was punched.
        /// </summary>
        private void EndPunch(bool didHit, bool cancelled) {
            // A guard so a second call, from a cancel or timeout after an Impact in the same step,
            // cannot repeat sounds, the refund or the state change.
            if (phase == Phase.Recovery) {
                return;
            }

            hitEnemy = didHit;
            phase = Phase.Recovery;
            recoveryStart = fixedAge;
            punchComponent?.SetActive(false);
            punchComponent?.SetFlying(false);
            sittingDuck?.SetActive(false);
            SetDragonPunchBodyActive(false);
            DrogozSounds.StopDragonPunchLoop(punchLoopObject);
            punchLoopObject = null;
            Vector3 endPosition = characterBody ? characterBody.corePosition : transform.position;
            if (didHit) {
                // A zero vector here means no hit position was recorded, so the end position is
                // used instead.
                Vector3 hitPosition = lastHitPosition != Vector3.zero ? lastHitPosition : endPosition;
                DrogozSounds.PlayDragonPunchImpact(hitPosition);
                bool reignFinisherShown = misc && misc.HasReignOfTerror;
                // Impact effects are skipped in Reign mode here, because RamHit spawns one for
                // every hit.
                if (!reignFinisherShown) {
                    SpawnImpactVfx(hitPosition);
                }
            }
            else {
                DrogozSounds.PlayDragonPunchShutdown(endPosition);
            }

            if (characterMotor) {
                if (gravityOverridden) {
                    characterMotor.gravityParameters = originalGravityParameters;
                }
                // A punch stops the character dead. A timeout or cancel keeps the flight momentum,
                // so the character carries on along its last direction once gravity returns.
                if (didHit) {
                    characterMotor.velocity = Vector3.zero;
                }
                else {
                    characterMotor.velocity = flightDirection.sqrMagnitude > 0.0001f
                        ? flightDirection.normalized * CurrentFlightSpeed()
                        : characterMotor.velocity;
                }
            }

            // Reign flights end only by timeout or cancel, so they reach this refund even after
            // ram hits. Single-target flights get it only when they miss.
            if (!didHit) {
                ApplyRefund();
            }
            // The impact clip plays on every ending, whether the punch hit, missed or was
            // cancelled.
            PlayCrossfade("FullBody, Override", "DragonPunchImpact", 0.1f);
            Log.Debug("Abilities", $"DragonPunch ended hit={didHit} cancelled={cancelled} flightTime={flightTime:0.00} reignHits={reignHits} reignKills={reignKills} reignMultiplier={reignDamageMultiplier:0.00}");
        }

        /// <summary>
        /// Spawns the explosion effect shared with the fire spit. The final argument sends it over
        /// the network. If no effect is found, the method only logs.
        /// </summary>
        private void SpawnImpactVfx(Vector3 position, float scale = 1.8f) {
            GameObject effectPrefab = GetPunchExplosionEffect();
            if (!effectPrefab) {
                Log.Debug("Vfx", "DragonPunch impact VFX missing: no explosion effect found.");
                return;
            }

            EffectManager.SpawnEffect(effectPrefab, new EffectData {
                origin = position,
                scale = scale,
            }, true);
            Log.Debug("Vfx", $"DragonPunch impact VFX spawned effect={effectPrefab.name} scale={scale:0.00} pos={position}");
        }

        private void SpawnConeVfx(Vector3 origin, Vector3 direction) {
            GameObject effectPrefab = GetPunchExplosionEffect();
            if (!effectPrefab) {
                Log.Debug("Vfx", "DragonPunch Reign cone VFX missing: no explosion effect found.");
                return;
            }

            Vector3 dir = direction.sqrMagnitude > 0.0001f ? direction.normalized : transform.forward;
            float radius = Mathf.Max(1f, DrogozConfig.DragonPunchReignConeRadius.Value);
            float halfAngle = Mathf.Clamp(DrogozConfig.DragonPunchReignConeAngle.Value, 1f, 360f) * 0.5f;
            float radians = halfAngle * Mathf.Deg2Rad;
            float coneWidth = 2f * radius * Mathf.Tan(radians);
            Vector3 center = origin + dir * (radius * 0.5f);
            float scale = Mathf.Max(4f, radius * 0.5f);
            EffectManager.SpawnEffect(effectPrefab, new EffectData {
                origin = center,
                scale = scale,
            }, true);
            Log.Debug("Vfx", $"DragonPunch Reign cone VFX spawned effect={effectPrefab.name} origin={origin} center={center} dir={dir} radius={radius:0.0} angle={halfAngle * 2:0.0} maxWidth={coneWidth:0.0} scale={scale:0.0}");
        }

        /// <summary>
        /// Takes the effect from the fire-spit prefab component. The custom effect comes first,
        /// then the vanilla one, then the skin-specific default.
        /// </summary>
        private GameObject GetPunchExplosionEffect() {
            DrogozFireSpitComponent fireSpit = Projectiles.FireSpitPrefab ? Projectiles.FireSpitPrefab.GetComponent<DrogozFireSpitComponent>() : null;
            if (!fireSpit) {
                return null;
            }

            GameObject effect = fireSpit.explosionEffect
                ? fireSpit.explosionEffect
                : fireSpit.vanillaExplosionEffect;
            // Skin index 1 selects the terrormorph effect and any other skin selects the default.
            // The result can still be null, and callers handle that.
            if (!effect) {
                effect = characterBody && characterBody.skinIndex == 1u
                    ? fireSpit.terrormorphExplosionEffect
                    : fireSpit.defaultExplosionEffect;
            }

            return effect;
        }

        /// <summary>
        /// Stores the model animator and finds the three layers by exact name. The indices are
        /// reset first so a layer missing from this model stays at -1 instead of keeping an old
        /// index.
        /// </summary>
        private void CacheAimAnimator() {
            cachedAnimator = GetModelAnimator();
            aimLayerIndex = -1;
            fullBodyLayerIndex = -1;
            dragonPunchBodyLayerIndex = -1;
            if (!cachedAnimator) {
                return;
            }

            for (int i = 0; i < cachedAnimator.layerCount; i++) {
                string name = cachedAnimator.GetLayerName(i);
                if (name == "Aim") {
                    aimLayerIndex = i;
                }
                if (name == "FullBody, Override") {
                    fullBodyLayerIndex = i;
                }
                if (name == "DragonPunchBody") {
                    dragonPunchBodyLayerIndex = i;
                }
            }
            // This flag is cleared in OnExit, and the animator uses it to hold the punch aim pose.
            cachedAnimator.SetBool("DragonPunchAiming", true);
        }

        /// <summary>
        /// Weights the punch body layer fully during flight and sets it to zero otherwise. It also
        /// sets the moving flag. With no cached animator it does nothing.
        /// </summary>
        private void SetDragonPunchBodyActive(bool active) {
            if (!cachedAnimator) {
                return;
            }

            if (dragonPunchBodyLayerIndex >= 0) {
                cachedAnimator.SetLayerWeight(dragonPunchBodyLayerIndex, active ? 1f : 0f);
            }
            cachedAnimator.SetBool("DragonPunchMoving", active);
        }

        /// <summary>
        /// Turns the aim pitch into a vertical blend value and forces the Aim layer weight to 0. It
        /// also logs the animator state every half second.
        /// </summary>
        private void UpdatePunchAim() {
            if (!cachedAnimator) {
                CacheAimAnimator();
            }
            if (!cachedAnimator || !inputBank) {
                return;
            }

            Vector3 aimDirection = inputBank.aimDirection;
            float magnitude = aimDirection.magnitude;
            Vector2 aim = Vector2.zero;
            if (magnitude > 0.001f) {
                float pitch = Mathf.Asin(Mathf.Clamp(aimDirection.y / magnitude, -1f, 1f)) * Mathf.Rad2Deg;
                // There is a dead zone of 6 degrees, and the rest of the pitch is scaled over 64
                // degrees, then clamped to -1..1 below. Example: 30° gives 0.375, -10° gives
                // -0.0625, and 70° or more gives 1.
                float aimY = Mathf.Abs(pitch) <= 6f ? 0f : (pitch - Mathf.Sign(pitch) * 6f) / 64f;
                aim = new Vector2(0f, Mathf.Clamp(aimY, -1f, 1f));
            }

            // AimX is always 0, so only pitch drives the blend. Yaw is handled by turning the body
            // through characterDirection.
            cachedAnimator.SetFloat("AimX", aim.x);
            cachedAnimator.SetFloat("AimY", aim.y);
            cachedAnimator.SetFloat("AimWeight", magnitude > 0.001f ? 1f : 0f);

            // Keep the separate Aim layer out of the way of the manual blend tree while Dragon Punch is active.
            if (aimLayerIndex >= 0) {
                cachedAnimator.SetLayerWeight(aimLayerIndex, 0f);
            }

            // The timer counts down in fixed steps, so these reads and the log happen at most once
            // every 0.5 seconds.
            aimDebugTimer -= Time.fixedDeltaTime;
            if (aimDebugTimer <= 0f) {
                aimDebugTimer = 0.5f;
                float readX = cachedAnimator.GetFloat("AimX");
                float readY = cachedAnimator.GetFloat("AimY");
                float readWeight = cachedAnimator.GetFloat("AimWeight");
                string fullBodyState = "none";
                if (fullBodyLayerIndex >= 0) {
                    AnimatorStateInfo info = cachedAnimator.IsInTransition(fullBodyLayerIndex)
                        ? cachedAnimator.GetNextAnimatorStateInfo(fullBodyLayerIndex)
                        : cachedAnimator.GetCurrentAnimatorStateInfo(fullBodyLayerIndex);
                    fullBodyState = info.IsName("DragonPunchFlight") ? "DragonPunchFlight"
                        : info.IsName("DragonPunchChannel") ? "DragonPunchChannel"
                        : info.IsName("DragonPunchChannelAir") ? "DragonPunchChannelAir"
                        : info.IsName("DragonPunchImpact") ? "DragonPunchImpact"
                        : info.shortNameHash.ToString();
                }
                string aimState = "none";
                float aimLayerWeight = 0f;
                if (aimLayerIndex >= 0) {
                    AnimatorStateInfo info = cachedAnimator.IsInTransition(aimLayerIndex)
                        ? cachedAnimator.GetNextAnimatorStateInfo(aimLayerIndex)
                        : cachedAnimator.GetCurrentAnimatorStateInfo(aimLayerIndex);
                    aimState = info.IsName("DragonPunchAim") ? "DragonPunchAim"
                        : info.IsName("GroundAim") ? "GroundAim"
                        : info.IsName("FlightAim") ? "FlightAim"
                        : info.shortNameHash.ToString();
                    aimLayerWeight = cachedAnimator.GetLayerWeight(aimLayerIndex);
                }
                Log.Debug("Abilities", $"DragonPunch aim phase={phase} setY={aim.y:0.00} readY={readY:0.00} readX={readX:0.00} readW={readWeight:0.00} fb={fullBodyState} aimLayer={aimState} aimLayerW={aimLayerWeight:0.00} pitchDeg={(magnitude > 0.001f ? Mathf.Asin(Mathf.Clamp(aimDirection.y / magnitude, -1f, 1f)) * Mathf.Rad2Deg : 0f):0.0} aimDir={aimDirection}");
            }
        }

        /// <summary>
        /// Returns part of the special's recharge interval after a flight with no punch. Example:
        /// refund 0.5, interval 10 and stopwatch 2 give min(10, 7) = 7.
        /// </summary>
        private void ApplyRefund() {
            GenericSkill special = skillLocator ? skillLocator.special : null;
            if (!special || special.cooldownRemaining <= 0f) {
                return;
            }

            float recharge = special.GetFinalRechargeInterval();
            float reduction = Mathf.Clamp01(DrogozConfig.DragonPunchRefund.Value) * recharge;
            special.rechargeStopwatch = Mathf.Min(recharge, special.rechargeStopwatch + reduction);
        }

        /// <summary>
        /// Once recoveryDuration has passed since EndPunch, control goes back to the main state,
        /// and that transition runs OnExit.
        /// </summary>
        private void TickRecovery() {
            if (fixedAge - recoveryStart >= recoveryDuration) {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Runs however the state ends, including when it is interrupted before EndPunch. It stops
        /// the loop, restores gravity, clears flags and the Ironclad effect, and applies the end
        /// cards.
        /// </summary>
        public override void OnExit() {
            DrogozSounds.StopDragonPunchLoop(punchLoopObject);
            punchLoopObject = null;
            // gravityOverridden is set only when FreezeCharacter found a motor, so a body without
            // one is not given the default parameters stored in the field.
            if (characterMotor && gravityOverridden) {
                characterMotor.gravityParameters = originalGravityParameters;
            }
            punchComponent?.SetActive(false);
            punchComponent?.SetFlying(false);
            sittingDuck?.SetActive(false);
            if (characterBody) {
                DrogozIronclad.Remove(characterBody);
            }
            SetDragonPunchBodyActive(false);
            if (cachedAnimator) {
                cachedAnimator.SetBool("DragonPunchAiming", false);
            }
            reignHitTimes.Clear();
            DrogozCards.ApplyDragonPunchEndCards(characterBody);
            base.OnExit();
        }

        /// <summary>
        /// Death priority means only states at that level can interrupt this one. Other skills and
        /// stuns cannot cut the punch short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Death;
        }

        /// <summary>
        /// Order of the phases: Channel is the default value of the field, so every use starts
        /// there, and only EndPunch sets Recovery.
        /// </summary>
        private enum Phase {
            Channel,
            Flight,
            Recovery
        }
    }
}
