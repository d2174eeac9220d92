/*
 * Chooses which nearby pickup a bot should go for by scoring one candidate at a time. A caller
 * fills UpcomingItemGrabStatus and then calls DeterminePriority. The candidate is dropped if its
 * pickup interaction is unusable, it is out of range, or the bot already holds that inventory
 * slot. Otherwise it is scored by distance, with ammo and health pickups scaled by the team-wide
 * values from PlayerBotManagerExtended. The lowest score seen is kept in BestPriority and its
 * candidate in CurrentItemGrabStatus, so clearing CurrentItemGrabStatus starts a fresh search.
 */
using BetterBots.Managers;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;

namespace BetterBots.Data
{
    public class ItemPriorityData
    {
        /// <summary>
        /// One pickup candidate: the item, the world position used for scoring, and the storage it
        /// was found in.
        /// </summary>
        public class ItemGrabStats
        {
            public LG_ResourceContainer_Storage Container;
            public Item Item;
            public Vector3 Position;
        }

        public PlayerAgent Player;

        public static System.Collections.Generic.List<uint> BlockedItems;

        /// <summary>
        /// Candidate under evaluation; CanGrabItem and IsBackpackSlotTaken dereference it without
        /// checks, which is sound only because DeterminePriority tests it for null first.
        /// </summary>
        public ItemGrabStats UpcomingItemGrabStatus;

        /// <summary>
        /// Best candidate so far; while it is null, the next candidate that passes the checks is
        /// accepted whatever BestPriority holds.
        /// </summary>
        public ItemGrabStats CurrentItemGrabStatus;

        /// <summary>
        /// Score of CurrentItemGrabStatus, where lower is better.
        /// </summary>
        public float BestPriority;

        public ItemPriorityData(PlayerAgent player)
        {
            Player = player;
        }

        /// <summary>
        /// True when the bot's backpack already has an item in the slot the candidate would occupy,
        /// in which case DeterminePriority skips it.
        /// </summary>
        bool IsBackpackSlotTaken()
        {
            var backpack = PlayerBackpackManager.GetBackpack(Player.Owner);
            return backpack.HasBackpackItem(UpcomingItemGrabStatus.Item.ItemDataBlock.inventorySlot);
        }

        public void DeterminePriority()
        {
            if (UpcomingItemGrabStatus == null)
            {
                return;
            }

            if (!CanGrabItem())
            {
                return;
            }

            if (IsBackpackSlotTaken())
            {
                return;
            }

            // The base score is the straight-line distance from the bot to the candidate's stored
            // position, so nearer items score lower.
            float priority = Vector3.Distance(Player.Position, UpcomingItemGrabStatus.Position);
            switch (UpcomingItemGrabStatus.Item.ItemDataBlock.persistentID)
            {
                case 101:
                    // The team ammo ratio moves the divisor from 10 when empty to 4 when full: at
                    // 20 m and a ratio of 0.5, Lerp gives 7 and the score is about 2.86, so low
                    // team ammo makes these pickups look nearer.
                    priority = (priority / Mathf.Lerp(10F, 4F, PlayerBotManagerExtended.GetTotalAmmoRel()));
                    break;

                case 102:
                    // Same scaling with team health, with the divisor running from 5 at zero
                    // health down to 2 at full: 10 m at full health scores 5, and at zero health
                    // scores 2.
                    priority = (priority / Mathf.Lerp(5F, 2F, PlayerBotManagerExtended.GetOverallHealth()));
                    break;
            }

            // The strict comparison keeps the earlier candidate on a tie.
            if (CurrentItemGrabStatus == null || BestPriority > priority)
            {
                BestPriority = priority;
                CurrentItemGrabStatus = UpcomingItemGrabStatus;
            }
        }

        /// <summary>
        /// Needs an active pickup interaction that does not require manual triggering and that this
        /// player may use, a carry or resource-pack slot, and a position within the collect range.
        /// </summary>
        bool CanGrabItem()
        {
            if (UpcomingItemGrabStatus.Item.PickupInteraction == null)
            {
                return false;
            }

            var interaction = UpcomingItemGrabStatus.Item.PickupInteraction;
            if (!interaction.IsActive || interaction.ManualTriggeringOnly || !interaction.PlayerCanInteract(Player))
            {
                return false;
            }

            InventorySlot itemInventorySlot = UpcomingItemGrabStatus.Item.ItemDataBlock.inventorySlot;
            if (itemInventorySlot != InventorySlot.InCarry && itemInventorySlot != InventorySlot.ResourcePack)
            {
                return false;
            }

            // The base range is the game's collect-item search distance; during an endless wave,
            // or for the item whose ID matches AmmoPackWeapon, it is scaled by ten.
            float collectRange = RootPlayerBotAction.s_collectItemSearchDistance;
            if (PlayerBotManagerExtended.HasEndlessWave() || UpcomingItemGrabStatus.Item.ItemDataBlock.persistentID == GameData.GD.Item.AmmoPackWeapon)
            {
                // Extend distance for special pickups, they are really important when needed..
                collectRange *= 10F;
            }

            // The range check uses the item's live transform position, whereas scoring uses the
            // Position stored in the candidate.
            float distance = (UpcomingItemGrabStatus.Item.transform.position - Player.Position).magnitude;
            return distance < collectRange;
        }

        /// <summary>
        /// Fills the shared BlockedItems list with IDs from the game's item data once, before the
        /// class is first used.
        /// </summary>
        static ItemPriorityData()
        {
            BlockedItems = new System.Collections.Generic.List<uint>();
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_GlowStick);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_GlowStick_Christmas);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_GlowStick_Halloween);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_GlowStick_Yellow);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_Syringe_Health);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_Syringe_MeleeBuff);
            BlockedItems.Add(GameData.GD.Item.CONSUMABLE_FlashlightMedium);
        }
    }
}
