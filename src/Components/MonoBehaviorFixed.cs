using Agents;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using ChainedPuzzles;
using Enemies;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using Player;
using SNetwork;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BetterBots.Components
{
    public class MonoBehaviorFixed : MonoBehaviour
    {
        /// <summary>
        /// Starts the Scan Checker coroutine in the MonoBehabior
        /// </summary>
        public static void Initialize()
        {
            // The coroutine runs for the game's lifetime on the coroutine manager, so it does not
            // depend on any instance of this component existing.
            CoroutineManager.StartCoroutine(ScanCheck().WrapToIl2Cpp()!);
        }

        /// <summary>
        /// Constructor to build MonoBehavior from pointer
        /// </summary>
        /// <param name="pointer"></param>
        public MonoBehaviorFixed(System.IntPtr pointer) : base(pointer) { }

        /// <summary>
        /// Basic empty constructor 
        /// </summary>
        public MonoBehaviorFixed()
        {
        }

        // This class is a complete Hack for doors that have a bioscan
        // When the bulkhead has a scan it sets the door as a Bio Door - all good and normal

        // However, if the bulkhead has a bioscan and a keycard or a normal door with a bio scan - that scan does not start and the door is locked until the bioscan has completed

        // So here, we must enable the bioscan, then the door can be opened by either a bot or player
        private static IEnumerator ScanCheck()
        {
            // Only the host changes scan alarms or directs bots, so clients poll once a second
            // until they become master and never get past this loop otherwise.
            while (!SNet.IsMaster)
            {
                yield return new WaitForSeconds(1);
            }
            List<CP_Bioscan_Core> scans = new List<CP_Bioscan_Core>();

            Utils.BBLog.Message("bot scan fixer activated");

            // Alarms are forced on for every bioscan in the level unless the stealth skip option
            // is set; this runs once, when the host is first detected.
            foreach (var scan in UnityEngine.Object.FindObjectsOfType<CP_Bioscan_Core>())
            {
                if (!Managers.ConfigurationPluginManager.SkipStealthAlarm)
                {
                    scan.m_hasAlarm = true;
                }
            }

            // Some doors are bioscan doors, if the alarm occurs, we can see about solving it
            var doors = UnityEngine.Object.FindObjectsOfType<LG_BulkheadDoorController_Core>();
            if (doors != null)
            {
                foreach (var door in doors)
                {
                    // Non-exit bulkhead scans have their alarm cleared after the global pass
                    // above, so these doors end without an alarm whatever the stealth setting.
                    var scanEnumerator = door.m_bulkheadScans.GetEnumerator();
                    while (scanEnumerator.MoveNext())
                    {
                        var scanPair = scanEnumerator.Current;
                        if (scanPair.Value != null)
                        {
                            foreach (iChainedPuzzleCore core in scanPair.Value.m_chainedPuzzleCores)
                            {
                                if (core.IsExitPuzzle is false)
                                {
                                    // Only bioscan cores carry an alarm; clusters and other
                                    // cores are left as they are.
                                    var cast = core.TryCast<CP_Bioscan_Core>();
                                    if (cast != null)
                                    {
                                        cast.m_hasAlarm = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            while (true)
            {
                // Locate the currently active scans
                bool anyActive = false;

                var instances = ChainedPuzzleManager.Current.m_instances;
                // A missing instance list ends the coroutine for good; it is not restarted here.
                if (instances == null)
                {
                    yield break;
                }

                foreach (var instance in instances)
                {
                    if (instance.IsActive)
                    {
                        anyActive = true;
                    }
                }

                // Idle polling is once a second; active scans are polled every half second at the
                // bottom of the loop.
                if (!anyActive)
                {
                    // This can run for the lifetime of the game, no real reason to check as often
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // Enumerate the scans
                scans = new List<CP_Bioscan_Core>();

                // Rebuilt every pass, so a player joining, leaving or swapping a bot is picked up
                // within one poll.
                List<PlayerAgent> localAgents = new();
                Dictionary<PlayerAgent, PlayerAgent> botLeaders = new();

                foreach (var player in PlayerManager.PlayerAgentsInLevel)
                {
                    if (player.Owner.IsBot) {
                        // Maps each bot to the agent it follows; the loop below matches these
                        // leaders against human players only.
                        botLeaders[player] = player.GetComponent<PlayerAIBot>().SyncValues.Leader;
                    }

                    if (!player.Owner.IsBot) {
                        localAgents.Add(player);
                    }
                }




                // The next segment of code attempts to locate scans to move bots to the relevant scans (typically final door)
                bool hasCluster = false; //True for first scan
                // These flags are declared once per pass and skip is never reset inside it, so one
                // downed human blocks bot dispatch for every remaining scan until the next pass.
                bool nofound = false; //True if there are no found scans via clusters or individual choices
                bool skip = false; //Skip if player has alarm

                // Iterate over the chained puzzle cores
                foreach (var instance in instances)
                {
                    // Scans whose parent is named LayerScanHolder are ignored, so bots are never
                    // sent to them.
                    if (instance.IsActive && !instance.m_parent.name.Contains("LayerScanHolder"))
                    {
                        // This checks for cluster or single scans and adds them to the list to be iterated over
                        foreach (var core in instance.m_chainedPuzzleCores)
                        {
                            // Reset per core so a cluster seen earlier does not stop a plain
                            // bioscan from being added.
                            hasCluster = false;

                            if (core.IsFinished() is false)
                            {
                                var biocore = core.TryCast<CP_Bioscan_Core>();
                                var clustercore = core.TryCast<CP_Cluster_Core>();

                                // Ok, we are looking at a cluster
                                if (clustercore != null)
                                {
                                    hasCluster = true;
                                    foreach (var child in clustercore.m_childCores)
                                    {
                                        // Children of a cluster are queued individually because
                                        // the cluster core itself is not a bioscan.
                                        scans.Add(child.TryCast<CP_Bioscan_Core>());
                                    }
                                }

                                if (!hasCluster && biocore != null)
                                {
                                    // The scan list is not cleared between instances, so scans
                                    // from earlier active instances are visited again here.
                                    scans.Add(biocore);
                                }
                            }
                        }

                        // ok locate any other enabled scans
                        foreach (var scan in scans)
                        {
                            // check if cluster
                            hasCluster = false;
                            nofound = false; //False if there are a list of scans

                            if (scan == null)
                            {
                                continue;
                            }

                            // Fully progressed scans and scans with no players on them are
                            // skipped, so bots only join a scan a player has already started.
                            if (scan.State.progress == 1 || scan.m_playerAgents.Count == 0)
                            {
                                continue;
                            }

                            // Get the scanner, if there is no scanner it might be a non actionable scan
                            var scanner = scan.GetComponent<CP_PlayerScanner>();

                            if (scanner == null)
                            {
                                continue;
                            }

                            // cluster cores do not have a tracked position, i have tracked position (not in this code) and there could be a position issue
                            if (scan.IsMovable)
                            {
                                // Update the scan position with its current position
                                hasCluster = true;
                                // Movable scans are tracked by their graphics each pass so the
                                // distance checks and warp target follow the moving scan.
                                scan.m_position = scan.m_graphicsComp.transform.position;
                            }

                            // For some situations if the first room is a bioscan, as nodes are created later in the game the bots un myserious 
                            // ways never head to the scan zone, need to find a viable terminal node, get the course node for the position 
                            // Insert that node and shifts the others along - confirmed bot will now head to scan
                            if (scan.CourseNode == null)
                            {
                                foreach (var dim in Builder.CurrentFloor.m_dimensions)
                                {
                                    // Find the course node at the scan position in the dimension
                                    AIGraph.AIG_CourseNode? courseNode = null;
                                    if (courseNode == null)
                                    {
                                        // Search radius is 2 units around the scan; when several
                                        // dimensions match, the last one wins.
                                        AIGraph.AIG_CourseNode.TryGetCourseNode(dim.DimensionIndex, scan.m_position, 2f, out courseNode);
                                    }

                                    if (courseNode != null)
                                    {
                                        // we have found a node - assign the scan to this node
                                        scan.m_courseNode = courseNode;
                                    }
                                }
                            }


                            // Check the scan speeds to decide whether bots need to approach the scan

                            // All speeds set
                            if (scanner.m_scanSpeeds[0] > 0 && scanner.m_scanSpeeds[1] > 0 && scanner.m_scanSpeeds[2] > 0 && scanner.m_scanSpeeds[3] > 0)
                            {
                                // Each rule below overwrites hasCluster, so the order matters: the
                                // all-zero check and the all-players rule come last and force
                                // dispatch whatever the speeds set.
                                hasCluster = false;
                            }
                            // Only the last speed set
                            if (scanner.m_scanSpeeds[0] == 0 && scanner.m_scanSpeeds[1] == 0 && scanner.m_scanSpeeds[2] == 0 && scanner.m_scanSpeeds[3] > 0)
                            {
                                hasCluster = true;
                                // nofound is set only when a single non-first speed is positive,
                                // and it alone is enough to dispatch bots.
                                nofound = true;
                            }
                            // Only the third speed set
                            if (scanner.m_scanSpeeds[2] > 0 && scanner.m_scanSpeeds[0] == 0 && scanner.m_scanSpeeds[1] == 0 && scanner.m_scanSpeeds[3] == 0)
                            {
                                hasCluster = true;
                                nofound = true;
                            }
                            // Only the second speed set
                            if (scanner.m_scanSpeeds[1] > 0 && scanner.m_scanSpeeds[0] == 0 && scanner.m_scanSpeeds[2] == 0 && scanner.m_scanSpeeds[3] == 0)
                            {
                                hasCluster = true;
                                nofound = true;
                            }
                            // Only the first speed set
                            if (scanner.m_scanSpeeds[0] > 0 && scanner.m_scanSpeeds[1] == 0 && scanner.m_scanSpeeds[2] == 0 && scanner.m_scanSpeeds[3] == 0)
                            {
                                hasCluster = false;
                            }

                            // Important:

                            // Its very common for all speeds to be 0, because RangeA to RangeD determine the speeds
                            // if the range is 0, all speeds should be 0, so we must check RangeA - RangeD for 0
                            if (scanner.m_scanSpeeds[0] == 0 && scanner.m_scanSpeeds[1] == 0 && scanner.m_scanSpeeds[2] == 0 && scanner.m_scanSpeeds[3] == 0)
                            {
                                hasCluster = true;
                            }


                            // The scan needs all players, so a bot must go there
                            if (scanner.ScanPlayersRequired == PlayerRequirement.All)
                            {
                                hasCluster = true;
                            }

                            // its an exit scan (a trigger to start the 30s timer before the exit door opens), we are going to skip this, since these scans when destroyed
                            // cause a door to open - and this will result in the bots running to the door and throwing them all off their paths.

                            // Could set to disabled but its not a great idea - occaisionally doors stop opening, the scan is finished
                            if (scanner.IsExitScan)
                            {
                                // Exit scans keep an alarm and are never dispatched to, so bots do
                                // not run to the exit door when it opens.
                                scan.m_hasAlarm = true;
                                continue;
                            }
                            else if (hasCluster || nofound)
                            {
                                // If any player is down, stop sending bots here
                                foreach (var player in localAgents)
                                {
                                    if (player.Alive is false)
                                    {
                                        skip = true;
                                    }
                                }

                                if (skip is false)
                                {
                                    foreach (var player in localAgents)
                                    {
                                        // A human counts as inside the scan when within the
                                        // scanner radius; only bots following that human are
                                        // dispatched.
                                        if (Vector3.Distance(player.Position, scan.m_position) < scan.PlayerScanner.TryCast<CP_PlayerScanner>().Radius)
                                        {
                                            // The player is in the bioScan zone
                                            foreach (var followBot in botLeaders)
                                            {
                                                // we need a bot which has the local player as its follow player
                                                if (followBot.Value == player)
                                                {
                                                    // Bots that are downed or playing the Revive
                                                    // animation are left alone this pass.
                                                    if (followBot.Key.Sync.m_locomotionData.State == PlayerLocomotion.PLOC_State.Downed)
                                                    {
                                                        // This bot cannot be moved or woken up by this process - it has passed out
                                                        continue;
                                                    }

                                                    // Skip if player is reviving
                                                    if (followBot.Key.AnimatorBody.isPlaying(1, "Revive"))
                                                    {
                                                        continue;
                                                    }

                                                    bool hasBioscanAction = false;

                                                    // explore getting bots to a scan
                                                    var bot = followBot.Key.GetComponent<PlayerAIBot>();
                                                    // Assumes the first action is the root; if not, the
                                                    // cast yields null and the bot is skipped.
                                                    var root = bot.Actions[0].TryCast<RootPlayerBotAction>();

                                                    if (root != null && root.m_useBioscanAction != null)
                                                    {
                                                        var action = root.m_useBioscanAction;
                                                        if (action != null)
                                                        {
                                                            // Update the bioscan we have found
                                                            action.Bioscan = scan;

                                                            // Look to see if the bot already has a biosan action queued
                                                            foreach (var botAction in bot.Actions)
                                                            {
                                                                // Matched by the Il2Cpp type name string, so
                                                                // renaming that type would silently stop detection
                                                                // and a fresh action would be started every pass.
                                                                if (botAction.Cast<Il2CppSystem.Object>().GetIl2CppType().Name == "PlayerBotActionUseBioscan")
                                                                {
                                                                    action.Bioscan = scan;
                                                                    hasBioscanAction = true;
                                                                }
                                                            }

                                                            // If not, start one
                                                            if (!hasBioscanAction)
                                                            {
                                                                Utils.BBLog.Message($"bot {bot.m_playerAgent.PlayerName} sent to scan with {player.PlayerName}");
                                                                action.Bioscan = scan;
                                                                // Started only when none is queued, so repeated
                                                                // passes only retarget the existing action instead
                                                                // of stacking new ones.
                                                                bot.StartAction(action);
                                                                bot.StartQueuedActions();
                                                            }

                                                            // IF required, teleport the bot to the scan
                                                            if (Managers.ConfigurationPluginManager.BetterBotsTeleport &&
                                                                Vector3.Distance(followBot.Key.Position, scan.m_position) > scan.PlayerScanner.TryCast<CP_PlayerScanner>().Radius &&
                                                                followBot.Key.Sync.m_locomotionData.State != PlayerLocomotion.PLOC_State.Stagger)
                                                            {
                                                                followBot.Key.WarpTo(scan.m_position, followBot.Value.Rotation, new()
                                                                {
                                                                    lookDir = followBot.Value.TargetLookDir,
                                                                    courseNode = new()
                                                                    {
                                                                        courseNodeIDPlusOne = (byte)(scan.m_courseNode.NodeID + 1)
                                                                    },
                                                                    plocStateReferenceID = (int)followBot.Key.Locomotion.m_currentStateEnum,
                                                                    goodPosition = scan.m_position,
                                                                    plocState = followBot.Key.Locomotion.m_currentStateEnum
                                                                });
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Wait a while before enumerating scans again
                // This applies to the Stealth version of bioscans when the exit door is blocked
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
