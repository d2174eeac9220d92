/*
 * Changes how a player bot's root action picks revive, supply-sharing and item-collecting work.
 * The revive and share prefixes let the original method run only when the bot has no BotRecorder
 * or its recorder allows it. The collect prefix always replaces the original: when the collect
 * action is idle, outranks the current best action, is allowed, and the bot carries no consumable,
 * it walks the open storages in the bot's course node, feeds each usable item to an
 * ItemPriorityData, and hands the chosen item, container and stand position to the collect action
 * before making it the best action.
 */
using System.Collections.Generic;
using AIGraph;
using BetterBots.Components;
using BetterBots.Data;
using BetterBots.Managers;
using GameData;
using HarmonyLib;
using LevelGeneration;
using Player;
using UnityEngine;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(RootPlayerBotAction))]
    class Patch_RootPlayerBotAction
    {
        // Harmony Prefix that stops a revive action if the bot's revives are restricted
        [HarmonyPrefix]
        [HarmonyPatch("UpdateActionReviveTeammate")]
        static bool Pre_UpdateActionReviveTeammate(RootPlayerBotAction __instance)
        {
            BotRecorder? botRecorder = __instance.m_agent.gameObject.GetComponent<BotRecorder>();
            // A true return runs the game's own revive update; agents without a BotRecorder keep
            // the default behaviour.
            return botRecorder == null || !botRecorder.Brain.ReviveRestricted;
        }
        
        // Harmony Prefix that stops a share backpack storage (supply) action if a bot is in danger
        [HarmonyPrefix]
        [HarmonyPatch("UpdateActionShareResoursePack")]
        static bool Pre_UpdateActionShareResoursePack(RootPlayerBotAction __instance)
        {
            BotRecorder? botRecorder = __instance.m_agent.gameObject.GetComponent<BotRecorder>();
            // The original share update is skipped only while the recorder reports danger.
            return botRecorder == null || !botRecorder.IsInDangerousSituation();
        }

        // Harmony Prefix that replaces the original method: scans the open storages of the bot's current course node
        // and picks the best item by its priority data.
        [HarmonyPrefix]
        [HarmonyPatch("UpdateActionCollectItem")]
        static bool Pre_UpdateActionCollectItem(RootPlayerBotAction __instance, ref PlayerBotActionBase.Descriptor bestAction)
        {
            int characterId = __instance.m_agent.CharacterID;
            // A running collect action is left alone and bestAction is not touched.
            if (__instance.m_collectItemAction.IsTerminated())
            {
                // The prio is set before the comparison so the action competes at the configured
                // collect priority.
                __instance.m_collectItemAction.Prio = RootPlayerBotAction.m_prioSettings.CollectItem;
                if (RootPlayerBotAction.CompareActionPrios(__instance.m_collectItemAction, bestAction) && !PlayerBackpackManager.GetBackpack(__instance.m_agent.Owner).HasBackpackItem(InventorySlot.Consumable) && !__instance.m_bot.IsActionForbidden(__instance.m_collectItemAction))
                {
                    // One priority tracker collects candidates across every container and item of
                    // this node.
                    ItemPriorityData bestItem = new(__instance.m_agent);
                    AIG_CourseNode courseNode = __instance.m_agent.CourseNode;
                    for (int i = 0; i < courseNode.MetaData.StorageContainers.Count; i++)
                    {
                        LG_ResourceContainer_Storage? storage = courseNode.MetaData.StorageContainers[i];
                        LG_WeakResourceContainer? weakContainer = storage.gameObject.GetComponent<LG_WeakResourceContainer>();
                        // Only storages carrying an open LG_WeakResourceContainer are searched.
                        if (weakContainer != null && weakContainer.ISOpen)
                        {
                            // The shared static reservation probe is refilled with this bot's ID
                            // and the storage before each check.
                            RootPlayerBotAction.s_tempObjReservation.CharacterID = characterId;
                            RootPlayerBotAction.s_tempObjReservation.Object = storage.gameObject;
                            // A storage is skipped when it is reserved or when any human player is
                            // within 7 units of it.
                            if (!PlayerManager.Current.IsObjectReserved(RootPlayerBotAction.s_tempObjReservation) && !__instance.IsAnyHumanPlayerNear(storage.transform.position, 7f))
                            {
                                // The stand point lies behind the container along its up axis: a
                                // container at (0,0,0) with up (0,0,1) gives (0,0,-d) for stand
                                // distance d.
                                Vector3 standPosition = storage.transform.position - (storage.transform.up * RootPlayerBotAction.s_collectItemStandDistance);
                                // The snapped nav position overwrites standPosition; containers
                                // with no reachable point are skipped.
                                if (__instance.SnapPositionToNav(standPosition, out standPosition))
                                {
                                    RootPlayerBotAction.s_tempPosReservation.CharacterID = characterId;
                                    RootPlayerBotAction.s_tempPosReservation.Position = standPosition;
                                    if (!PlayerManager.Current.IsPositionReserved(RootPlayerBotAction.s_tempPosReservation))
                                    {
                                        float prio = __instance.m_collectItemAction.Prio;
                                        if (DramaManager.CurrentStateEnum == DRAMA_State.SmallCombat)
                                        {
                                            prio = PlayerBotManagerExtended.AddBonusMultiplier(prio, 5.0f);
                                        }

                                        // A true return from the restriction check rejects the
                                        // position; prio and standPosition may also be adjusted by it.
                                        if (!__instance.m_bot.ApplyRestrictionsToRootPosition(ref standPosition, ref prio) && PlayerBotManagerExtended.GetItemsFromStorageContainer(storage, out List<Item>? items))
                                        {
                                            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
                                            {
                                                Item item = items[itemIndex];
                                                // Items without an ItemDataBlock or whose persistent
                                                // ID is blocked never become candidates.
                                                if (item.ItemDataBlock != null && !ItemPriorityData.BlockedItems.Contains(item.ItemDataBlock.persistentID))
                                                {
                                                    bestItem.UpcomingItemGrabStatus = new()
                                                    {
                                                        Item = item,
                                                        Position = standPosition,
                                                        Container = storage,
                                                    };
                                                    bestItem.DeterminePriority();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // With no current grab status the collect action keeps its old targets and
                    // bestAction is unchanged.
                    if (bestItem.CurrentItemGrabStatus != null)
                    {
                        __instance.m_collectItemAction.TargetItem = bestItem.CurrentItemGrabStatus.Item;
                        __instance.m_collectItemAction.TargetContainer = bestItem.CurrentItemGrabStatus.Container;
                        __instance.m_collectItemAction.TargetPosition = bestItem.CurrentItemGrabStatus.Position;
                        // Haste is 2 while the drama state heads to combat or an encounter,
                        // otherwise 0.5.
                        __instance.m_collectItemAction.Haste = DramaManager.GoToCombat || DramaManager.GoToEncounter ? 2f : 0.5f;
                        // Overwriting the ref parameter is how the caller learns that collecting
                        // won.
                        bestAction = __instance.m_collectItemAction;
                    }
                }
            }
            // False always skips the original UpdateActionCollectItem, even when nothing was
            // chosen.
            return false;
        }
    }
}
