// Stand-in for the game's agents: players and bots, enemies, their damage bases and the network
// layer's player records, as plain data on GameObjects. What the game would decide (who is master,
// an enemy's mode, a locomotion state) is a field that the level or a test sets.
using System.Linq;
using System.Runtime.CompilerServices;
using AIGraph;
using Agents;
using ChainedPuzzles;
using Enemies;
using Gear;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;

namespace SNetwork
{
    public static class SNet
    {
        /// <summary>
        /// This stub fixes IsMaster to true, so bot frames always run as they would on the host. In
        /// the game it reflects whether the local player is the session master.
        /// </summary>
        public static bool IsMaster = true;
    }

    public class SNet_Player : Il2CppSystem.Object
    {
        public bool IsBot;
        public string NickName;
        public Color PlayerColor = Color.white;
    }
}

namespace Agents
{
    public enum AgentMode
    {
        Off,
        Hibernate,
        Agressive
    }

    public enum AgentModifier
    {
        None,
        ResistDamage,
        ResistBleeding,
        MeleeDamage
    }

    public class Agent : MonoBehaviour
    {
        public AIG_CourseNode CourseNode;
        public float EyeHeight = 1.6f;

        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        public Vector3 EyePosition => Position + Vector3.up * EyeHeight;
        public virtual bool Alive => true;
    }

    public static class AgentModifierManager
    {
        /// <summary>
        /// The value with the agent's modifier applied; agents of the stand-in carry none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float ApplyModifier(Agent agent, AgentModifier modifier, float value) => value;
    }
}

namespace Player
{
    public class PlayerData
    {
        public float health = 100f;
    }

    public struct pPlayerLocomotionData
    {
        public PlayerLocomotion.PLOC_State State;
    }

    public class PlayerSync
    {
        public pPlayerLocomotionData m_locomotionData;
    }

    public class PlayerLocomotion
    {
        public enum PLOC_State
        {
            Stand,
            Crouch,
            Run,
            Ladder,
            Downed,
            Dead,
            CleanupDead,
            Stagger
        }

        public PLOC_State m_currentStateEnum;
    }

    /// <summary>
    /// The body animator: the state playing on each layer.
    /// </summary>
    public class PlayerAnimatorBody
    {
        public readonly string[] m_playingStates = new string[4];

        public bool isPlaying(int layer, string stateName) => m_playingStates[layer] == stateName;
    }

    public class PlayerInventory
    {
        public ItemEquippable WieldedItem;
    }

    public class Interact_Revive
    {
        public float InteractionTimerRel;
    }

    public class PlayerSyncIK
    {
        public bool m_aimIsBlending;
    }

    public struct pPlayerLocationData
    {
        public Vector3 lookDir;
        public pCourseNode courseNode;
        public int plocStateReferenceID;
        public Vector3 goodPosition;
        public PlayerLocomotion.PLOC_State plocState;
    }

    public class PlayerAgent : Agent
    {
        public SNet_Player Owner;
        public int CharacterID;
        public int PlayerSlotIndex;
        public PlayerData PlayerData = new PlayerData();
        public Dam_PlayerDamageBase Damage;
        public PlayerSync Sync = new PlayerSync();
        public PlayerLocomotion Locomotion = new PlayerLocomotion();
        public PlayerAnimatorBody AnimatorBody = new PlayerAnimatorBody();
        public PlayerInventory Inventory = new PlayerInventory();
        public Interact_Revive ReviveInteraction = new Interact_Revive();
        public PlayerSyncIK SyncIK = new PlayerSyncIK();
        public Dimension Dimension;
        public Vector3 TargetLookDir = Vector3.forward;

        /// <summary>
        /// The warp sound event the last warp played (0 for none).
        /// </summary>
        public uint m_lastWarpSoundEvent;

        public string PlayerName => Owner.NickName;
        public override bool Alive => Damage.Health > 0f;
        public bool IsInBioscan => FindObjectsOfType<CP_Bioscan_Core>().Any(c => c.m_playerAgents.Contains(this));

        private void Awake()
        {
            Damage = new Dam_PlayerDamageBase { m_baseAgent = this, Health = PlayerData.health, HealthMax = PlayerData.health };
        }

        /// <summary>
        /// Joins the agent to the level's players.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup()
        {
            if (!PlayerManager.PlayerAgentsInLevel.Contains(this))
            {
                PlayerManager.PlayerAgentsInLevel.Add(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WarpTo(Vector3 position, Quaternion rotation, pPlayerLocationData pPlayerLocationData)
        {
            transform.position = position;
            transform.rotation = rotation;
            TargetLookDir = pPlayerLocationData.lookDir;
            if (pPlayerLocationData.courseNode.courseNodeIDPlusOne != 0)
            {
                CourseNode = AIG_CourseNode.s_nodes[pPlayerLocationData.courseNode.courseNodeIDPlusOne - 1];
            }
            m_lastWarpSoundEvent = Dimension?.DimensionData?.SoundEventOnWarpTo ?? 0;
        }
    }
}

namespace Enemies
{
    public class EnemyAI : Il2CppSystem.Object
    {
        public AgentMode Mode = AgentMode.Agressive;

        public bool IsHibernating(out bool isRD, out bool isRI)
        {
            isRD = isRI = Mode == AgentMode.Hibernate;
            return isRD;
        }
    }

    public class EnemyDetectionDataBlock
    {
        public float movementDetectionDistance = 10f;
    }

    public class EnemyBalancingDataBlock
    {
        public float MeleeAttackDamage = 10f;
    }

    public class EnemyAgent : Agent
    {
        public EnemyAI AI = new EnemyAI();
        public Dam_EnemyDamageBase Damage;
        public Dam_EnemyDamageLimb m_headLimb;
        public GameObject ModelRef;
        public EnemyDetectionDataBlock EnemyDetectionData = new EnemyDetectionDataBlock();
        public EnemyBalancingDataBlock EnemyBalancingData = new EnemyBalancingDataBlock();

        public Vector3 ListenerPosition => EyePosition;
        public override bool Alive => Damage.Health > 0f;
    }

    public static class EnemyAllocator
    {
        /// <summary>
        /// An enemy with a body and a head limb, each a box on the damageable layer.
        /// </summary>
        public static EnemyAgent SpawnEnemy(Vector3 position, AIG_CourseNode courseNode, AgentMode mode = AgentMode.Agressive)
        {
            var gameObject = new GameObject("Enemy");
            gameObject.transform.position = position;
            EnemyAgent enemy = gameObject.AddComponent<EnemyAgent>();
            enemy.CourseNode = courseNode;
            enemy.AI.Mode = mode;
            enemy.ModelRef = gameObject;
            enemy.Damage = new Dam_EnemyDamageBase { m_baseAgent = enemy, Health = 20f, HealthMax = 20f };
            enemy.m_headLimb = AddLimb(enemy, eLimbDamageType.Normal, new Vector3(0f, 1.7f, 0f), 0.3f);
            enemy.Damage.DamageLimbs = new[] { AddLimb(enemy, eLimbDamageType.Normal, new Vector3(0f, 0.8f, 0f), 0.8f), enemy.m_headLimb };
            return enemy;
        }

        public static Dam_EnemyDamageLimb AddLimb(EnemyAgent enemy, eLimbDamageType type, Vector3 localPosition, float size)
        {
            var gameObject = new GameObject("Limb") { layer = LayerManager.LayerOf("EnemyDamagable") };
            gameObject.transform.parent = enemy.transform;
            gameObject.transform.localPosition = localPosition;
            gameObject.AddComponent<BoxCollider>().size = Vector3.one * size;
            Dam_EnemyDamageLimb limb = gameObject.AddComponent<Dam_EnemyDamageLimb>();
            limb.m_type = type;
            return limb;
        }
    }
}

public enum eLimbDamageType
{
    Normal,
    Weakspot,
    Armor
}

public class Dam_SyncedDamageBase : Il2CppSystem.Object
{
    public Agent m_baseAgent;
    public float Health;
    public float HealthMax;

    public Agent GetBaseAgent() => m_baseAgent;

    public float GetHealthRel() => Health / HealthMax;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletDamage(float dam, Agent sourceAgent)
    {
        Health = Mathf.Max(Health - dam, 0f);
    }
}

public class Dam_PlayerDamageBase : Dam_SyncedDamageBase
{
}

public class Dam_EnemyDamageBase : Dam_SyncedDamageBase
{
    public Il2CppArrayBase<Dam_EnemyDamageLimb> DamageLimbs;
    public bool IsImortal;
}

public class Dam_EnemyDamageLimb : MonoBehaviour
{
    public eLimbDamageType m_type;
    public bool IsDestroyed;
}
