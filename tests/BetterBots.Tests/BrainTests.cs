/*
 * Checks the bot brain end to end. Each test builds a new World, places bots, humans, enemies and
 * walls by two coordinates, advances frames or seconds of engine time, and then reads the results
 * through Recorder, Root and AI. The first two tests pin down what the brain counts as seen, close
 * or one-shot enemies, visible teammates and recent damage, and show that a client counts nothing.
 * The rest check that danger near the bot keeps it from picking or continuing a revive, a resource
 * share, an expedition-item carry or crouching, and they check when that hold lifts.
 */
using Agents;
using BetterBots.Components;
using Enemies;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;
using Xunit;
using static BetterBots.Tests.World;

namespace BetterBots.Tests;

public class BrainTests
{
    [Fact]
    public void Brain_CountsAggressiveLiveEnemiesInReachAndInSight_AndVisibleTeammates()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        world.Human(3f, 0f);
        world.Bot(0f, 9f);
        EnemyAgent close = world.Enemy(5f, 5f);
        // At 12 units in the corridor with 20 melee damage, this enemy is expected among the seen
        // and one-shot counts but not among the close ones.
        world.Enemy(12f, 0f, world.Corridor).EnemyBalancingData.MeleeAttackDamage = 20f;
        // The wall box spans -2 to 2 across and -8.5 to -7.5 deep, so it stands on the line from
        // the bot to this enemy, which is expected to go uncounted.
        world.Enemy(0f, -15f);
        Wall(new Vector3(0f, 1f, -8f), new Vector3(4f, 4f, 1f));
        // A hibernating enemy at 4 units and a dead one at about 5.7 units are expected to be left
        // out, although they are nearer than the ones that are counted.
        world.Enemy(-4f, 0f).AI.Mode = AgentMode.Hibernate;
        world.Enemy(-4f, 4f).Damage.Health = 0f;
        // This enemy sits two links past Far, so it is expected to be out of reach.
        var beyond = Node(new Vector3(80f, 0f, 0f), world.Hall.m_area);
        var step = Node(new Vector3(60f, 0f, 0f), world.Hall.m_area);
        world.Far.Link(step);
        step.Link(beyond);
        world.Enemy(80f, 0f, beyond);
        Frames();

        var seen = Recorder(bot).Brain.m_enemyBrain.EnemyDetection;
        // Only the enemies at (5, 5) and (12, 0) remain. That gives two seen, one close and one
        // one-shot, and the one at (5, 5), about 7.07 away, is the closest.
        Assert.Equal(2, seen.m_amountOfSeenEnemies);
        Assert.Equal(1, seen.m_amountOfSeenEnemiesClose);
        Assert.Equal(1, seen.m_amountOfSeenOneShotEnemies);
        Assert.Equal(0, seen.m_amountOfSeenOneShotEnemiesClose);
        Assert.Same(close, seen.m_closestEnemy);
        var friends = Recorder(bot).Brain.m_friendliesBrain.CurrentFriendlyStatus;
        // The human at 3 units and the other bot at 9 units are both seen, but only the human
        // counts as close.
        Assert.Equal(2, friends.m_tm_CanSee);
        Assert.Equal(1, friends.m_tm_CanSee_Close);
    }

    [Fact]
    public void Brain_DamageCountsForThreeSeconds_AndNothingRunsOnAClient()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        Frames();
        // The later runs of 2.9 and then 0.2 seconds bracket the three-second window in which this
        // health drop counts as damage.
        bot.Damage.Health -= 10f;
        Frames();
        Assert.True(Recorder(bot).Brain.IsTakingDamage);
        Engine.Run(2.9f);
        Assert.True(Recorder(bot).Brain.IsTakingDamage);
        Engine.Run(0.2f);
        Assert.False(Recorder(bot).Brain.IsTakingDamage);

        // With the master flag off, a new enemy 3 units away is expected to stay uncounted.
        SNet.IsMaster = false;
        world.Enemy(3f, 0f);
        Frames();
        Assert.Equal(0, Recorder(bot).Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemies);
    }

    [Fact]
    public void Revive_InDangerIsNotPicked_ARunningOneStops_AndTheClosestHumanBecomesTheLeader()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        PlayerAgent downed = world.Human(6f, 0f);
        PlayerAgent human = world.Human(-8f, 0f);
        world.Enemy(4f, 0f);
        world.Enemy(0f, 4f);
        Frames();
        downed.Sync.m_locomotionData.State = PlayerLocomotion.PLOC_State.Downed;
        downed.Damage.Health = 0f;
        Frames();
        // The two enemies 4 units from the bot mean the downed human is not offered as a revive
        // target.
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.None, Root(bot).m_reviveAction.Status);
        Assert.Null(AI(bot).SyncValues.Leader);

        var revive = Root(bot).m_reviveAction;
        // The revive is forced through RequestAction to check that a running revive is stopped
        // together with its look and travel sub-actions.
        revive.Client = downed;
        AI(bot).RequestAction(revive);
        var look = revive.ActionBase.TryCast<PlayerBotActionRevive>().m_lookAction;
        var travel = revive.ActionBase.TryCast<PlayerBotActionRevive>().m_travelAction;
        Frames();

        Assert.True(revive.IsTerminated() && look.IsTerminated() && travel.IsTerminated());
        // The downed human at 6 units is nearer, but the standing human at 8 units is expected to
        // become the leader and the follow action's client.
        Assert.Same(human, AI(bot).SyncValues.Leader);
        Assert.Same(human, Root(bot).m_followLeaderAction.Client);
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.Executing, Root(bot).m_followLeaderAction.Status);
    }

    [Fact]
    public void Revive_CloseTeammatesLiftTheRestriction_AndARevivePastHalfwayIsNotStopped()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        world.Enemy(4f, 0f);
        world.Enemy(0f, 4f);
        PlayerAgent downed = world.Human(6f, 0f);
        downed.Sync.m_locomotionData.State = PlayerLocomotion.PLOC_State.Downed;
        // A timer at 0.8 is past halfway, so with the same two enemies close by, the revive is
        // expected to keep running through three frames.
        downed.ReviveInteraction.InteractionTimerRel = 0.8f;
        var revive = Root(bot).m_reviveAction;
        revive.Client = downed;
        AI(bot).RequestAction(revive);
        revive.ActionBase.TryCast<PlayerBotActionRevive>().m_state = PlayerBotActionRevive.State.Executing;
        Frames(3);
        Assert.False(revive.IsTerminated());

        AI(bot).StopAction(revive);
        // Three humans at about 2, 2 and 2.8 units are expected to lift the restriction, so after
        // StopAction the revive still runs with the same client.
        world.Human(-2f, 0f);
        world.Human(0f, -2f);
        world.Human(2f, -2f);
        Frames(2);
        Assert.False(revive.IsTerminated());
        Assert.Same(downed, revive.Client);
    }

    [Fact]
    public void ShareResourcePack_IsNotPickedInDanger_AndARunningShareStops()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        world.Human(3f, 0f).Damage.Health = 30f;
        // Four enemies at 12 units are expected to count as danger. Once one is destroyed, the
        // remaining three are not, and the share keeps running.
        EnemyAgent[] enemies = { world.Enemy(12f, 0f), world.Enemy(12f, 3f), world.Enemy(12f, -3f), world.Enemy(12f, 6f) };
        Frames();
        Give<Item>(bot, InventorySlot.ResourcePack, 101);
        Frames();
        var share = Root(bot).m_shareResourceAction;
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.None, share.Status);

        AI(bot).RequestAction(share);
        Frames();
        Assert.True(share.IsTerminated());

        UnityEngine.Object.Destroy(enemies[0].gameObject);
        Frames(2);
        Assert.False(share.IsTerminated());
    }

    [Fact]
    public void ExpeditionItem_IsDroppedInDanger_AndCollectedAgainThreeSecondsAfterItIsSafe()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        Item pack = Give<Item>(bot, InventorySlot.ResourcePack, 151);
        var carry = new PlayerBotActionCarryExpeditionItem.Descriptor { TargetItem = pack };
        AI(bot).RequestAction(carry);
        var action = carry.ActionBase.TryCast<PlayerBotActionCarryExpeditionItem>();
        // The item is marked as carried and a collect action is started by hand, so the test
        // begins in the middle of a carry.
        action.m_isCarrying = true;
        action.SetState(PlayerBotActionCarryExpeditionItem.State.Carrying);
        AI(bot).RequestAction(action.m_collectAction);
        bot.transform.position = new Vector3(2f, 0f, 2f);
        // This enemy is 4 units from the bot's new position at (2, 0, 2).
        EnemyAgent enemy = world.Enemy(6f, 2f);
        Frames(2);

        // In danger the carry is expected to go Invalid and its collect to stop, and the pack is
        // expected to leave the backpack and lie at the bot's position.
        Assert.Equal(PlayerBotActionCarryExpeditionItem.State.Invalid, action.m_state);
        Assert.True(action.m_collectAction.IsTerminated());
        Assert.False(PlayerBackpackManager.GetBackpack(bot.Owner).HasBackpackItem(InventorySlot.ResourcePack));
        Assert.Equal(bot.Position, pack.transform.position);

        UnityEngine.Object.Destroy(enemy.gameObject);
        // 2.5 seconds after the enemy is gone the collect is still stopped. By 3.5 seconds the
        // action is expected to be back in Collecting, aimed at where the pack lies.
        Engine.Run(2.5f);
        Assert.True(action.m_collectAction.IsTerminated());
        Engine.Run(1f);
        Assert.Equal(PlayerBotActionCarryExpeditionItem.State.Collecting, action.m_state);
        Assert.False(action.m_collectAction.IsTerminated());
        Assert.Equal(pack.transform.position, action.m_collectAction.TargetPosition);
    }

    [Fact]
    public void Sneaking_IsRefusedNearDanger_ElseTheGameAnswers()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        AI(bot).m_wantsCrouch = AI(bot).m_hasTwitcherNearby = true;
        // An enemy 30 units away in the corridor does not refuse the flags, so the game's true
        // answers pass through.
        world.Enemy(30f, 0f, world.Corridor);
        Frames();
        Assert.True(AI(bot).WantsCrouch() && AI(bot).HasTwitcherNearby());

        world.Enemy(0f, -9f);
        // This wall lies on the line to the enemy at (0, -9), yet both answers are expected to
        // turn false.
        Wall(new Vector3(0f, 1f, -5f), new Vector3(4f, 4f, 1f));
        Frames();
        Assert.False(AI(bot).WantsCrouch());
        Assert.False(AI(bot).HasTwitcherNearby());
    }
}
