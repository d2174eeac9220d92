// Stand-in for the game's level and managers: course nodes and their graph, the floor with its
// dimensions, weak containers, locks and doors, chained puzzles with bioscans and scanners, layers,
// pings, the mastermind's waves, drama and game state, the players in the level and the start-up
// objects. Level building is kept plain: the Build and Spawn methods here are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AIGraph;
using ChainedPuzzles;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;

namespace AIGraph
{
    /// <summary>
    /// Keeps a small in-memory level in static fields that the rest of the program reads. Each
    /// course node adds itself to a shared list and takes its position in that list as its ID, and
    /// node lookups and reach searches run over that list and the nodes' two-way links. The Build
    /// and Spawn helpers create game objects for containers, bioscans and players, and some of them
    /// are recorded in node metadata or in the puzzle manager's list. GameSession.Reset clears the
    /// scene and those lists and swaps in fresh managers, so anything built before a reset drops
    /// out of these lookups.
    /// </summary>
    public struct pCourseNode
    {
        public byte courseNodeIDPlusOne;
    }

    public class AIG_CourseNodeMetaData
    {
        public Il2CppSystem.Collections.Generic.List<LG_ResourceContainer_Storage> StorageContainers = new Il2CppSystem.Collections.Generic.List<LG_ResourceContainer_Storage>();
    }

    public class AIG_CourseNode : Il2CppSystem.Object
    {
        internal static readonly List<AIG_CourseNode> s_nodes = new List<AIG_CourseNode>();

        public int NodeID;
        public int DimensionIndex;
        public LG_Area m_area;
        public Bounds m_bounds;
        public AIG_CourseNodeMetaData MetaData = new AIG_CourseNodeMetaData();
        public readonly List<AIG_CourseNode> m_linkedNodes = new List<AIG_CourseNode>();

        /// <summary>
        /// A node covering the box, in an area, registered with the level.
        /// </summary>
        public AIG_CourseNode(Bounds bounds, LG_Area area, int dimensionIndex = 0)
        {
            NodeID = s_nodes.Count;
            m_bounds = bounds;
            m_area = area;
            DimensionIndex = dimensionIndex;
            s_nodes.Add(this);
        }

        public void Link(AIG_CourseNode other)
        {
            m_linkedNodes.Add(other);
            other.m_linkedNodes.Add(this);
        }

        public static bool TryGetCourseNode(int dimensionIndex, Vector3 position, float searchDistance, out AIG_CourseNode courseNode)
        {
            courseNode = s_nodes.FirstOrDefault(n => n.DimensionIndex == dimensionIndex
                && new Bounds(n.m_bounds.center, n.m_bounds.size + Vector3.one * (2f * searchDistance)).Contains(position));
            return courseNode != null;
        }
    }

    public static class AIG_CourseGraph
    {
        /// <summary>
        /// Enemies whose node lies within the given number of links of the source node.
        /// </summary>
        public static Il2CppSystem.Collections.Generic.List<Enemies.EnemyAgent> GetReachableEnemiesInNodes(AIG_CourseNode sourceNode, int maxSteps)
        {
            var reached = new HashSet<AIG_CourseNode> { sourceNode };
            IEnumerable<AIG_CourseNode> frontier = reached.ToArray();
            for (int step = 0; step < maxSteps; step++)
            {
                frontier = frontier.SelectMany(n => n.m_linkedNodes).Where(reached.Add).ToArray();
            }

            var enemies = new Il2CppSystem.Collections.Generic.List<Enemies.EnemyAgent>();
            enemies.AddRange(UnityEngine.Object.FindObjectsOfType<Enemies.EnemyAgent>().Where(e => reached.Contains(e.CourseNode)));
            return enemies;
        }
    }
}

namespace LevelGeneration
{
    public static class LG_Factory
    {
        public static Il2CppSystem.Action OnFactoryBuildDone;

        /// <summary>
        /// The level is built: raises OnFactoryBuildDone.
        /// </summary>
        public static void FactoryDone()
        {
            OnFactoryBuildDone?.Invoke();
        }
    }

    public class LG_Area : Il2CppSystem.Object
    {
    }

    public class Dimension : Il2CppSystem.Object
    {
        public int DimensionIndex;
        public DimensionData DimensionData = new DimensionData { SoundEventOnWarpTo = 1 };
    }

    public class LG_Floor : Il2CppSystem.Object
    {
        public Il2CppSystem.Collections.Generic.List<Dimension> m_dimensions = new Il2CppSystem.Collections.Generic.List<Dimension> { new Dimension() };
    }

    public static class Builder
    {
        public static LG_Floor CurrentFloor = new LG_Floor();
    }

    public enum eWeakLockType
    {
        None,
        Melee,
        Waterdrop
    }

    public class LG_WeakLock
    {
        public eWeakLockType m_lockType;
        public bool m_isUnlocked;
    }

    public class LG_ResourceContainer_Core
    {
        public bool Status;
    }

    public class LG_ResourceContainer_Storage : MonoBehaviour
    {
        public LG_ResourceContainer_Core m_core = new LG_ResourceContainer_Core();

        /// <summary>
        /// A weak container in the node: its inner box on the interaction layer, closed or open,
        /// with a lock of the given type.
        /// </summary>
        public static LG_WeakResourceContainer Build(Vector3 position, AIG_CourseNode courseNode, eWeakLockType lockType, bool open)
        {
            var gameObject = new GameObject("Container");
            gameObject.transform.position = position;
            var inside = new GameObject("Inside") { layer = LayerManager.LayerOf("Interaction") };
            inside.transform.parent = gameObject.transform;
            inside.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            inside.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
            courseNode.MetaData.StorageContainers.Add(gameObject.AddComponent<LG_ResourceContainer_Storage>());
            LG_WeakResourceContainer container = gameObject.AddComponent<LG_WeakResourceContainer>();
            container.m_weakLock = new LG_WeakLock { m_lockType = lockType };
            container.m_isOpen = open;
            return container;
        }
    }

    public class LG_WeakResourceContainer : MonoBehaviour
    {
        public LG_WeakLock m_weakLock;
        public bool m_isOpen;

        public bool ISOpen => m_isOpen;

        public bool IsLocked() => m_weakLock != null && m_weakLock.m_lockType != eWeakLockType.None && !m_weakLock.m_isUnlocked;

        public void OnWeakLockUnlocked(bool open)
        {
            if (m_weakLock != null)
            {
                m_weakLock.m_isUnlocked = true;
            }
            m_isOpen |= open;
        }
    }

    public class LG_WeakDoor : MonoBehaviour
    {
    }

    public class LG_BulkheadDoorController_Core : MonoBehaviour
    {
        public Il2CppSystem.Collections.Generic.Dictionary<int, ChainedPuzzleInstance> m_bulkheadScans = new Il2CppSystem.Collections.Generic.Dictionary<int, ChainedPuzzleInstance>();
    }
}

namespace ChainedPuzzles
{
    public enum PlayerRequirement
    {
        None,
        All,
        ExactlyOnePlayer
    }

    public abstract class iChainedPuzzleCore : MonoBehaviour
    {
        public virtual bool IsExitPuzzle => false;

        public abstract bool IsFinished();
    }

    public struct pBioscanState
    {
        public float progress;
    }

    public class CP_PlayerScanner : MonoBehaviour
    {
        public float[] m_scanSpeeds = new float[4];
        public PlayerRequirement ScanPlayersRequired;
        public bool IsExitScan;
        public float Radius = 3f;

        /// <summary>
        /// More players scan faster when the speed for their number beats the speed for one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanGoFaster(int nrOccupiers)
        {
            return nrOccupiers > 1 && nrOccupiers <= m_scanSpeeds.Length && m_scanSpeeds[nrOccupiers - 1] > m_scanSpeeds[0];
        }
    }

    public class CP_Bioscan_Core : iChainedPuzzleCore
    {
        public bool m_hasAlarm;
        public pBioscanState State;
        public bool IsMovable;
        public Vector3 m_position;
        public GameObject m_graphicsComp;
        public AIG_CourseNode m_courseNode;
        public Il2CppSystem.Collections.Generic.List<PlayerAgent> m_playerAgents = new Il2CppSystem.Collections.Generic.List<PlayerAgent>();

        public AIG_CourseNode CourseNode => m_courseNode;
        public Il2CppSystem.Collections.Generic.List<PlayerAgent> PlayersOnScan => m_playerAgents;
        public CP_PlayerScanner PlayerScanner => GetComponent<CP_PlayerScanner>();
        public override bool IsExitPuzzle => PlayerScanner.IsExitScan;

        public override bool IsFinished() => State.progress >= 1f;

        /// <summary>
        /// A bioscan with its scanner and graphics at the position.
        /// </summary>
        public static CP_Bioscan_Core Build(Vector3 position, AIG_CourseNode courseNode, PlayerRequirement required, params float[] scanSpeeds)
        {
            var gameObject = new GameObject("Bioscan");
            gameObject.transform.position = position;
            CP_PlayerScanner scanner = gameObject.AddComponent<CP_PlayerScanner>();
            scanner.ScanPlayersRequired = required;
            scanner.m_scanSpeeds = scanSpeeds.Length == 4 ? scanSpeeds : new float[4];
            CP_Bioscan_Core core = gameObject.AddComponent<CP_Bioscan_Core>();
            core.m_position = position;
            core.m_courseNode = courseNode;
            core.m_graphicsComp = gameObject;
            return core;
        }

        /// <summary>
        /// The live players standing within the scanner's radius are on the scan.
        /// </summary>
        private void Update()
        {
            m_playerAgents.Clear();
            m_playerAgents.AddRange(PlayerManager.PlayerAgentsInLevel.Where(p => p.Alive && Vector3.Distance(p.Position, m_position) < PlayerScanner.Radius));
        }
    }

    public class CP_Cluster_Core : iChainedPuzzleCore
    {
        public Il2CppSystem.Collections.Generic.List<iChainedPuzzleCore> m_childCores = new Il2CppSystem.Collections.Generic.List<iChainedPuzzleCore>();

        public override bool IsFinished() => m_childCores.TrueForAll(c => c.IsFinished());
    }

    public class ChainedPuzzleInstance
    {
        public bool IsActive;
        public Transform m_parent;
        public Il2CppSystem.Collections.Generic.List<iChainedPuzzleCore> m_chainedPuzzleCores = new Il2CppSystem.Collections.Generic.List<iChainedPuzzleCore>();
    }

    public class ChainedPuzzleManager
    {
        public static ChainedPuzzleManager Current = new ChainedPuzzleManager();

        public Il2CppSystem.Collections.Generic.List<ChainedPuzzleInstance> m_instances = new Il2CppSystem.Collections.Generic.List<ChainedPuzzleInstance>();

        /// <summary>
        /// An active puzzle of the given cores under a parent of the given name.
        /// </summary>
        public static ChainedPuzzleInstance CreatePuzzle(string parentName, params iChainedPuzzleCore[] cores)
        {
            var instance = new ChainedPuzzleInstance { IsActive = true, m_parent = new GameObject(parentName).transform };
            instance.m_chainedPuzzleCores.AddRange(cores);
            Current.m_instances.Add(instance);
            return instance;
        }
    }
}

namespace Player
{
    public class PlayerManager
    {
        public static PlayerManager Current = new PlayerManager();
        public static Il2CppSystem.Collections.Generic.List<PlayerAgent> PlayerAgentsInLevel = new Il2CppSystem.Collections.Generic.List<PlayerAgent>();

        public readonly List<ObjectReservation> m_objectReservations = new List<ObjectReservation>();
        public readonly List<PositionReservation> m_positionReservations = new List<PositionReservation>();

        /// <summary>
        /// Reserved by another character; a character's own reservation does not count.
        /// </summary>
        public bool IsObjectReserved(ObjectReservation reservation)
        {
            return m_objectReservations.Exists(r => r.Object == reservation.Object && r.CharacterID != reservation.CharacterID);
        }

        public bool IsPositionReserved(PositionReservation reservation)
        {
            return m_positionReservations.Exists(r => Vector3.Distance(r.Position, reservation.Position) < 0.5f && r.CharacterID != reservation.CharacterID);
        }

        public static PlayerAgent GetLocalPlayerAgent() => PlayerAgentsInLevel.Find(p => !p.Owner.IsBot);

        /// <summary>
        /// A player's agent with its collider and backpack; a bot also gets its PlayerAIBot with
        /// the root action. Setup is left to the caller, as the game calls it.
        /// </summary>
        public static PlayerAgent SpawnPlayer(string nickName, bool isBot, Vector3 position, AIG_CourseNode courseNode)
        {
            var gameObject = new GameObject(nickName) { layer = LayerManager.LayerOf("PlayerSynced") };
            gameObject.transform.position = position;
            BoxCollider body = gameObject.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.6f, 1.8f, 0.6f);
            PlayerAgent agent = gameObject.AddComponent<PlayerAgent>();
            agent.Owner = new SNet_Player { IsBot = isBot, NickName = nickName };
            agent.CharacterID = agent.PlayerSlotIndex = ++s_lastSlot;
            agent.CourseNode = courseNode;
            agent.Dimension = Builder.CurrentFloor.m_dimensions[0];
            PlayerBackpackManager.GetBackpack(agent.Owner);
            if (isBot)
            {
                gameObject.AddComponent<PlayerAIBot>().Setup(agent);
            }
            return agent;
        }

        private static int s_lastSlot;
    }
}

public class DimensionData
{
    public uint SoundEventOnWarpTo;
}

/// <summary>
/// Layer names and the masks built from them.
/// </summary>
public class LayerManager
{
    private static readonly string[] s_layerNames = { "Default", "Default_NoGraph", "Default_BlockGraph", "EnemyDamagable", "ProjectileBlocker", "Dynamic", "PlayerSynced", "Interaction" };

    public static LayerManager Current = new LayerManager();

    public static readonly int MASK_DEFAULT = Mask("Default");
    public static readonly int MASK_WORLD = Mask("Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker", "Dynamic");
    public static readonly int MASK_BULLETWEAPON_RAY = MASK_WORLD | Mask("EnemyDamagable", "PlayerSynced");
    public static readonly int MASK_PING_TARGET = Mask("Interaction", "EnemyDamagable");
    public static readonly int MASK_APPLY_CARRY_ITEM = Mask("Interaction");
    public static readonly int MASK_ENEMY_PROJECTILE_EXPLOSION_TARGETS = Mask("PlayerSynced");

    public static int LayerOf(string layerName) => Array.IndexOf(s_layerNames, layerName);

    public int GetMask(string[] layerNames) => Mask(layerNames);

    private static int Mask(params string[] layerNames) => layerNames.Where(n => LayerOf(n) >= 0).Aggregate(0, (mask, n) => mask | 1 << LayerOf(n));
}

public class SyncedNavMarkerWrapper : MonoBehaviour
{
    public int m_playerIndex;
    public bool m_isVisible;

    public bool NavMarkerIsVisible() => m_isVisible;

    /// <summary>
    /// The player's ping, shown at the position.
    /// </summary>
    public void Place(int playerIndex, Vector3 position)
    {
        m_playerIndex = playerIndex;
        transform.position = position;
        m_isVisible = true;
    }
}

public class GuiManager
{
    public static GuiManager Current = new GuiManager();

    public SyncedNavMarkerWrapper[] m_playerPings = Enumerable.Range(0, 4).Select(i => new GameObject("Ping").AddComponent<SyncedNavMarkerWrapper>()).ToArray();
}

public enum eMastermindEventType
{
    ActiveEnemyWave,
    Other
}

public class MastermindEvent : Il2CppSystem.Object
{
    public eMastermindEventType EventType;
}

public class SurvivalWaveSettings
{
    public float m_populationPointsTotal;
}

public class SurvivalWave : MastermindEvent
{
    public SurvivalWaveSettings m_settings = new SurvivalWaveSettings();
}

public class Mastermind
{
    public static Mastermind Current = new Mastermind();

    public Il2CppSystem.Collections.Generic.List<MastermindEvent> m_events = new Il2CppSystem.Collections.Generic.List<MastermindEvent>();
}

public enum DRAMA_State
{
    Exploration,
    Sneaking,
    Encounter,
    SmallCombat,
    Combat,
    Survival,
    IntentionalCombat
}

public static class DramaManager
{
    public static DRAMA_State CurrentStateEnum;
    public static bool GoToCombat;
    public static bool GoToEncounter;

    public static void ChangeState(DRAMA_State newState)
    {
        CurrentStateEnum = newState;
        CheckLoudTransition(newState);
    }

    /// <summary>
    /// The game's music and alert cues for a loud state are not rebuilt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CheckLoudTransition(DRAMA_State newState)
    {
    }
}

public enum eGameStateName
{
    Lobby,
    InLevel
}

public static class GameStateManager
{
    public static eGameStateName CurrentStateName = eGameStateName.InLevel;
}

public static class CoroutineManager
{
    public static void StartCoroutine(Il2CppSystem.Collections.IEnumerator routine)
    {
        Engine.StartCoroutine(routine);
    }
}

public class StartMainGame : MonoBehaviour
{
    /// <summary>
    /// The game's own boot is not rebuilt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

/// <summary>
/// The stand-in's own reset between sessions: an empty scene and fresh level managers.
/// </summary>
public static class GameSession
{
    public static void Reset()
    {
        Engine.Reset();
        AIG_CourseNode.s_nodes.Clear();
        PlayerBackpackManager.s_backpacks.Clear();
        PlayerManager.PlayerAgentsInLevel = new Il2CppSystem.Collections.Generic.List<PlayerAgent>();
        PlayerManager.Current = new PlayerManager();
        ChainedPuzzleManager.Current = new ChainedPuzzleManager();
        Builder.CurrentFloor = new LG_Floor();
        GuiManager.Current = new GuiManager();
        Mastermind.Current = new Mastermind();
        DramaManager.CurrentStateEnum = DRAMA_State.Exploration;
        DramaManager.GoToCombat = DramaManager.GoToEncounter = false;
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        SNet.IsMaster = true;
    }
}
