/*
 * Drives the Drogoz body through a staged game to check how monsters react to him and what becomes
 * of his body when he dies. One test forces the air-aggro roll to always succeed and checks that
 * leaving the ground adds DrogozEasyTarget's buff and pulls an enemy AI off an ally, and that
 * landing clears the buff. Another spawns Drogoz from his monster master and checks that its AI
 * attacks the player. The death tests check that the corpse stays while its renderers fade out,
 * and that a new body's renderers are on. Shared state a test changes is put back in finally
 * blocks.
 */
using System.Linq;
using DrogozSurvivor.Modules;
using DrogozSurvivor.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class AggroDeathTests
    {
        [Fact]
        public void AirborneDrogozIsAnEasyTargetThatDrawsAnAI()
        {
            CharacterBody player = Host.Stage(new Vector3(0f, 0f, 10f));
            CharacterBody ally = Game.SpawnMonster(MasterCatalog.FindMasterPrefab("CommandoMonsterMaster"), new Vector3(0f, 0f, 21f), TeamIndex.Player);
            BaseAI ai = Game.Enemies[0].master.GetComponent<BaseAI>();
            // Points the first enemy's AI at the ally with high attention, so a later switch to
            // the player can only come from the aggro effect.
            ai.currentEnemy.gameObject = ally.gameObject;
            ai.enemyAttention = 100f;
            // A chance of 1 makes the airborne roll always succeed, so the test gives the same
            // result every run.
            DrogozConfig.AirAggroChance.Value = 1f;
            try
            {
                Game.Advance(1f);
                Assert.False(player.HasBuff(DrogozEasyTarget.buffDef));
                Assert.Equal(ally.gameObject, ai.currentEnemy.gameObject);

                Game.Hold("jump");
                Game.Advance(1f);
                Assert.True(player.HasBuff(DrogozEasyTarget.buffDef));
                Assert.Equal(player.gameObject, ai.currentEnemy.gameObject);

                Game.Release("jump");
                Game.Advance(4f);
                Assert.True(player.characterMotor.isGrounded);
                Assert.False(player.HasBuff(DrogozEasyTarget.buffDef));
            }
            finally
            {
                // The setting is static and shared, so it is put back even when an assert fails.
                DrogozConfig.AirAggroChance.Value = 0.15f;
            }
        }

        [Fact]
        public void MonsterMasterSpawnsAnAIDrivenDrogoz()
        {
            CharacterBody player = Host.Stage();
            SalvoTests.Tough(player);
            CharacterBody drogoz = Game.SpawnMonster(MasterCatalog.FindMasterPrefab("DrogozMonsterMaster"), new Vector3(0f, 0f, 15f), TeamIndex.Monster);
            Assert.Equal("DrogozBody(Clone)", drogoz.name);
            Assert.False(drogoz.isPlayerControlled);
            Game.Advance(2f);
            Assert.Equal(player.gameObject, drogoz.master.GetComponent<BaseAI>().currentEnemy.gameObject);
            Assert.NotEmpty(RocketTests.HitsOn(player));
        }

        /// <summary>The fade is local to each machine, so a client watching fades its own copy too.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void KilledDrogozKeepsHisBodyAndFadesOut(bool watchedFromAClient)
        {
            CharacterBody player = Host.Stage();
            player.healthComponent.TakeDamage(new DamageInfo { damage = 10000f, position = player.corePosition });
            EntityStateMachine body = EntityStateMachine.FindByCustomName(player.gameObject, "Body");
            Assert.IsType<DrogozDeathState>(body.state);
            Assert.False(player.characterMotor.enabled);

            Renderer[] renderers = player.modelLocator.modelTransform.GetComponentsInChildren<Renderer>(true);
            if (watchedFromAClient) Game.ViewAsClient(new NetworkConnection(1));
            try
            {
                // The fade ends between 2.2 and 2.8 seconds after death: all renderers are still
                // on at 2.2 and all off at 2.8, while the object still exists.
                Game.Advance(2.2f);
                Assert.True(renderers.All(r => r.enabled));
                Game.Advance(0.6f);
                Assert.True(player);
                Assert.True(renderers.All(r => !r.enabled));
            }
            finally
            {
                Game.ViewAsHost();
            }
        }

        [Fact]
        public void NewDrogozBodyHasItsModelEnabled()
        {
            Host.Boot();
            Renderer prefabRenderer = Host.Drogoz.bodyPrefab.GetComponentInChildren<Renderer>(true);
            // Disables a renderer on the shared prefab, so the assert shows that spawning turns
            // the model's renderers on instead of copying this state.
            prefabRenderer.enabled = false;
            try
            {
                CharacterBody player = Host.Stage();
                Assert.True(player.modelLocator.modelTransform.GetComponentsInChildren<Renderer>(true).All(r => r.enabled));
            }
            finally
            {
                prefabRenderer.enabled = true;
            }
        }
    }
}
