/*
 * Checks a second Drogoz that belongs to a remote client, covering refunds, Dragon Punch and card
 * loadouts. Refund messages must change cooldowns only on the client body they name, and only for
 * valid amounts. A Dragon Punch used on the client must hit only once the server deals it. A
 * client's card loadout must be applied on the server, and rejected whole if it names an unknown
 * card. ViewAsClient and ViewAsHost switch which side runs, and LocalUser is swapped so input
 * drives the remote body and then restored in finally.
 */
using System.Linq;
using DrogozSurvivor.Components;
using DrogozSurvivor.Modules;
using DrogozSurvivor.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Shared by every test as the remote player's connection.
        /// </summary>
        private static readonly NetworkConnection Remote = new NetworkConnection(1);

        private static CharacterBody SpawnRemote(float x)
        {
            return Game.SpawnPlayer(Host.Drogoz.bodyPrefab, new Vector3(x, 0f, 0f), Remote).master.GetBody();
        }

        private static void StartCooldown(GenericSkill skill)
        {
            // Zero stock and a reset stopwatch put the skill at the start of a full cooldown, so
            // any refund is measurable.
            skill.stock = 0;
            skill.rechargeStopwatch = 0f;
        }

        /// <summary>The remote player uses a skill on its own client; the server then runs what it spawned.</summary>
        private static void UseOnClient(string skill, Vector3 aim, float serverSeconds)
        {
            // Input is pressed and runs for 0.4 s on the client, then the server runs for
            // serverSeconds to play out what was spawned.
            Game.ViewAsClient(Remote);
            Game.Aim = aim;
            Game.Press(skill);
            Game.Advance(0.4f);
            Game.ViewAsHost();
            Game.Advance(serverSeconds);
        }

        [Fact]
        public void RefundsReachTheOwningClientOnly()
        {
            CharacterBody host = Host.Stage(new Vector3(5f, 0f, 12f), new Vector3(9f, 0f, 14f));
            CharacterBody remote = SpawnRemote(5f);
            NetworkUser hostUser = Game.LocalUser;
            Game.LocalUser = remote.master.GetComponent<NetworkUser>();
            SkillLocator skills = remote.skillLocator;
            try
            {
                Game.ViewAsClient(Remote);
                Game.Advance(0.6f);
                StartCooldown(skills.utility);
                StartCooldown(skills.special);
                StartCooldown(host.skillLocator.utility);
                UseOnClient("secondary", new Vector3(0f, 1f, 1f), 0.3f);
                UseOnClient("primary", Vector3.forward, 0.5f);
            }
            finally
            {
                Game.LocalUser = hostUser;
            }
            NetworkInstanceId remoteId = remote.GetComponent<NetworkIdentity>().netId;
            // Two valid 2 s refunds, thrust refunds of -1 and NaN, and a thrust refund naming the
            // host's body sent to the remote connection. Only the valid ones aimed at the remote
            // body should take effect.
            new SyncFireSpitRefund(remoteId, 2f).Send(Remote);
            new SyncSalvoRefund(remoteId, 2f).Send(Remote);
            new SyncThrustRefund(remoteId, -1f).Send(Remote);
            new SyncThrustRefund(remoteId, float.NaN).Send(Remote);
            new SyncThrustRefund(host.GetComponent<NetworkIdentity>().netId, 5f).Send(Remote);
            float thrust = skills.utility.cooldownRemaining;
            float spit = skills.secondary.cooldownRemaining;
            float salvo = skills.special.cooldownRemaining;
            float hostThrust = host.skillLocator.utility.cooldownRemaining;

            // A brief switch to the client view lets the queued messages arrive.
            Game.ViewAsClient(Remote);
            Game.ViewAsHost();
            // Thrust drops only by two per-enemy refunds from the detonation, so the -1 and NaN
            // amounts changed nothing.
            Assert.Equal(thrust - 2 * DrogozConfig.ThrustRefundPerEnemy.Value, skills.utility.cooldownRemaining, 3);
            Assert.Equal(spit - 2f, skills.secondary.cooldownRemaining, 3);
            Assert.Equal(salvo - 2f, skills.special.cooldownRemaining, 3);
            // The host's cooldown is unchanged, so a message naming another body is ignored.
            Assert.Equal(hostThrust, host.skillLocator.utility.cooldownRemaining);
        }

        [Fact]
        public void DragonPunchHitOnAClientIsDealtByTheServer()
        {
            Host.Boot();
            Game.Loadout["Special"] = 1;
            CharacterBody host;
            CharacterBody remote;
            try
            {
                host = Host.Stage(new Vector3(5f, 0f, 12f));
                remote = SpawnRemote(5f);
            }
            finally
            {
                Game.Loadout.Clear();
            }
            CharacterBody enemy = Game.Enemies[0];
            SalvoTests.Tough(enemy);
            NetworkUser hostUser = Game.LocalUser;
            Game.LocalUser = remote.master.GetComponent<NetworkUser>();
            Game.ViewAsClient(Remote);
            try
            {
                Game.Advance(0.6f);
                // Crits are turned off so the dealt damage equals the exact expected amount.
                Host.NoCrits(remote);
                Game.Press("special");
                Game.Advance(DrogozConfig.DragonPunchChannel.Value + 0.6f);
                // While only the client has run, no hit is recorded on the enemy.
                Assert.Empty(RocketTests.HitsOn(enemy));
            }
            finally
            {
                Game.LocalUser = hostUser;
                Game.ViewAsHost();
            }

            // Once the server runs, exactly one hit lands with the remote body as attacker.
            DamageRecord punch = Assert.Single(RocketTests.HitsOn(enemy));
            Assert.Equal(remote.baseDamage * DrogozConfig.DragonPunchDamage.Value, punch.Dealt, 2);
            Assert.Equal(remote.gameObject, punch.Info.attacker);
            Assert.Contains(GlobalEventManager.instance.allHits, hit => hit.Value == enemy.gameObject);
        }

        [Fact]
        public void ClientCardLoadoutIsSetOnTheServer()
        {
            Host.Boot();
            DrogozConfig.LoadoutCardsEnabled.Value = true;
            try
            {
                DrogozCardLoadoutStorage.Current = CardTests.Loadout(("bask", 3), ("hot_swap", 3), ("rocket_jump", 3), ("thrust_force", 3), ("masterful", 3));
                Host.Stage();
                CharacterBody remote = SpawnRemote(5f);
                Game.Step();
                Game.ViewAsClient(Remote);
                Game.Step();
                Game.ViewAsHost();
                Assert.Equal(3, remote.GetComponent<DrogozCardLoadoutComponent>().GetRank("bask"));

                // Replacing slot 0 with an unknown id makes the next remote body's loadout
                // invalid. Even the valid hot_swap slot reads rank 0, so the whole loadout is
                // dropped rather than just the bad slot.
                DrogozCardLoadoutStorage.Current.SetSlot(0, "no_such_card", 3);
                CharacterBody second = SpawnRemote(8f);
                Game.ViewAsClient(Remote);
                Game.Step();
                Game.ViewAsHost();
                Assert.Equal(0, second.GetComponent<DrogozCardLoadoutComponent>().GetRank("hot_swap"));
            }
            finally
            {
                DrogozConfig.LoadoutCardsEnabled.Value = false;
                DrogozCardLoadoutStorage.Current = new CardLoadout();
            }
        }
    }
}
