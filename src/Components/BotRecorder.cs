/*
 * A per-bot Unity component that, on the master only, steers the bot's existing action tree each
 * frame using danger readings from its own PlayerBotBrain. Awake runs Setup, which caches the
 * PlayerAIBot and creates the brain, the forced-unlock helper and per-action-type debug printers,
 * then registers with BotRecorderManager and PlayerBotManagerExtended; OnDestroy deregisters from
 * both. Update refreshes the root action through CheckRootAction and, only when one is found,
 * updates the brain before running the per-action updaters, so their danger checks read this
 * frame's values. The updaters cancel, retune, start or redirect actions, and CheckFollowAction
 * can warp a lagging bot next to its leader.
 */
using BetterBots.Attributes;
using BetterBots.Data;
using BetterBots.Managers;
using BetterBots.PlayerBotActionDebugs;
using BetterBots.Utils;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Player;
using SNetwork;
using UnityEngine;
using UnityEngine.AI;

namespace BetterBots.Components
{
    [IL2CPP_ComponentDescriptor(m_dontDestroyOnLoad = true, m_launchOnStartLoad = false)]
    public class BotRecorder : MonoBehaviorFixed
    {
        public Rect m_guiSlot;
        public int m_guiSlotIndex;

        // Components
        private PlayerAIBot m_bot;
        private RootPlayerBotAction m_rootAction;
        private PlayerBotBrain m_brain;

        /// <summary>
        /// Refreshed every Update by CheckRootAction; the updaters read m_rootAction fields without
        /// null checks, so they must only run while this is true.
        /// </summary>
        private bool m_hasRootAction;
        private string m_botName;
        private PlayerBotActionCollection m_actionCollection;

        [HideFromIl2Cpp]
        public PlayerBotBrain Brain => m_brain;

        [HideFromIl2Cpp]
        private PlayerAgent m_agent => m_bot.Agent;

        [HideFromIl2Cpp]
        public PlayerAgent Agent => m_agent;

        [HideFromIl2Cpp]
        public RootPlayerBotAction RootAction => m_rootAction;

        [HideFromIl2Cpp]
        public bool HasRootAction => m_hasRootAction;

        private PlayerBotForcedUnlockAction m_forcedUnlockAction;

        [HideFromIl2Cpp]
        public PlayerBotForcedUnlockAction ForcedUnlockAction => m_forcedUnlockAction;

        /// <summary>
        /// Interop constructor that wraps a native object pointer, needed for a managed type
        /// registered into IL2CPP.
        /// </summary>
        public BotRecorder(nint pointer) : base(pointer)
        {
        }

        private void Awake()
        {
            Setup();
        }

        [HideFromIl2Cpp]
        public bool HasLockMelters()
        {
            // The backpack is fetched again on every call, so the answer reflects the current
            // consumable slot.
            BackpackItem item;

            // True only if the consumable slot holds the lock melter.
            if (!PlayerBackpackManager.GetBackpack(m_bot.Agent.Owner).TryGetBackpackItem(InventorySlot.Consumable, out item))
            {
                return false;
            }

            if (item.ItemID != GameData.GD.Item.CONSUMABLE_LockMelter)
            {
                return false;
            }

            return true;
        }

        [HideFromIl2Cpp]
        public void ForceUnlockAction(LevelGeneration.LG_WeakResourceContainer storage, LevelGeneration.eWeakLockType lockType)
        {
            // Passes the root action's own unlock action to the helper, so m_rootAction must
            // already be set by CheckRootAction or this dereferences null.
            m_forcedUnlockAction.ForceUnlockAction(storage, lockType, m_rootAction.m_unlockAction);
        }

        /// <summary>
        /// Rich-text prefix: the bot's nickname wrapped in a color tag whose hex comes from the
        /// owner's player color.
        /// </summary>
        [HideFromIl2Cpp]
        private string Prefix => "Bot: <color=#" + ColorUtility.ToHtmlStringRGB(m_agent.Owner.PlayerColor) + ">" + m_botName + "</color> ";

        [HideFromIl2Cpp]
        private string GetLogInfo
        {
            get
            {
                // Builds a list of debug messages for nine action types in the fixed order below.
                // Idle, Revive and ShareResource have no printer in m_actiondebugs, so they add
                // nothing.
                Il2CppSystem.Collections.Generic.List<string> actions = new Il2CppSystem.Collections.Generic.List<string>();

                GetActionDebug(PlayerBotActionType.Idle, actions);
                GetActionDebug(PlayerBotActionType.Follow, actions);
                GetActionDebug(PlayerBotActionType.UseBioScan, actions);
                GetActionDebug(PlayerBotActionType.Attack, actions);
                GetActionDebug(PlayerBotActionType.UseFireArm, actions);
                GetActionDebug(PlayerBotActionType.Revive, actions);
                GetActionDebug(PlayerBotActionType.ShareResource, actions);
                GetActionDebug(PlayerBotActionType.CollectItem, actions);
                GetActionDebug(PlayerBotActionType.CarryExpedtionItem, actions);

                // Messages are appended after the header in list order, with no separator added
                // between them.
                string logInfo = $"<b><color=yellow>Active Actions</color></b>\n";

                foreach (string action in actions)
                {
                    logInfo += action;
                }

                return logInfo;
            }
        }

        /// <summary>
        /// Set to Time.time when UpdateCarryExpeditionItem aborts a carry for danger;
        /// m_firstExpeditionItemTimer turns true once that has happened and is reset only in Setup.
        /// </summary>
        public float m_abortExpeditionItemTimer;
        public bool m_firstExpeditionItemTimer;

        /// <summary>
        /// Indexed by (int)PlayerBotActionType; entries with no debug printer stay null.
        /// </summary>
        private PlayerBotActionDebugBase[] m_actiondebugs;

        private void Setup()
        {
            m_firstExpeditionItemTimer = false;

            // Order matters here: m_bot must be fetched before its Agent is read for the nickname,
            // the forced-unlock helper and the brain.
            m_actionCollection = new PlayerBotActionCollection();
            m_rootAction = null;
            m_hasRootAction = false;
            m_bot = GetComponent<PlayerAIBot>();
            m_botName = m_bot.Agent.Owner.NickName;

            m_forcedUnlockAction = new PlayerBotForcedUnlockAction(m_bot);

            SetupActionDebugs();

            m_recorderStyle = new GUIStyle();
            m_recorderStyle.fontSize = 20;
            m_recorderStyle.normal.textColor = Color.white;

            m_brain = new PlayerBotBrain();
            m_brain.Setup(m_bot.Agent);

            // Registration comes last, so both managers receive a recorder whose brain and helpers
            // already exist.
            BotRecorderManager.RegisterBotRecorder(this);
            PlayerBotManagerExtended.RegisterBotRecorder(this);

            if (m_bot == null)
            {
                BBLog.Error("Could not get PlayerAIBot component!!");
            }
        }

        private void SetupActionDebugs()
        {
            // The array length equals the number of enum values, so each enum value cast to int
            // must be below that count to index it.
            m_actiondebugs = new PlayerBotActionDebugBase[typeof(PlayerBotActionType).GetEnumValues().Length];

            m_actiondebugs[(int)PlayerBotActionType.Follow] = new PBAD_Follow();
            m_actiondebugs[(int)PlayerBotActionType.UseFireArm] = new PBAD_UseFireArm();
            m_actiondebugs[(int)PlayerBotActionType.UseBioScan] = new PBAD_UseBioScan();
            m_actiondebugs[(int)PlayerBotActionType.Attack] = new PBAD_Attack();
            m_actiondebugs[(int)PlayerBotActionType.CollectItem] = new PBAD_CollectItem();
            m_actiondebugs[(int)PlayerBotActionType.CarryExpedtionItem] = new PBAD_CarryExpeditionItem();
            m_actiondebugs[(int)PlayerBotActionType.Melee] = new PBAD_Melee();
        }

        private void Update()
        {
            // Bot logic is driven only where SNet reports this peer as master; other peers return
            // without touching actions.
            if (!SNet.IsMaster)
            {
                return;
            }

            // The bot's root action can be missing or of another type, so it is re-read every
            // frame before anything uses it.
            CheckRootAction();

            if (!m_hasRootAction)
            {
                return;
            }

            // The brain updates before the action updaters so that damage and enemy counts are
            // current when they are read below.
            m_brain.Update();

            UpdateCarryExpeditionItem();
            UpdateReviveAction();
            UpdateShareResourceAction();
            UpdateCollectItemAction();
            UpdateUseBioScanAction();
            UpdateHighlightAction();
            UpdateDeployTripMineAction();
            CheckFollowAction();
        }

        private bool TryToGetBackPackItem(InventorySlot slot, out BackpackItem item)
        {
            return PlayerBackpackManager.GetBackpack(m_agent.Owner).TryGetBackpackItem(slot, out item);
        }

        private void UpdateCarryExpeditionItem()
        {
            PlayerBotActionCarryExpeditionItem.Descriptor carryDescriptor;
            // When holding becomes dangerous, the carry action is invalidated, its collect
            // sub-action stopped, and any held resource pack dropped at the bot's feet.
            if (IsDangerousToContinueHoldingExpeditionItem())
            {
                if (PlayerBotManagerExtended.TryGetActionDescriptor<PlayerBotActionCarryExpeditionItem.Descriptor>(m_bot, true, true, out carryDescriptor))
                {
                    PlayerBotActionCarryExpeditionItem carryAction = carryDescriptor.ActionBase.TryCast<PlayerBotActionCarryExpeditionItem>();
                    if (carryAction != null)
                    {
                        carryAction.SetState(PlayerBotActionCarryExpeditionItem.State.Invalid);
                        m_bot.StopAction(carryAction.m_collectAction);
                        if (carryAction.m_isCarrying)
                        {
                            // Unity's implicit bool check on Instance skips a destroyed item
                            // object.
                            if (carryAction.m_backpack.TryGetBackpackItem(InventorySlot.ResourcePack, out var item) && item.Instance)
                            {
                                PlayerBackpackManager.WantToDropItem(m_agent.Owner, item.Instance.Get_pItemData(), m_agent.Position, m_agent.Rotation);
                                // m_isCarrying is cleared only when a drop was requested; if the
                                // slot is empty the flag is left as it was.
                                carryAction.m_isCarrying = false;
                            }
                        }
                        // The abort time is recorded whenever a carry action was found, whether or
                        // not anything was dropped.
                        m_abortExpeditionItemTimer = Time.time;
                        m_firstExpeditionItemTimer = true;
                    }
                }
            }
        }

        private void UpdateDeployTripMineAction()
        {
        }

        [HideFromIl2Cpp]
        public bool IsInDangerousSituation()
        {
            // True when taking damage or when more than three enemies are seen: three seen enemies
            // give false, four give true.
            return Brain.m_damageBrain.IsTakingDamage || Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemies > 3;
        }

        [HideFromIl2Cpp]
        public bool IsDangerousToContinueHoldingExpeditionItem()
        {
            // Stricter than IsInDangerousSituation: a single close enemy or close one-shot enemy
            // is enough, even with no damage.
            return Brain.m_damageBrain.IsTakingDamage || Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemiesClose > 0 || Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenOneShotEnemiesClose > 0;
        }

        [HideFromIl2Cpp]
        public bool IsDangerousToCollectExpeditionItem()
        {
            // Same three conditions as IsDangerousToContinueHoldingExpeditionItem, applied before
            // picking an item up.
            return Brain.m_damageBrain.IsTakingDamage || Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemiesClose > 0 || Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenOneShotEnemiesClose > 0;
        }

        private void UpdateShareResourceAction()
        {
            if (m_rootAction.m_shareResourceAction == null)
            {
                return;
            }

            if (m_rootAction.m_shareResourceAction.IsTerminated())
            {
                return;
            }

            // A running share-resource action is cancelled through the root action whenever
            // IsInDangerousSituation holds.
            if (IsInDangerousSituation())
            {
                m_rootAction.SafeStopAction(m_rootAction.m_shareResourceAction);
            }
        }

        private void CheckFollowAction()
        {
            // The chain of early returns below means a warp is considered only for a living, idle,
            // in-level bot with a living leader in a course node.
            if (m_rootAction.m_followLeaderAction == null)
            {
                return;
            }

            if (m_rootAction.m_followLeaderAction.Client == null)
            {
                return;
            }

            if (!m_agent.Alive)
            {
                return;
            }

            if (m_agent.CourseNode == null)
            {
                return;
            }

            PlayerAgent client = m_rootAction.m_followLeaderAction.Client;

            if (client.CourseNode == null || !client.Alive)
            {
                return;
            }
            // Backpacks are no good :)
            if (TryToGetBackPackItem(InventorySlot.ResourcePack, out _))
            {
                return;
            }

            if (PlayerBotManagerExtended.IsBotCurrentlyBusyWithAction(m_bot))
            {
                return;
            }

            if (GameStateManager.CurrentStateName != eGameStateName.InLevel)
            {
                return;
            }

            // Setup distances for the follow action
            float teleportDistance = m_rootAction.m_followLeaderAction.MaxDistance * 2f;
            // Across different areas the threshold is halved: with MaxDistance 10, warping starts
            // beyond 20 in the same area but beyond 10 in another area.
            if (m_agent.CourseNode.m_area != client.CourseNode.m_area)
            {
                teleportDistance = m_rootAction.m_followLeaderAction.MaxDistance;
            }

            // The configuration switch is checked after the threshold is computed; with teleport
            // disabled nothing further happens.
            if (!ConfigurationPluginManager.BetterBotsTeleport)
            {
                return;
            }

            if (m_agent.Sync.m_locomotionData.State == PlayerLocomotion.PLOC_State.Dead)
            {
                return;
            }

            if (m_agent.Sync.m_locomotionData.State == PlayerLocomotion.PLOC_State.CleanupDead)
            {
                return;
            }

            // A bot playing the Revive animation on layer 1 is never warped away mid-revive.
            if (m_agent.AnimatorBody.isPlaying(1, "Revive"))
            {
                return;
            }

            // Raycast between bot and client to detect any doors
            Vector3 dirDelta = client.EyePosition - m_agent.EyePosition;
            bool hasFoundWeakDoor = false;
            // A 0.2 radius sphere is cast from the bot's eyes toward the leader's eyes over their
            // full distance; if the eyes nearly coincide, up is used so a zero vector is never
            // normalized.
            var raycast = Physics.SphereCastAll(m_agent.EyePosition, 0.2f, dirDelta.sqrMagnitude > 0.001f ? dirDelta.normalized : Vector3.up, dirDelta.magnitude, LayerManager.MASK_DEFAULT);
            if (raycast.Count > 0)
            {
                // Only the first element of the returned hits is examined.
                var hit = raycast[0];
                var component = hit.collider.GetComponent<LevelGeneration.LG_WeakDoor>();
                if (component == null)
                {
                    // The door component may sit on a parent of the hit collider, so the parent
                    // chain is searched when the collider itself has none.
                    component = hit.collider.GetComponentInParent<LevelGeneration.LG_WeakDoor>();
                }

                if (component != null)
                {
                    hasFoundWeakDoor = true;
                }
            }

            // Warp to leader if conditions are met
            float dist = Vector3.Distance(client.Position, m_agent.Position);
            // A weak door between them triggers a warp at any distance; otherwise the distance
            // must exceed the threshold.
            if (hasFoundWeakDoor || dist > teleportDistance)
            {
                // The warp target is a random navmesh point around the leader; if sampling fails
                // the bot stays put this frame.
                if (m_rootAction.m_followLeaderAction.ActionBase != null && TryToGetRandomNavmeshLocation(client.Position, 5f, out Vector3 foundPosition))
                {
                    // The dimension's warp sound event is zeroed for the warp and put back
                    // afterwards, so the bot's teleport plays no warp sound.
                    uint orgWarpSoundEvent = 0;
                    DimensionData ddata = null;
                    if (m_agent.Dimension?.DimensionData != null)
                    {
                        ddata = m_agent.Dimension.DimensionData;
                        orgWarpSoundEvent = ddata.SoundEventOnWarpTo;
                        ddata.SoundEventOnWarpTo = 0;
                    }

                    // The bot takes the leader's rotation and course node, stored as node ID plus
                    // one in a byte, while its own look direction and locomotion state are kept.
                    m_agent.WarpTo(foundPosition, client.Rotation, pPlayerLocationData: new pPlayerLocationData()
                    {
                        lookDir = m_agent.TargetLookDir,
                        courseNode = new AIGraph.pCourseNode()
                        {
                            courseNodeIDPlusOne = (byte)(client.CourseNode.NodeID + 1)
                        },
                        plocStateReferenceID = (int)m_agent.Locomotion.m_currentStateEnum,
                        goodPosition = foundPosition,
                        plocState = m_agent.Locomotion.m_currentStateEnum,
                    });

                    if (ddata != null)
                    {
                        ddata.SoundEventOnWarpTo = orgWarpSoundEvent;
                    }
                }
            }
        }

        /// <summary>
        /// The random point lies within radius of fromPos and the navmesh hit within radius of that
        /// point, so with radius 5 the result can be up to 10 away. On failure finalPosition is
        /// Vector3.zero.
        /// </summary>
        public bool TryToGetRandomNavmeshLocation(Vector3 fromPos, float radius, out Vector3 finalPosition)
        {
            finalPosition = Vector3.zero;
            if (NavMesh.SamplePosition(Random.insideUnitSphere * radius + fromPos, out var navHit, radius, NavMesh.AllAreas))
            {
                finalPosition = navHit.position;
                return true;
            }

            return false;
        }

        [HideFromIl2Cpp]
        private void UpdateUseBioScanAction()
        {
            if (m_rootAction.m_useBioscanAction == null)
            {
                return;
            }

            // Acts only when the bot's bioscan action is terminated, that is when the bot is not
            // already on a scan.
            if (!m_rootAction.m_useBioscanAction.IsTerminated())
            {
                return;
            }

            if (m_rootAction.m_followLeaderAction == null)
            {
                return;
            }

            if (m_rootAction.m_followLeaderAction.Client == null)
            {
                return;
            }

            if (!m_rootAction.m_followLeaderAction.Client.IsInBioscan)
            {
                return;
            }

            // The brain must locate the scan the leader is standing in; without one nothing is
            // requested.
            if (!m_brain.TryToGetBioScanOnPlayerAgent(m_rootAction.m_followLeaderAction.Client, out var bioscan))
            {
                return;
            }

            // Priority and target scan are set on the descriptor before the request, so an
            // accepted request runs with them.
            m_rootAction.m_useBioscanAction.Prio = RootPlayerBotAction.m_prioSettings.UseBioscan;
            m_rootAction.m_useBioscanAction.Bioscan = bioscan;
            if (m_bot.RequestAction(m_rootAction.m_useBioscanAction))
            {
                BBLog.Warn($"{m_botName} forcing to go to following agent since they are going rogue...");
                return;
            }

            BBLog.Error($"{m_botName} tried to be forced to go to following agent since they are going rogue...");
        }

        [HideFromIl2Cpp]
        public bool SneakingRestricted
        {
            get
            {
                // Without an aggressive enemy sneaking is never restricted. With one, any close
                // enemy or a closest enemy under 10 restricts it: closest at 8 gives true, at 12
                // with none close gives false.
                if (!Brain.m_enemyBrain.EnemyDetection.m_AggressiveEnemyFound)
                {
                    return false;
                }

                if (Brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemiesClose > 0)
                {
                    return true;
                }

                if (Brain.m_enemyBrain.EnemyDetection.m_closestEnemyInBounds < 10f)
                {
                    return true;
                }

                return false;
            }
        }

        [HideFromIl2Cpp]
        private void ForceBulletAttack()
        {
            // Both force methods rewrite the descriptor of the root action's current attack
            // action; bullet attacks also set the ground stance, melee leaves the stance as it is.
            PlayerBotActionAttack attack = m_rootAction.m_attackAction.ActionBase.TryCast<PlayerBotActionAttack>();
            if (attack != null)
            {
                attack.m_desc.Means = PlayerBotActionAttack.AttackMeansEnum.Bullet;
                attack.m_desc.Stance = PlayerBotActionAttack.StanceEnum.Ground;
            }
        }

        [HideFromIl2Cpp]
        private void ForceMeleeAttack()
        {
            PlayerBotActionAttack attack = m_rootAction.m_attackAction.ActionBase.TryCast<PlayerBotActionAttack>();
            if (attack != null)
            {
                attack.m_desc.Means = PlayerBotActionAttack.AttackMeansEnum.Melee;
            }
        }

        [HideFromIl2Cpp]
        private void UpdateCollectItemAction()
        {
            if (m_rootAction.m_collectItemAction == null)
            {
                return;
            }

            if (m_rootAction.m_collectItemAction.IsTerminated())
            {
                return;
            }

            if (m_rootAction.m_collectItemAction.TargetContainer != null)
            {
                var typedTarget = m_rootAction.m_collectItemAction.TargetContainer;
                // Collecting is abandoned when a human player is near the target container.
                if (m_rootAction.IsAnyHumanPlayerNear(typedTarget.transform.position))
                {
                    m_rootAction.SafeStopAction(m_rootAction.m_collectItemAction);
                    return;
                }
            }

            // Force it to go get stuff quicker
            m_rootAction.m_collectItemAction.Haste = DramaManager.GoToCombat || DramaManager.GoToEncounter ? 2f : 0.5f;
        }

        [HideFromIl2Cpp]
        private void UpdateHighlightAction()
        {
            if (m_rootAction.m_highlightAction == null)
            {
                return;
            }

            if (m_rootAction.m_highlightAction.IsTerminated())
            {
                return;
            }

            var action = m_rootAction.m_highlightAction;
            // While highlighting executes, the storage container is first handed to the unlock
            // brain; only on later frames, once it has a target, can it be opened.
            if (action.Status == PlayerBotActionBase.Descriptor.StatusType.Executing)
            {
                // Try to setup resource container to lock melt
                if (!Brain.m_unlockResourceContainerBrain.HasTargetContainer)
                {
                    // Targets with no storage component in their parents leave the unlock brain
                    // without a target.
                    var comp = action.TargetGO.GetComponentInParent<LevelGeneration.LG_ResourceContainer_Storage>();
                    if (comp != null)
                    {
                        Brain.m_unlockResourceContainerBrain.SetTargetResourceContainer(comp);
                    }
                }
                else
                {
                    // Only Open Target Container if the action's State is actually opening it!
                    PlayerBotActionHighlight highlight = action.ActionBase.TryCast<PlayerBotActionHighlight>();
                    if (highlight != null)
                    {
                        // Opening happens only in the OpeningStorage state and only when the
                        // configuration allows opening containers.
                        if (highlight.m_state == PlayerBotActionHighlight.State.OpeningStorage && ConfigurationPluginManager.BetterBotsOpenContainers)
                        {
                            Brain.m_unlockResourceContainerBrain.OpenTargetContainer();
                        }
                    }
                }
            }

            bool shouldStop = false;

            // Stops highlighting when the brain restricts it, or during combat or an encounter
            // when the bot is more than 20 from its leader.
            if (m_brain.RestrictHighlightingItems)
            {
                shouldStop = true;
            }
            else if (DramaManager.GoToCombat || DramaManager.GoToEncounter)
            {
                // Stop Highlighting if there's combat
                if (m_rootAction.m_followLeaderAction != null && m_rootAction.m_followLeaderAction.Client != null)
                {
                    if (Vector3.Distance(m_agent.Position, m_rootAction.m_followLeaderAction.Client.Position) > 20f)
                    {
                        shouldStop = true;
                    }
                }
            }

            if (shouldStop)
                m_bot.StopAction(m_rootAction.m_highlightAction);
        }

        [HideFromIl2Cpp]
        private void StopReviveActions(PlayerBotActionRevive action)
        {
            // The main descriptor is stopped first, then the look and travel sub-actions if they
            // are still running.
            m_bot.StopAction(action.m_desc);

            if (action.m_lookAction != null)
            {
                if (!action.m_lookAction.IsTerminated())
                {
                    m_bot.StopAction(action.m_lookAction);
                }
            }
            if (action.m_travelAction != null)
            {
                if (!action.m_travelAction.IsTerminated())
                {
                    m_bot.StopAction(action.m_travelAction);
                }
            }
        }

        [HideFromIl2Cpp]
        private void UpdateReviveAction()
        {
            if (m_rootAction.m_reviveAction == null)
            {
                return;
            }

            if (m_rootAction.m_reviveAction.IsTerminated())
            {
                return;
            }

            var action = m_rootAction.m_reviveAction;
            var reviveAction = action.ActionBase?.TryCast<PlayerBotActionRevive>();
            // Acts only while the brain restricts reviving and the action is a
            // PlayerBotActionRevive.
            if (m_brain.ReviveRestricted && reviveAction != null)
            {
                bool canStopReviveActions = false;
                if (reviveAction.m_state == PlayerBotActionRevive.State.Executing)
                {
                    // Only interrupt if revive has just started or about to finish and brain dictates it
                    if (action.Client == null || action.Client.ReviveInteraction == null || action.Client.ReviveInteraction.InteractionTimerRel < 0.5f)
                    {
                        canStopReviveActions = true;
                    }
                }
                else
                {
                    canStopReviveActions = true;
                }

                if (canStopReviveActions)
                {
                    StopReviveActions(reviveAction);

                    // Force to follow best player when going in to combat
                    ForceFollowBestPlayerAgent();
                }
            }
        }

        [HideFromIl2Cpp]
        private void ForceFollowBestPlayerAgent()
        {
            if (m_rootAction.m_followLeaderAction == null)
            {
                return;
            }

            // An already executing follow action is left alone.
            if (m_rootAction.m_followLeaderAction.Status == PlayerBotActionBase.Descriptor.StatusType.Executing)
            {
                return;
            }

            bool canFollow = false;
            // The synced leader is preferred; otherwise the closest player agent becomes both the
            // follow client and the synced leader.
            if (m_rootAction.m_bot.SyncValues.Leader != null)
            {
                canFollow = true;

                // Check for potential new leader at this point
                m_rootAction.m_followLeaderAction.Client = m_rootAction.m_bot.SyncValues.Leader;
            }
            else
            {
                if (PlayerBotManagerExtended.TryToGetClosestPlayerAgentToPlayer(m_agent, out var agent))
                {
                    canFollow = true;
                    m_rootAction.m_followLeaderAction.Client = agent;
                    m_bot.SyncValues.Leader = agent;
                }
            }

            // Request the follow action
            if (canFollow)
            {
                // A refused request is logged as an error and not retried until this method is
                // called again.
                if (m_bot.RequestAction(m_rootAction.m_followLeaderAction))
                {
                    BBLog.Message($"{m_botName} is now force following {m_bot.SyncValues.Leader.Owner.NickName}");
                    return;
                }

                BBLog.Error($"{m_botName} tried to force follow {m_bot.SyncValues.Leader.Owner.NickName} but is busy with other actions!");
            }
        }

        [HideFromIl2Cpp]
        private void CheckRootAction()
        {
            // On each failure the flag is cleared but m_rootAction keeps its previous reference,
            // so callers must test HasRootAction rather than null.
            if (m_bot.m_rootAction == null)
            {
                m_hasRootAction = false;
                return;
            }

            if (m_bot.m_rootAction.ActionBase == null)
            {
                m_hasRootAction = false;
                return;
            }

            var rootAction = m_bot.m_rootAction.ActionBase.TryCast<RootPlayerBotAction>();
            if (rootAction == null)
            {
                m_hasRootAction = false;
                return;
            }

            m_rootAction = rootAction;
            m_hasRootAction = true;
        }

        [HideFromIl2Cpp]
        private void GetActionDebug(PlayerBotActionType type, Il2CppSystem.Collections.Generic.List<string> actionsList)
        {
            // Returns nothing while the bot has no action list or an empty one.
            if (m_bot == null || m_bot.m_actions == null || m_bot.m_actions.Count == 0)
            {
                return;
            }

            PlayerBotActionDebugBase typeDebug = m_actiondebugs[(int)type];
            if (typeDebug != null)
            {
                foreach (PlayerBotActionBase action in m_bot.m_actions)
                {
                    // Matching uses exact IL2CPP type equality, so subclasses are not picked up,
                    // and each matching action adds its own message.
                    if (action != null && typeDebug.ActionType != null && typeDebug.ActionType == action.GetIl2CppType())
                    {
                        // PrintFields must run before Message is read, since the message is taken
                        // right after it for this action.
                        typeDebug.PrintFields(action);
                        actionsList.Add(typeDebug.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Configured in Setup with font size 20 and white text.
        /// </summary>
        private GUIStyle m_recorderStyle;
        public bool m_hasGuiSlot = false;

        private void OnGUI()
        {
        }

        private void OnDestroy()
        {
            // Removes this recorder from both managers it joined in Setup.
            BotRecorderManager.DeRegisterRecorder(this);
            PlayerBotManagerExtended.DeRegisterBotRecorder(this);
            BBLog.Warn($"BotRecorder Destroyed!! - {m_botName}");
        }
    }
}
