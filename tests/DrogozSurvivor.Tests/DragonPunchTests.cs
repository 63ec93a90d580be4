/*
 * Stages Drogoz with special variant 1 and checks Dragon Punch from channel to impact. During the
 * channel the body must hover in place with its two defensive buffs. The punch must land one hit
 * scaled by base damage and then stop. Executes must skip immune enemies, kills must shorten the
 * cooldown, a cancel must keep momentum with a partial refund, and stuns must be ignored while
 * enemy AI is drawn to the player. PunchStage sets the loadout choice before staging and clears it
 * afterwards, and BodyState reads the body's main state machine.
 */
using System.Linq;
using DrogozSurvivor.Modules;
using DrogozSurvivor.SkillStates;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using StandIn;
using UnityEngine;
using Xunit;

namespace DrogozSurvivor.Tests
{
    public class DragonPunchTests
    {
        private static CharacterBody PunchStage(params Vector3[] enemies)
        {
            Host.Boot();
            // Set before staging so the body spawns with this special, and cleared in finally so
            // later stages use the default.
            Game.Loadout["Special"] = 1;
            try
            {
                return Host.Stage(enemies);
            }
            finally
            {
                Game.Loadout.Clear();
            }
        }

        private static EntityState BodyState(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;

        [Fact]
        public void PunchChannelsThenFliesIntoTheEnemyAndStops()
        {
            CharacterBody player = PunchStage(new Vector3(0f, 0f, 12f));
            CharacterBody enemy = Game.Enemies[0];
            SalvoTests.Tough(enemy);
            Vector3 start = player.transform.position;
            Game.Press("special");
            // Checked 0.1 s before the channel ends: the body has not moved, both buffs are on and
            // the enemy is untouched.
            Game.Advance(DrogozConfig.DragonPunchChannel.Value - 0.1f);
            Assert.True((player.transform.position - start).magnitude < 0.05f, "he hovers while channeling");
            Assert.True(player.HasBuff(DrogozSittingDuck.buffDef));
            Assert.True(player.HasBuff(DrogozIronclad.buffDef));
            Assert.Empty(RocketTests.HitsOn(enemy));

            Game.Advance(0.6f);
            DamageRecord punch = Assert.Single(RocketTests.HitsOn(enemy));
            // Damage scales from baseDamage rather than damage, and the proc coefficient comes
            // from config.
            Assert.Equal(player.baseDamage * DrogozConfig.DragonPunchDamage.Value, punch.Dealt, 2);
            Assert.Equal(DrogozConfig.DragonPunchProc.Value, punch.Info.procCoefficient);
            Assert.Contains(GlobalEventManager.instance.enemyHits, hit => hit.Value == enemy.gameObject);
            // Right after the hit, velocity is zeroed and the sitting duck buff is gone.
            Assert.Equal(Vector3.zero, player.characterMotor.velocity);
            Assert.False(player.HasBuff(DrogozSittingDuck.buffDef));
        }

        [Fact]
        public void PunchExecutesWeakEnemiesUnlessImmuneAndKillsShortenTheCooldown()
        {
            CharacterBody player = PunchStage(new Vector3(0f, 0f, 12f));
            CharacterBody enemy = Game.Enemies[0];
            SalvoTests.Tough(enemy);
            enemy.healthComponent.health = enemy.maxHealth * 0.3f;
            // The enemy is at 30% health but immune to executes. It survives, and without a kill
            // the cooldown stays at its full length.
            enemy.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes;
            Game.Press("special");
            Game.Advance(DrogozConfig.DragonPunchChannel.Value + 0.6f);
            Assert.True(enemy.healthComponent.alive);
            Assert.Equal(DrogozConfig.DragonPunchCooldown.Value, player.skillLocator.special.cooldownRemaining);

            player = PunchStage(new Vector3(0f, 0f, 12f));
            enemy = Game.Enemies[0];
            SalvoTests.Tough(enemy);
            enemy.healthComponent.health = enemy.maxHealth * 0.3f;
            Game.Press("special");
            Game.Advance(DrogozConfig.DragonPunchChannel.Value + 0.6f);
            Assert.False(enemy.healthComponent.alive);
            float perKill = DrogozConfig.DragonPunchReignCooldownReductionPerKill.Value;
            // Without the immunity the enemy dies, and the cooldown is cut by exactly one per-kill
            // reduction.
            Assert.Equal(DrogozConfig.DragonPunchCooldown.Value - perKill, player.skillLocator.special.cooldownRemaining, 3);
        }

        [Fact]
        public void CancelKeepsMomentumAndRefundsPartOfTheCooldown()
        {
            CharacterBody player = PunchStage();
            Game.Press("special");
            // Waits past both the channel and the cancel lockout so the second press cancels the
            // punch.
            Game.Advance(DrogozConfig.DragonPunchChannel.Value + DrogozConfig.DragonPunchCancelLockout.Value + 0.1f);
            Game.Press("special");
            Game.Step(2);
            Assert.IsType<DragonPunch>(EntityStateMachine.FindByCustomName(player.gameObject, "Weapon").state);
            // Speed after cancelling matches the punch speed, compared at zero decimals.
            Assert.Equal(DrogozConfig.DragonPunchSpeed.Value, player.characterMotor.velocity.magnitude, 0);
            // The remaining cooldown is the full cooldown times one minus the refund share. With a
            // 10 s cooldown and a 0.4 share, 6 s would remain.
            float refunded = DrogozConfig.DragonPunchCooldown.Value * (1f - DrogozConfig.DragonPunchRefund.Value);
            Assert.Equal(refunded, player.skillLocator.special.cooldownRemaining, 3);
        }

        [Fact]
        public void ChannelShrugsOffStunsAndDrawsTheEnemiesAIs()
        {
            CharacterBody player = PunchStage(new Vector3(0f, 0f, 20f));
            // A player-team ally near the enemy gives its AI a target other than Drogoz.
            CharacterBody ally = Game.SpawnMonster(MasterCatalog.FindMasterPrefab("CommandoMonsterMaster"), new Vector3(0f, 0f, 17f), TeamIndex.Player);
            BaseAI ai = Game.Enemies[0].master.GetComponent<BaseAI>();
            SetStateOnHurt.SetStunOnObject(player.gameObject, 0.5f);
            Game.Step(2);
            // Outside the channel a stun does take hold, and the enemy AI is fixed on the ally.
            Assert.IsType<StunState>(BodyState(player));
            Assert.Equal(ally.gameObject, ai.currentEnemy.gameObject);
            Game.Advance(0.6f);
            Assert.IsType<DrogozMainState>(BodyState(player));

            Game.Press("special");
            Game.Advance(0.3f);
            // During the channel the same stun is ignored. The enemy AI switches to Drogoz with
            // attention close to SittingDuckAttention.
            SetStateOnHurt.SetStunOnObject(player.gameObject, 0.5f);
            Game.Step(2);
            Assert.IsType<DrogozMainState>(BodyState(player));
            Assert.Equal(player.gameObject, ai.currentEnemy.gameObject);
            Assert.True(ai.enemyAttention > DrogozConfig.SittingDuckAttention.Value - 0.5f);
        }
    }
}
