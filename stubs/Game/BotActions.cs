// Stand-in for the game's bot AI: PlayerAIBot with its queued and running actions, the action
// descriptors, and the root action that proposes revive, supply sharing and item collection each
// bot frame and requests the best one. Nothing of the game's own decision making is rebuilt: an
// action runs until it is stopped, and the states a test needs are fields.
using System;
using System.Runtime.CompilerServices;
using Agents;
using ChainedPuzzles;
using Gear;
using LevelGeneration;
using SNetwork;
using UnityEngine;
using UnityEngine.AI;

namespace Player
{
    public class PlayerBotActionBase : Il2CppSystem.Object
    {
        public PlayerAIBot m_bot;
        public PlayerAgent m_agent;
        public Descriptor m_descBase;

        public Descriptor DescBase => m_descBase;

        /// <summary>
        /// Called when the action is created for its descriptor.
        /// </summary>
        public virtual void Setup()
        {
        }

        /// <summary>
        /// Called each bot frame while the action executes.
        /// </summary>
        public virtual void Update()
        {
        }

        public class Descriptor : Il2CppSystem.Object
        {
            public enum StatusType
            {
                None,
                Queued,
                Executing,
                Successful,
                Failed,
                Stopped
            }

            public PlayerAIBot Bot;
            public StatusType Status;
            public float Prio;
            public int RequiredLayers;
            public PlayerBotActionBase ActionBase;

            public bool IsTerminated() => Status != StatusType.Queued && Status != StatusType.Executing;

            /// <summary>
            /// Builds the action that this descriptor's declaring class runs.
            /// </summary>
            internal PlayerBotActionBase CreateAction()
            {
                var action = (PlayerBotActionBase)Activator.CreateInstance(GetType().DeclaringType);
                action.m_bot = Bot;
                action.m_agent = Bot.Agent;
                action.m_descBase = this;
                action.Setup();
                return action;
            }
        }
    }

    public class PlayerBotSyncValues
    {
        public PlayerAgent Leader;
    }

    public class PlayerAIBot : MonoBehaviour
    {
        public PlayerAgent m_playerAgent;
        public PlayerBotActionBase.Descriptor m_rootAction;
        public Il2CppSystem.Collections.Generic.List<PlayerBotActionBase> m_actions = new Il2CppSystem.Collections.Generic.List<PlayerBotActionBase>();
        public Il2CppSystem.Collections.Generic.List<PlayerBotActionBase.Descriptor> m_queuedActions = new Il2CppSystem.Collections.Generic.List<PlayerBotActionBase.Descriptor>();
        public System.Collections.Generic.List<PlayerBotActionBase.Descriptor> m_forbiddenActions = new System.Collections.Generic.List<PlayerBotActionBase.Descriptor>();
        public PlayerBotSyncValues SyncValues = new PlayerBotSyncValues();
        public bool m_wantsCrouch;
        public bool m_hasTwitcherNearby;

        public PlayerAgent Agent => m_playerAgent;
        public Il2CppSystem.Collections.Generic.List<PlayerBotActionBase> Actions => m_actions;

        /// <summary>
        /// Binds the bot to its agent and starts its root action, which stays the first action.
        /// </summary>
        public void Setup(PlayerAgent agent)
        {
            m_playerAgent = agent;
            m_rootAction = new RootPlayerBotAction.Descriptor();
            RequestAction(m_rootAction);
        }

        public void StartAction(PlayerBotActionBase.Descriptor desc)
        {
            desc.Bot = this;
            desc.ActionBase = desc.CreateAction();
            desc.Status = PlayerBotActionBase.Descriptor.StatusType.Queued;
            if (!m_queuedActions.Contains(desc))
            {
                m_queuedActions.Add(desc);
            }
        }

        public void StartQueuedActions()
        {
            foreach (var desc in m_queuedActions.ToArray())
            {
                m_actions.RemoveAll(a => a.m_descBase == desc);
                m_actions.Add(desc.ActionBase);
                desc.Status = PlayerBotActionBase.Descriptor.StatusType.Executing;
            }
            m_queuedActions.Clear();
        }

        public void StopAction(PlayerBotActionBase.Descriptor desc)
        {
            desc.Status = PlayerBotActionBase.Descriptor.StatusType.Stopped;
            m_queuedActions.Remove(desc);
            m_actions.Remove(desc.ActionBase);
        }

        /// <summary>
        /// Starts the action at once unless it is forbidden.
        /// </summary>
        public bool RequestAction(PlayerBotActionBase.Descriptor desc)
        {
            if (IsActionForbidden(desc))
            {
                return false;
            }
            StartAction(desc);
            StartQueuedActions();
            return true;
        }

        public bool IsActionForbidden(PlayerBotActionBase.Descriptor desc) => m_forbiddenActions.Contains(desc);

        /// <summary>
        /// True rejects the position; the stand-in's bots have no position restrictions.
        /// </summary>
        public bool ApplyRestrictionsToRootPosition(ref Vector3 position, ref float prio) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WantsCrouch() => m_wantsCrouch;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasTwitcherNearby() => m_hasTwitcherNearby;

        /// <summary>
        /// The bot frame, on the master: queued actions start, running ones update.
        /// </summary>
        private void Update()
        {
            if (!SNet.IsMaster)
            {
                return;
            }

            StartQueuedActions();
            foreach (PlayerBotActionBase action in m_actions.ToArray())
            {
                if (action.m_descBase.Status == PlayerBotActionBase.Descriptor.StatusType.Executing)
                {
                    action.Update();
                }
            }
        }
    }

    public class ObjectReservation
    {
        public int CharacterID;
        public GameObject Object;
    }

    public class PositionReservation
    {
        public int CharacterID;
        public Vector3 Position;
    }

    public class RootPlayerBotAction : PlayerBotActionBase
    {
        public class PrioSettings
        {
            public float Revive = 50f;
            public float ShareResource = 30f;
            public float UseBioscan = 40f;
            public float CollectItem = 20f;
        }

        public static PrioSettings m_prioSettings = new PrioSettings();
        public static float s_collectItemSearchDistance = 15f;
        public static float s_collectItemStandDistance = 1f;
        public static ObjectReservation s_tempObjReservation = new ObjectReservation();
        public static PositionReservation s_tempPosReservation = new PositionReservation();

        public PlayerBotActionFollow.Descriptor m_followLeaderAction = new PlayerBotActionFollow.Descriptor();
        public PlayerBotActionRevive.Descriptor m_reviveAction = new PlayerBotActionRevive.Descriptor();
        public PlayerBotActionShareResourcePack.Descriptor m_shareResourceAction = new PlayerBotActionShareResourcePack.Descriptor();
        public PlayerBotActionCollectItem.Descriptor m_collectItemAction = new PlayerBotActionCollectItem.Descriptor();
        public PlayerBotActionUseBioscan.Descriptor m_useBioscanAction = new PlayerBotActionUseBioscan.Descriptor();
        public PlayerBotActionHighlight.Descriptor m_highlightAction = new PlayerBotActionHighlight.Descriptor();
        public PlayerBotActionUnlock.Descriptor m_unlockAction = new PlayerBotActionUnlock.Descriptor();
        public PlayerBotActionAttack.Descriptor m_attackAction = new PlayerBotActionAttack.Descriptor();
        public PlayerBotActionIdle.Descriptor m_idleAction = new PlayerBotActionIdle.Descriptor();
        public PlayerBotActionUseEnemyScanner.Descriptor m_useEnemyScannerAction = new PlayerBotActionUseEnemyScanner.Descriptor();
        public PlayerBotActionUseEnemyScanner.Descriptor m_tagEnemiesAction = new PlayerBotActionUseEnemyScanner.Descriptor();

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }

        public static bool CompareActionPrios(PlayerBotActionBase.Descriptor desc, PlayerBotActionBase.Descriptor bestDesc)
        {
            return bestDesc == null || desc.Prio > bestDesc.Prio;
        }

        /// <summary>
        /// Proposes revive, supply sharing and item collection, requests the best, and otherwise
        /// follows the leader.
        /// </summary>
        public override void Update()
        {
            PlayerBotActionBase.Descriptor bestAction = null;
            UpdateActionReviveTeammate(ref bestAction);
            UpdateActionShareResoursePack(ref bestAction);
            UpdateActionCollectItem(ref bestAction);
            if (bestAction != null && bestAction.IsTerminated())
            {
                m_bot.RequestAction(bestAction);
            }

            if (m_followLeaderAction.IsTerminated() && m_bot.SyncValues.Leader != null)
            {
                m_followLeaderAction.Client = m_bot.SyncValues.Leader;
                m_bot.RequestAction(m_followLeaderAction);
            }
        }

        /// <summary>
        /// A downed teammate is proposed for a revive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateActionReviveTeammate(ref PlayerBotActionBase.Descriptor bestAction)
        {
            if (!m_reviveAction.IsTerminated())
            {
                return;
            }

            foreach (PlayerAgent player in PlayerManager.PlayerAgentsInLevel)
            {
                if (player != m_agent && player.Sync.m_locomotionData.State == PlayerLocomotion.PLOC_State.Downed)
                {
                    m_reviveAction.Client = player;
                    m_reviveAction.Prio = m_prioSettings.Revive;
                    if (CompareActionPrios(m_reviveAction, bestAction))
                    {
                        bestAction = m_reviveAction;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// A bot carrying a resource pack proposes to give it to a teammate below half health.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateActionShareResoursePack(ref PlayerBotActionBase.Descriptor bestAction)
        {
            if (!m_shareResourceAction.IsTerminated() || !PlayerBackpackManager.GetBackpack(m_agent.Owner).HasBackpackItem(InventorySlot.ResourcePack))
            {
                return;
            }

            foreach (PlayerAgent player in PlayerManager.PlayerAgentsInLevel)
            {
                if (player != m_agent && player.Alive && player.Damage.GetHealthRel() < 0.5f)
                {
                    m_shareResourceAction.Receiver = player;
                    m_shareResourceAction.Prio = m_prioSettings.ShareResource;
                    if (CompareActionPrios(m_shareResourceAction, bestAction))
                    {
                        bestAction = m_shareResourceAction;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The game's own item search is not rebuilt; BetterBots replaces this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateActionCollectItem(ref PlayerBotActionBase.Descriptor bestAction)
        {
        }

        public void SafeStopAction(PlayerBotActionBase.Descriptor desc)
        {
            if (!desc.IsTerminated())
            {
                m_bot.StopAction(desc);
            }
        }

        public bool IsAnyHumanPlayerNear(Vector3 position, float distance = 7f)
        {
            foreach (PlayerAgent player in PlayerManager.PlayerAgentsInLevel)
            {
                if (!player.Owner.IsBot && player.Alive && Vector3.Distance(player.Position, position) < distance)
                {
                    return true;
                }
            }
            return false;
        }

        public bool SnapPositionToNav(Vector3 position, out Vector3 navPosition)
        {
            bool found = NavMesh.SamplePosition(position, out NavMeshHit hit, 1f, NavMesh.AllAreas);
            navPosition = hit.position;
            return found;
        }
    }

    public class PlayerBotActionIdle : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionFollow : PlayerBotActionBase
    {
        public enum State
        {
            Following
        }

        public State m_state;

        public Descriptor m_desc => (Descriptor)m_descBase;

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public PlayerAgent Client;
            public float MaxDistance = 10f;
            public float FormationPrio;
        }
    }

    public class PlayerBotActionRevive : PlayerBotActionBase
    {
        public enum State
        {
            Travel,
            Executing
        }

        public State m_state;
        public PlayerBotActionBase.Descriptor m_travelAction;
        public PlayerBotActionBase.Descriptor m_lookAction;

        public Descriptor m_desc => (Descriptor)m_descBase;

        /// <summary>
        /// A revive travels to its client while looking at it.
        /// </summary>
        public override void Setup()
        {
            m_travelAction = new PlayerBotActionBase.Descriptor();
            m_lookAction = new PlayerBotActionBase.Descriptor();
            m_bot.StartAction(m_travelAction);
            m_bot.StartAction(m_lookAction);
        }

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public PlayerAgent Client;
        }
    }

    public class PlayerBotActionShareResourcePack : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public PlayerAgent Receiver;
        }
    }

    public class PlayerBotActionCollectItem : PlayerBotActionBase
    {
        public enum State
        {
            Travel,
            Collect
        }

        public State m_state;

        public Descriptor m_desc => (Descriptor)m_descBase;

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public Item TargetItem;
            public LG_ResourceContainer_Storage TargetContainer;
            public Vector3 TargetPosition;
            public float Haste;
        }
    }

    public class PlayerBotActionCarryExpeditionItem : PlayerBotActionBase
    {
        public enum State
        {
            Idle,
            Collecting,
            Carrying,
            Invalid
        }

        public State m_state;
        public bool m_isCarrying;
        public PlayerBackpack m_backpack;
        public PlayerBotActionCollectItem.Descriptor m_collectAction = new PlayerBotActionCollectItem.Descriptor();

        public Descriptor m_desc => (Descriptor)m_descBase;

        public override void Setup()
        {
            m_backpack = PlayerBackpackManager.GetBackpack(m_agent.Owner);
        }

        public void SetState(State state)
        {
            m_state = state;
        }

        /// <summary>
        /// An invalid plan falls back to idle; idle runs the idle step.
        /// </summary>
        public override void Update()
        {
            if (m_state == State.Invalid)
            {
                m_state = State.Idle;
            }
            else if (m_state == State.Idle)
            {
                UpdateStateIdle();
            }
        }

        /// <summary>
        /// The game's idle step is not rebuilt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateStateIdle()
        {
        }

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public Item TargetItem;
            public bool AllowIdleDrop;
            public float MaxLeaderDistance;
            public float HoldPrio;
        }
    }

    public class PlayerBotActionHighlight : PlayerBotActionBase
    {
        public enum State
        {
            Travel,
            OpeningStorage,
            Highlighting
        }

        public State m_state;

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public GameObject TargetGO;
        }
    }

    public class PlayerBotActionUnlock : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public enum TargetTypeEnum
            {
                Door,
                WeakLock
            }

            public enum MethodEnum
            {
                WeakLockShoot,
                WeakLockFreeze
            }

            public GameObject TargetGO;
            public Vector3 TargetPosition;
            public TargetTypeEnum TargetType;
            public MethodEnum Method;
            public LG_WeakLock Lock;
        }
    }

    public class PlayerBotActionUseBioscan : PlayerBotActionBase
    {
        public enum State
        {
            Travel,
            Scanning
        }

        public State m_state;

        public Descriptor m_desc => (Descriptor)m_descBase;

        /// <summary>
        /// Whether the scan is one the bot can still use: there and not finished.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyScanner() => m_desc.Bioscan != null && !m_desc.Bioscan.IsFinished();

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public CP_Bioscan_Core Bioscan;
        }
    }

    public class PlayerBotActionBioscanProximity : PlayerBotActionBase
    {
        public Descriptor m_desc => (Descriptor)m_descBase;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyScanner() => m_desc.Bioscan != null && !m_desc.Bioscan.IsFinished();

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public CP_Bioscan_Core Bioscan;
        }
    }

    public class PlayerBotActionAttack : PlayerBotActionBase
    {
        public enum AttackMeansEnum
        {
            Melee,
            Bullet
        }

        public enum StanceEnum
        {
            Ground,
            ForceShove,
            FireWeapon
        }

        public enum PostureEnum
        {
            Stand,
            Crouch
        }

        public class AttackOption
        {
            public AttackMeansEnum Means;
            public StanceEnum Stance;
            public float Prio;
            public ItemEquippable ItemToUse;
        }

        public AttackOption m_currentAttackOption;

        public Descriptor m_desc => (Descriptor)m_descBase;

        /// <summary>
        /// Takes the descriptor's means with the wielded item while there is a target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ChooseAttackOption()
        {
            if (m_desc.TargetAgent == null)
            {
                return false;
            }
            m_currentAttackOption = new AttackOption { Means = m_desc.Means, Stance = m_desc.Stance, Prio = m_desc.Prio, ItemToUse = m_agent.Inventory.WieldedItem };
            return true;
        }

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public Agent TargetAgent;
            public AttackMeansEnum Means;
            public StanceEnum Stance;
            public PostureEnum Posture;
            public float Haste;
        }
    }

    public class PlayerBotActionUseFirearm : PlayerBotActionBase
    {
        public PlayerBotActionBase.Descriptor m_lookAction;

        public Descriptor m_desc => (Descriptor)m_descBase;

        /// <summary>
        /// True when a shot from the muzzle at the target would hit no player.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TestFriendlyFire()
        {
            Transform muzzle = m_agent.Inventory.WieldedItem.MuzzleAlign;
            return !Physics.Raycast(muzzle.position, m_desc.TargetObj.position - muzzle.position, out RaycastHit hit, 1000f, LayerManager.MASK_BULLETWEAPON_RAY)
                || hit.collider.GetComponentInParent<PlayerAgent>() == null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLookAction()
        {
            m_agent.TargetLookDir = (m_desc.TargetObj.position - m_agent.EyePosition).normalized;
        }

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public Transform TargetObj;
            public bool OpenFire;
            public bool requireVisibility;
        }
    }

    public class PlayerBotActionMelee : PlayerBotActionBase
    {
        public float m_chargeStartTime;

        public Descriptor m_desc => (Descriptor)m_descBase;

        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
            public int State;
            public bool Strike;
            public bool IsCharged;
        }
    }

    public class PlayerBotActionUseLadder : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionUseEnemyScanner : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionUseGlueGun : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionUseLockMelter : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionGatherDeployables : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionThrowItem : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionDeploySentryGun : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }

    public class PlayerBotActionDeployTripMine : PlayerBotActionBase
    {
        public new class Descriptor : PlayerBotActionBase.Descriptor
        {
        }
    }
}
