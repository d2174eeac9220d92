// The host's part around BetterBots: the loader loads the plug-in, then the game starts, builds a
// small level with a human leader and two bots, and runs about ten seconds of frames.
using AIGraph;
using BepInEx;
using ChainedPuzzles;
using Enemies;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;

// The loader
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
// Load runs after Paths.ConfigPath is set above, so the config path printed below lies in the
// program's own BepInEx/config folder.
new BetterBots.BetterBots().Load();

// The game starts; StartMainGame.Start runs in the first frame.
new GameObject("Game").AddComponent<StartMainGame>();
Engine.Step();
Console.WriteLine("Config file: " + Path.Combine(Paths.ConfigPath, "BetterBots.cfg"));

// The level: a hall, a corridor and a storage room in another area, linked in a row.
var hall = new AIG_CourseNode(new Bounds(new Vector3(0f, 0f, 0f), new Vector3(20f, 6f, 20f)), new LG_Area());
// The corridor shares the hall's m_area, so the hall and corridor form one area and only the
// storage room lies in another. The node centres sit 20 apart on x.
var corridor = new AIG_CourseNode(new Bounds(new Vector3(20f, 0f, 0f), new Vector3(20f, 6f, 20f)), hall.m_area);
var storage = new AIG_CourseNode(new Bounds(new Vector3(40f, 0f, 0f), new Vector3(20f, 6f, 20f)), new LG_Area());
// Linking the hall to the corridor and the corridor to storage makes a chain, so the hall and
// storage have no direct link.
hall.Link(corridor);
corridor.Link(storage);

PlayerAgent human = PlayerManager.SpawnPlayer("Human", false, new Vector3(0f, 0f, 0f), hall);
// Bot A starts about 2.2 from the human at the origin, and Bot B starts 40 away in the storage
// node.
PlayerAgent[] bots = { PlayerManager.SpawnPlayer("Bot A", true, new Vector3(2f, 0f, 1f), hall), PlayerManager.SpawnPlayer("Bot B", true, new Vector3(40f, 0f, 0f), storage) };
foreach (PlayerAgent bot in bots)
{
    // The root action reads this leader each bot frame to request its follow action.
    bot.GetComponent<PlayerAIBot>().SyncValues.Leader = human;
    var rifle = Item.Spawn<BulletWeaponSynced>("Rifle", 20, InventorySlot.GearStandard, bot.Position);
    // Filled to ClipSize so that each bot starts with a full clip.
    rifle.m_clip = rifle.ClipSize;
    PlayerBackpackManager.GiveItem(bot, InventorySlot.GearStandard, rifle);
    bot.Inventory.WieldedItem = rifle;
}
foreach (PlayerAgent agent in new[] { human }.Concat(bots))
{
    // Setup comes after the leader and gear are set. It adds each agent once to
    // PlayerAgentsInLevel, the list the root action scans for downed or hurt teammates.
    agent.Setup();
}

EnemyAllocator.SpawnEnemy(new Vector3(18f, 0f, 2f), corridor);
EnemyAllocator.SpawnEnemy(new Vector3(24f, 0f, -3f), corridor);
// The two corridor enemies lie between the hall and storage at x 18 and 24, and the third waits in
// storage in Hibernate mode.
EnemyAllocator.SpawnEnemy(new Vector3(44f, 0f, 4f), storage, Agents.AgentMode.Hibernate);

LG_WeakResourceContainer lootBox = LG_ResourceContainer_Storage.Build(new Vector3(8f, 0f, 8f), hall, eWeakLockType.None, open: true);
Item.Spawn<Item>("Ammo pack", GameData.GD.Item.AmmoPackWeapon, InventorySlot.ResourcePack, lootBox.transform.position + new Vector3(0f, 0.5f, 0f));
LG_WeakResourceContainer lockedBox = LG_ResourceContainer_Storage.Build(new Vector3(-6f, 0f, 6f), hall, eWeakLockType.Melee, open: false);
// The locked box gets the human's ping at its position, while the open box holds the ammo pack
// placed 0.5 above it.
GuiManager.Current.m_playerPings[0].Place(human.PlayerSlotIndex, lockedBox.transform.position);

ChainedPuzzleManager.CreatePuzzle("Bioscan puzzle", CP_Bioscan_Core.Build(human.Position, hall, PlayerRequirement.All));
LG_Factory.FactoryDone();

// About ten seconds of frames, noting the actions each bot runs and where it warps.
var started = bots.ToDictionary(b => b, b => new List<string>());
for (int frame = 0; frame < 200; frame++)
{
    Vector3[] before = bots.Select(b => b.Position).ToArray();
    Engine.Step();
    foreach (PlayerAgent bot in bots)
    {
        // A move of more than 3 units in one frame is logged as a warp. Array.IndexOf finds the
        // bot's slot in before.
        if (Vector3.Distance(before[Array.IndexOf(bots, bot)], bot.Position) > 3f)
        {
            started[bot].Add($"warp from {before[Array.IndexOf(bots, bot)]} to {bot.Position} at {Time.time:F2} s");
        }
        // Type names lose their PlayerBotAction prefix, so PlayerBotActionFollow becomes Follow.
        // Except drops names already listed and repeats within the frame, so each name appears
        // once, in first-seen order.
        started[bot].AddRange(bot.GetComponent<PlayerAIBot>().Actions.Select(a => a.GetIl2CppType().Name.Replace("PlayerBotAction", "")).Except(started[bot]));
    }
}

Console.WriteLine();
Console.WriteLine($"After {Time.time:F0} s:");
foreach (PlayerAgent bot in bots)
{
    var root = bot.GetComponent<PlayerAIBot>().m_rootAction.ActionBase.TryCast<RootPlayerBotAction>();
    var brain = bot.GetComponent<BetterBots.Components.BotRecorder>().Brain;
    Console.WriteLine($"{bot.PlayerName} stands at {bot.Position}, {Vector3.Distance(bot.Position, human.Position):F1} from its leader; sees {brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemies} enemies");
    Console.WriteLine($"  actions started: {string.Join(", ", started[bot])}");
    // Each report runs only for a descriptor that is not terminated, meaning it is still queued or
    // executing when the frames end.
    if (!root.m_collectItemAction.IsTerminated())
    {
        Console.WriteLine($"  collecting: {root.m_collectItemAction.TargetItem.PublicName} from the container at {root.m_collectItemAction.TargetContainer.transform.position}");
    }
    if (!root.m_unlockAction.IsTerminated())
    {
        Console.WriteLine($"  unlocking: the {root.m_unlockAction.Lock.m_lockType} lock of the container at {root.m_unlockAction.TargetPosition} ({root.m_unlockAction.Method})");
    }
    if (!root.m_useBioscanAction.IsTerminated())
    {
        Console.WriteLine($"  on the bioscan at {root.m_useBioscanAction.Bioscan.m_position}");
    }
}
