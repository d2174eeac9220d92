/*
 * Covers following and scan behaviour. Bots that lag far behind their leader are warped near it,
 * and a scan checker, started when level building finishes, sends leader-following bots to
 * bioscans. The World factories take x and z on the ground, and the bot factory optionally takes a
 * leader and a room. Frames and Engine.Run advance game time, and Host.CaptureLog returns text
 * that tests search for expected messages.
 */
using BetterBots.Managers;
using ChainedPuzzles;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;
using Xunit;
using static BetterBots.Tests.World;

namespace BetterBots.Tests;

public class FollowScanTests
{
    [Fact]
    public void Teleport_WarpsAFarBotNearItsLeader_WithTheWarpSoundMuted()
    {
        var world = new World();
        PlayerAgent human = world.Human();
        // The bot starts 30 along x in the corridor, following the human at the origin.
        PlayerAgent bot = world.Bot(30f, 0f, human, world.Corridor);
        Frames();

        // One frame is enough for the bot to end within 5 of the leader and in the same course
        // node.
        Assert.True(Vector3.Distance(bot.Position, human.Position) <= 5f);
        Assert.Same(human.CourseNode, bot.CourseNode);
        // The bot's last warp sound stays 0 while the dimension's warp-to event is 1, so the warp
        // did not record that sound.
        Assert.Equal(0u, bot.m_lastWarpSoundEvent);
        Assert.Equal(1u, bot.Dimension.DimensionData.SoundEventOnWarpTo);
    }

    [Fact]
    public void Teleport_NotWhenOffOrNear_ButAWeakDoorBetweenWarpsACloseBot()
    {
        var world = new World();
        ConfigurationPluginManager.BetterBotsTeleport = false;
        PlayerAgent human = world.Human();
        PlayerAgent far = world.Bot(30f, 0f, human, world.Corridor);
        PlayerAgent near = world.Bot(0f, 7f, human);
        Frames();
        // With teleport off, the far bot stays exactly at (30, 0, 0).
        Assert.Equal(new Vector3(30f, 0f, 0f), far.Position);

        ConfigurationPluginManager.BetterBotsTeleport = true;
        Frames();
        // With teleport on, the near bot 7 away is not moved, because it is close enough.
        Assert.Equal(new Vector3(0f, 0f, 7f), near.Position);

        // A weak door between them at z=3 makes that same close bot warp to within 5.
        Wall(new Vector3(0f, 1f, 3f), new Vector3(3f, 3f, 0.3f)).AddComponent<LG_WeakDoor>();
        Frames();
        Assert.True(Vector3.Distance(near.Position, human.Position) <= 5f);
    }

    [Fact]
    public void LeadersScan_IsRequestedForTheBot_WithAnErrorWhenRefused()
    {
        var world = new World();
        PlayerAgent human = world.Human();
        PlayerAgent bot = world.Bot(6f, 0f, human);
        CP_Bioscan_Core scan = CP_Bioscan_Core.Build(human.Position, world.Hall, PlayerRequirement.ExactlyOnePlayer);
        ChainedPuzzleManager.CreatePuzzle("Puzzle", scan);
        var use = Root(bot).m_useBioscanAction;
        AI(bot).m_forbiddenActions.Add(use);
        // A forbidden use action cannot start: the request logs an error and the action stays
        // terminated.
        Assert.Contains("[Error", Host.CaptureLog(() => Frames(2)));
        Assert.True(use.IsTerminated());

        // Once allowed, the bot is forced onto the leader's scan at the UseBioscan priority from
        // the root settings.
        AI(bot).m_forbiddenActions.Clear();
        Assert.Contains("forcing to go to following agent", Host.CaptureLog(() => Frames()));
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.Executing, use.Status);
        Assert.Same(scan, use.Bioscan);
        Assert.Equal(RootPlayerBotAction.m_prioSettings.UseBioscan, use.Prio);
    }

    [Fact]
    public void ScanChecker_SetsAlarms_AndSendsTheBotsThatFollowAHumanOnAScanThere()
    {
        var world = new World();
        PlayerAgent human = world.Human();
        PlayerAgent bot = world.Bot(8f, 0f, human);
        // A scan needing all players stands at the human. A second scan sits behind a bulkhead
        // door, after a cluster core in that door's puzzle.
        CP_Bioscan_Core scan = CP_Bioscan_Core.Build(human.Position, world.Hall, PlayerRequirement.All);
        ChainedPuzzleManager.CreatePuzzle("Puzzle", scan);
        var door = new GameObject("Bulkhead").AddComponent<LG_BulkheadDoorController_Core>();
        CP_Bioscan_Core bulkheadScan = CP_Bioscan_Core.Build(new Vector3(15f, 0f, 0f), world.Hall, PlayerRequirement.None);
        door.m_bulkheadScans[0] = new ChainedPuzzleInstance { m_chainedPuzzleCores = { new GameObject("Cluster").AddComponent<CP_Cluster_Core>(), bulkheadScan } };

        string log = Host.CaptureLog(() =>
        {
            // Finishing level building starts the checker. One second later the normal scan has an
            // alarm flag and the bulkhead scan has none.
            LG_Factory.FactoryDone();
            Engine.Run(1f);
        });

        Assert.True(scan.m_hasAlarm);
        Assert.False(bulkheadScan.m_hasAlarm);
        Assert.Contains("sent to scan with Human", log);
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.Executing, Root(bot).m_useBioscanAction.Status);
        Assert.Same(scan, Root(bot).m_useBioscanAction.Bioscan);
        // The bot ends at the scan's exact position.
        Assert.Equal(scan.m_position, bot.Position);
    }

    [Fact]
    public void ScanChecker_WaitsOnAClient_KeepsStealthScans_AndEndsWithoutAPuzzleList()
    {
        var world = new World();
        ConfigurationPluginManager.SkipStealthAlarm = true;
        SNet.IsMaster = false;
        PlayerAgent human = world.Human();
        PlayerAgent bot = world.Bot(8f, 0f, human);
        CP_Bioscan_Core scan = CP_Bioscan_Core.Build(human.Position, world.Hall, PlayerRequirement.All);
        // As a client, the checker logs no activation for two seconds.
        Assert.DoesNotContain("activated", Host.CaptureLog(() =>
        {
            LG_Factory.FactoryDone();
            Engine.Run(2f);
        }));

        // With a null puzzle list and master restored, the checker activates and leaves the scan
        // without an alarm. It then ends, so a puzzle created afterwards never gets the bot sent.
        ChainedPuzzleManager.Current.m_instances = null;
        SNet.IsMaster = true;
        Assert.Contains("activated", Host.CaptureLog(() => Engine.Run(1f)));
        Assert.False(scan.m_hasAlarm);

        ChainedPuzzleManager.Current.m_instances = new();
        ChainedPuzzleManager.CreatePuzzle("Puzzle", scan);
        Engine.Run(2f);
        Assert.True(Root(bot).m_useBioscanAction.IsTerminated());
    }

    [Fact]
    public void ScanChecker_SkipsExitScans_StopsWhileAHumanIsDown_AndStartsABotOnce()
    {
        var world = new World();
        PlayerAgent human = world.Human();
        PlayerAgent downed = world.Human(-15f, 0f);
        PlayerAgent bot = world.Bot(8f, 0f, human);
        CP_Bioscan_Core scan = CP_Bioscan_Core.Build(human.Position, world.Hall, PlayerRequirement.All);
        // Exit scans are skipped, so the bot's use action stays terminated.
        scan.PlayerScanner.IsExitScan = true;
        ChainedPuzzleManager.CreatePuzzle("Puzzle", scan);
        LG_Factory.FactoryDone();
        Engine.Run(1f);
        Assert.True(Root(bot).m_useBioscanAction.IsTerminated());

        scan.PlayerScanner.IsExitScan = false;
        // A second human at zero health also keeps the bot back until it is restored to 100.
        downed.Damage.Health = 0f;
        Engine.Run(1f);
        Assert.True(Root(bot).m_useBioscanAction.IsTerminated());

        downed.Damage.Health = 100f;
        Engine.Run(1f);
        // The action base is captured after starting and must be the same object a second later,
        // so the checker does not restart it.
        var started = Root(bot).m_useBioscanAction.ActionBase;
        Engine.Run(1f);
        Assert.False(Root(bot).m_useBioscanAction.IsTerminated());
        Assert.Same(started, Root(bot).m_useBioscanAction.ActionBase);
    }

    [Fact]
    public void ExitScans_GoFasterAndVerify_OtherwiseTheGameAnswers()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        // A scan with progress 1 and no player requirement. Each answer comes from either the
        // scanner's speed-up check or one of the two bot actions' verifiers.
        CP_Bioscan_Core scan = CP_Bioscan_Core.Build(Vector3.zero, world.Hall, PlayerRequirement.None, 1f, 1f, 1f, 1f);
        scan.State.progress = 1f;
        var use = new PlayerBotActionUseBioscan.Descriptor { Bioscan = scan };
        var proximity = new PlayerBotActionBioscanProximity.Descriptor { Bioscan = scan };
        AI(bot).StartAction(use);
        AI(bot).StartAction(proximity);
        bool[] Answers() => new[] { scan.PlayerScanner.CanGoFaster(2), use.ActionBase.TryCast<PlayerBotActionUseBioscan>().VerifyScanner(), proximity.ActionBase.TryCast<PlayerBotActionBioscanProximity>().VerifyScanner() };

        Assert.Equal(new[] { false, false, false }, Answers());
        // Marking it as an exit scan turns all three answers from false to true.
        scan.PlayerScanner.IsExitScan = true;
        Assert.Equal(new[] { true, true, true }, Answers());
    }
}
