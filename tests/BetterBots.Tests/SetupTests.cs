/*
 * Tests start-up work: the persistent host object and its components, the bots' ray mask, writing
 * and reading the config file, and the recorder given to each bot. NewStart makes a config test
 * behave like a fresh process. It points the config folder elsewhere and clears the plug-in's run
 * guard before a World is built.
 */
using System.Reflection;
using BepInEx;
using BetterBots.Components;
using BetterBots.Managers;
using LevelGeneration;
using Player;
using UnityEngine;
using Xunit;

namespace BetterBots.Tests;

public class SetupTests
{
    [Fact]
    public void GameStart_KeepsOneHostObjectWithTheComponents_AndBuildsTheBotRayMask()
    {
        var world = new World();

        // Exactly one host must exist after a World is built. It is marked to survive scene loads
        // and carries the fixed component.
        var hosts = UnityEngine.Object.FindObjectsOfType<PlayerBotManagerUpdater>();
        Assert.Single(hosts);
        Assert.True(hosts[0].gameObject.m_keptAcrossLoads);
        Assert.NotNull(hosts[0].GetComponent<MonoBehaviorFixed>());
        Assert.Contains("PlayerBotManagerExtended, Awake", world.StartLog);
        Assert.Equal(0b111111, PlayerBotManagerExtended.MASK_BULLET_RAY_BOTS);
    }

    [Fact]
    public void ConfigFile_IsWrittenOnFirstStart_AndTheUsersValuesAreReadOnTheNext()
    {
        // A unique temp folder means no file exists yet, so the first start writes the defaults.
        string path = NewStart(Path.Combine(Path.GetTempPath(), "BetterBotsTests", Guid.NewGuid().ToString()));
        new World();
        string written = File.ReadAllText(path);
        foreach (string section in new[] { "Improved Aim", "Human Friendly Fire", "Bots Open Containers", "Bots Teleport", "Skip stealth scan touch-ups" })
        {
            Assert.Contains($"[{section}]", written);
        }
        Assert.Contains("## Bots teleport closer to players", written);
        Assert.Contains("# Default value: True", written);
        Assert.Contains("Enabled = False", written);

        // The user file sets two sections. After the next start aim is on and teleport is off, and
        // the unlisted friendly-fire option takes its default of true.
        File.WriteAllText(path, "[Improved Aim]\nEnabled = true\n[Bots Teleport]\nEnabled = false\n");
        NewStart(Paths.ConfigPath);
        new World();

        Assert.True(ConfigurationPluginManager.BetterBotsAimBot);
        Assert.False(ConfigurationPluginManager.BetterBotsTeleport);
        Assert.True(ConfigurationPluginManager.BetterBotsHumanFF);
        // The case-sensitive check finds a capitalized True that the user's lowercase text lacked,
        // so the file was rewritten on load.
        Assert.Contains("Enabled = True", File.ReadAllText(path));
    }

    [Fact]
    public void ConfigFile_ValueThatIsNoBoolKeepsTheDefault_AndASecondCallChangesNothing()
    {
        string path = NewStart(Path.Combine(Path.GetTempPath(), "BetterBotsTests", Guid.NewGuid().ToString()));
        Directory.CreateDirectory(Paths.ConfigPath);
        // The value "maybe" is not a bool, so the containers option keeps its default of true.
        File.WriteAllText(path, "[Bots Open Containers]\nEnabled = maybe\n[Skip stealth scan touch-ups]\nEnabled = true\n");
        new World();
        Assert.True(ConfigurationPluginManager.BetterBotsOpenContainers);
        Assert.True(ConfigurationPluginManager.SkipStealthAlarm);

        File.WriteAllText(path, "[Skip stealth scan touch-ups]\nEnabled = false\n");
        // A second Initialized call in the same start reads nothing: the file now says false but
        // the value stays true.
        ConfigurationPluginManager.Initialized();
        Assert.True(ConfigurationPluginManager.SkipStealthAlarm);
    }

    [Fact]
    public void AgentSetup_GivesEachBotOneRecorder_RegisteredUntilDestroyed()
    {
        var world = new World();
        PlayerAgent human = world.Human();
        PlayerAgent bot = null;
        // The bot is created inside the log capture so its setup message is caught; Setup is then
        // called a second time.
        string log = Host.CaptureLog(() => bot = world.Bot(3f, 0f, human));
        bot.Setup();

        Assert.Null(human.GetComponent<BotRecorder>());
        // Only the bot gets a recorder, and exactly one even after the second Setup.
        Assert.Single(bot.gameObject.GetComponentsInChildren<BotRecorder>());
        Assert.Contains("BotRecoder Setup for Bot", log);
        Assert.NotNull(World.Recorder(bot).Brain.m_enemyBrain);

        LG_WeakResourceContainer box = LG_ResourceContainer_Storage.Build(new Vector3(5f, 0f, 0f), world.Hall, eWeakLockType.Melee, false);
        World.Frames();
        // A forced unlock reserves the box, and destroying the recorder releases that reservation.
        World.Recorder(bot).ForceUnlockAction(box, eWeakLockType.Melee);
        Assert.True(PlayerBotManagerExtended.IsObjectReservedForUnlockAction(box.gameObject));
        UnityEngine.Object.Destroy(World.Recorder(bot));
        Assert.False(PlayerBotManagerExtended.IsObjectReservedForUnlockAction(box.gameObject));
    }

    /// <summary>
    /// A new start of the game with its config in the folder: the plug-in's once-per-run guard is
    /// lifted, as a new process would have it.
    /// </summary>
    private static string NewStart(string configPath)
    {
        // The log property is read for its getter's side effects before the path and guard change.
        // Its value is thrown away.
        _ = Host.LoadLog;
        Paths.ConfigPath = configPath;
        // Clears the private static Inited guard by reflection. If the field were missing,
        // GetField would return null and SetValue would throw.
        typeof(ConfigurationPluginManager).GetField("Inited", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, false);
        return Path.Combine(configPath, "BetterBots.cfg");
    }
}
