using AIGraph;
using BetterBots.Components;
using BetterBots.Managers;
using Enemies;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;

namespace BetterBots.Tests;

/// <summary>
/// The game around the plug-in for one test: a fresh session, the game started (so the plug-in's
/// OnStartGame has run) and the pieces of a small level, built with the game stand-in's own calls.
/// </summary>
public sealed class World
{
    public readonly AIG_CourseNode Hall;
    public readonly AIG_CourseNode Corridor;
    public readonly AIG_CourseNode Far;

    public World()
    {
        _ = Host.LoadLog;
        GameSession.Reset();
        ConfigurationPluginManager.BetterBotsAimBot = false;
        ConfigurationPluginManager.BetterBotsHumanFF = true;
        ConfigurationPluginManager.BetterBotsOpenContainers = true;
        ConfigurationPluginManager.BetterBotsTeleport = true;
        ConfigurationPluginManager.SkipStealthAlarm = false;
        PlayerBotManagerExtended.HasLoudStateEnter = false;

        StartLog = Host.CaptureLog(() =>
        {
            new GameObject("Game").AddComponent<StartMainGame>();
            Engine.Step();
        });

        Hall = Node(new Vector3(0f, 0f, 0f), new LG_Area());
        Corridor = Node(new Vector3(20f, 0f, 0f), Hall.m_area);
        Far = Node(new Vector3(40f, 0f, 0f), Hall.m_area);
        Hall.Link(Corridor);
        Corridor.Link(Far);
    }

    public string StartLog { get; }

    public static AIG_CourseNode Node(Vector3 center, LG_Area area) => new(new Bounds(center, new Vector3(20f, 6f, 20f)), area);

    public PlayerAgent Human(float x = 0f, float z = 0f) => Agent("Human", false, new Vector3(x, 0f, z));

    /// <summary>
    /// A bot in the hall (or the given node) following the leader, set up as the game does.
    /// </summary>
    public PlayerAgent Bot(float x, float z, PlayerAgent leader = null, AIG_CourseNode node = null)
    {
        return Agent("Bot", true, new Vector3(x, 0f, z), node, leader);
    }

    public PlayerAgent Agent(string name, bool isBot, Vector3 position, AIG_CourseNode node = null, PlayerAgent leader = null)
    {
        PlayerAgent agent = PlayerManager.SpawnPlayer(name, isBot, position, node ?? Hall);
        if (isBot)
        {
            agent.GetComponent<PlayerAIBot>().SyncValues.Leader = leader;
        }
        agent.Setup();
        return agent;
    }

    public EnemyAgent Enemy(float x, float z, AIG_CourseNode node = null) => EnemyAllocator.SpawnEnemy(new Vector3(x, 0f, z), node ?? Hall);

    public static BotRecorder Recorder(PlayerAgent bot) => bot.GetComponent<BotRecorder>();

    public static PlayerAIBot AI(PlayerAgent bot) => bot.GetComponent<PlayerAIBot>();

    public static RootPlayerBotAction Root(PlayerAgent bot) => AI(bot).m_rootAction.ActionBase.TryCast<RootPlayerBotAction>();

    public static T Give<T>(PlayerAgent agent, InventorySlot slot, uint id = 20) where T : Item
    {
        T item = Item.Spawn<T>(typeof(T).Name, id, slot, agent.Position);
        PlayerBackpackManager.GiveItem(agent, slot, item);
        return item;
    }

    /// <summary>
    /// An item lying inside the container's box.
    /// </summary>
    public static Item Loot(LG_WeakResourceContainer container, uint id, InventorySlot slot = InventorySlot.ResourcePack)
    {
        return Item.Spawn<Item>("Item " + id, id, slot, container.transform.position + new Vector3(0f, 0.5f, 0f));
    }

    /// <summary>
    /// A wall box on the default layer.
    /// </summary>
    public static GameObject Wall(Vector3 center, Vector3 size)
    {
        var wall = new GameObject("Wall");
        wall.transform.position = center;
        wall.AddComponent<BoxCollider>().size = size;
        return wall;
    }

    public static void Frames(int count = 1) => Engine.Run(count * 0.05f);
}
