/*
 * Holds shared bot helpers: team-wide ammo and health averages, weapon and action lookups on bots,
 * and a registry of BotRecorder instances. Awake must run first, since it creates the registry and
 * the bullet layer mask. Each Update scans the human players' visible pings, finds weakly locked
 * storage containers near each ping, and hands the unlock to the nearest idle registered bot able
 * to open it. The registry is used both to pick that bot and to skip containers some bot is
 * already unlocking. The loud-state flag timestamps its switch-on, so callers can tell that combat
 * has only just begun.
 */
using BetterBots.Components;
using BetterBots.Utils;
using GameData;
using Gear;
using LevelGeneration;
using Player;
using SNetwork;
using System;
using UnityEngine;
using Agents;

namespace BetterBots.Managers
{
    public static partial class PlayerBotManagerExtended
    {
        /// <summary>
        /// Time.time when HasLoudStateEnter last changed from false to true; it is only read while
        /// m_hasLoudStateEnter is set.
        /// </summary>
        private static float m_loudStateEnter;
        private static bool m_hasLoudStateEnter;

        /// <summary>
        /// Layer mask built in Awake from the listed layer names; it stays zero until then.
        /// </summary>
        public static int MASK_BULLET_RAY_BOTS;

        public static bool SkipWarpSound = false;
        public static bool USE_MASK_BULLETS_RAY_BOTS;

        /// <summary>
        /// Bots that can be given forced unlocks; it is null until Awake runs, so Awake must come
        /// before registration and before Update.
        /// </summary>
        private static System.Collections.Generic.List<BotRecorder> m_botRecorders;

        public static void Awake()
        {
            m_botRecorders = new System.Collections.Generic.List<BotRecorder>();
            MASK_BULLET_RAY_BOTS = LayerManager.Current.GetMask(new[]
                {
                "Default",
                "Default_NoGraph",
                "Default_BlockGraph",
                "EnemyDamagable",
                "ProjectileBlocker",
                "Dynamic"
                });

            BBLog.Message("PlayerBotManagerExtended, Awake");
        }

        /// <summary>
        /// A bot on a ladder counts as busy from its locomotion state alone; otherwise it is busy
        /// when any listed action type is queued or running.
        /// </summary>
        public static bool IsBotCurrentlyBusyWithAction(PlayerAIBot bot)
        {
            if (bot.Agent.Sync.m_locomotionData.State == PlayerLocomotion.PLOC_State.Ladder)
            {
                return true;
            }

            // Thia could be dangerous, logic might differ slightly between actions.. but the assumption is that if we are current performing an action..
            bool isPerformingAction = bot.TryGetActionDescriptor<PlayerBotActionUseLadder.Descriptor>(queued: true, active: true, out var ladder);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionUseEnemyScanner.Descriptor>(queued: true, active: true, out var enemyScanner);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionUseGlueGun.Descriptor>(queued: true, active: true, out var glueGunAction);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionUseLockMelter.Descriptor>(queued: true, active: true, out var lockMelterAction);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionShareResourcePack.Descriptor>(queued: true, active: true, out var shareAmmoAction);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionGatherDeployables.Descriptor>(queued: true, active: true, out var gatherDeployableAction);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionThrowItem.Descriptor>(queued: true, active: true, out var throwItem);
            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionCollectItem.Descriptor>(queued: true, active: true, out var collectItem);

            isPerformingAction |= bot.TryGetActionDescriptor<PlayerBotActionDeploySentryGun.Descriptor>(queued: true, active: true, out var deploySentry) ||
                                    bot.TryGetActionDescriptor<PlayerBotActionDeployTripMine.Descriptor>(queued: true, active: true, out var deployTripmine);


            return isPerformingAction;
        }

        public static void Start()
        {
        }

        public static void Update()
        {
            UpdateForcedUnlockObjective();
        }

        /// <summary>
        /// Scales up by a fraction of the value: 100 with 0.25 gives 125.
        /// </summary>
        public static float AddBonusMultiplier(float originalValue, float multiplier)
        {
            float bonusValue = originalValue * multiplier;
            return originalValue + bonusValue;
        }

        /// <summary>
        /// Mirror of AddBonusMultiplier: 100 with 0.25 gives 75.
        /// </summary>
        public static float SubtractBonusMultiplier(float originalValue, float multiplier)
        {
            float bonusValue = originalValue * multiplier;
            return originalValue - bonusValue;
        }

        #region "Unlock storage introduction"
        /// <summary>
        /// Four ping slots are read, one per player index; pings that are hidden or were placed by
        /// a bot are ignored, so only human pings can trigger unlocks.
        /// </summary>
        private static void UpdateForcedUnlockObjective()
        {
            SyncedNavMarkerWrapper[] playerPings = GuiManager.Current.m_playerPings;
            for (int i = 0; i < 4; i++)
            {
                if (!playerPings[i].NavMarkerIsVisible())
                {
                    continue;
                }

                if (IsPlayerSlotIndexBot(playerPings[i].m_playerIndex))
                {
                    continue;
                }

                // Any ping target within 10 units of the marker is considered, not only the object
                // the ping landed on.
                Collider[] possibleTargets = Physics.OverlapSphere(playerPings[i].transform.position, 10F, LayerManager.MASK_PING_TARGET);
                if (possibleTargets.Length == 0)
                {
                    continue;
                }

                // Every collider near the ping is tried, so several containers around one ping are
                // each considered.
                for (int pingTargetIndex = 0; pingTargetIndex < possibleTargets.Length; pingTargetIndex++)
                {
                    // Colliders can sit on child objects, so the container is looked up along the
                    // parent chain.
                    var weakStorageToUnlock = possibleTargets[pingTargetIndex].gameObject.GetComponentInParent<LG_WeakResourceContainer>();
                    if (// Do we have a storage with locks?
                        weakStorageToUnlock != null && weakStorageToUnlock.m_weakLock != null &&
                        // Does it have a lock type?
                        weakStorageToUnlock.m_weakLock.m_lockType != eWeakLockType.None &&
                        // Make sure only one bot try to unlock it..
                         !IsObjectReservedForUnlockAction(weakStorageToUnlock.gameObject) &&
                        // Find the closest bot with the needed interactionType..
                         TryToGetClosestPlayerBotToStorage(weakStorageToUnlock.gameObject, weakStorageToUnlock.m_weakLock.m_lockType, out var botRecorder))
                    {
                        // Only containers with a real lock type that no bot is already working on
                        // reach this point, and the chosen bot is told which lock type it faces.
                        botRecorder.ForceUnlockAction(weakStorageToUnlock, weakStorageToUnlock.m_weakLock.m_lockType);
                    }
                }
            }
        }

        /// <summary>
        /// A container counts as reserved while any registered bot with a root action has an
        /// unterminated unlock action that targets this object.
        /// </summary>
        public static bool IsObjectReservedForUnlockAction(GameObject gameObject)
        {
            for (int botRecorderIndex = 0; botRecorderIndex < m_botRecorders.Count; botRecorderIndex++)
            {
                BotRecorder botRecorder = m_botRecorders[botRecorderIndex];
                if (botRecorder.HasRootAction && !botRecorder.RootAction.m_unlockAction.IsTerminated() &&
                    botRecorder.RootAction.m_unlockAction.TargetGO == gameObject)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A candidate must have a root action, be alive, and have no unfinished unlock action.
        /// Melee locks are open to any such bot, while other lock types need lock melters. The
        /// nearest bot wins, and a tie keeps the earlier bot in the registry.
        /// </summary>
        static bool TryToGetClosestPlayerBotToStorage(GameObject storage, eWeakLockType lockType, out BotRecorder bestBotRecorder)
        {
            bestBotRecorder = null;
            float bestDist = 0;

            for (int botRecorderIndex = 0; botRecorderIndex < m_botRecorders.Count; botRecorderIndex++)
            {
                BotRecorder botRecorder = m_botRecorders[botRecorderIndex];
                if (botRecorder.HasRootAction && botRecorder.Agent.Alive && botRecorder.RootAction.m_unlockAction.IsTerminated())
                {
                    if (lockType == eWeakLockType.Melee || botRecorder.HasLockMelters())
                    {
                        float distanceBotToUnlockObject = Vector3.Distance(botRecorder.Agent.Position, storage.transform.position);
                        if (bestBotRecorder == null || bestDist > distanceBotToUnlockObject)
                        {
                            bestBotRecorder = botRecorder;
                            bestDist = distanceBotToUnlockObject;
                        }
                    }
                }
            }

            return bestBotRecorder != null;
        }
        #endregion

        #region "Extra game checks"
        public static void FixedUpdate()
        {
        }

        public static void LateUpdate()
        {
        }

        /// <summary>
        /// A survival wave with a negative population total is treated as endless; other events, or
        /// a missing event list, give false.
        /// </summary>
        public static bool HasEndlessWave()
        {
            if (Mastermind.Current.m_events == null)
            {
                return false;
            }

            foreach (var mastermindEvent in Mastermind.Current.m_events)
            {
                if (mastermindEvent.EventType == eMastermindEventType.ActiveEnemyWave)
                {
                    var survivalWave = mastermindEvent.TryCast<SurvivalWave>();
                    if (survivalWave != null && survivalWave.m_settings.m_populationPointsTotal < 0F)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region "Dangerous state"
        public static bool HasLoudStateEnter
        {
            get => m_hasLoudStateEnter;
            // Only the change from false to true stamps the time, so setting true again does not
            // restart the window.
            set
            {
                if (m_hasLoudStateEnter != value)
                {
                    m_hasLoudStateEnter = value;

                    if (m_hasLoudStateEnter)
                    {
                        m_loudStateEnter = Time.time;
                    }
                }
            }
        }

        /// <summary>
        /// True for three seconds after the loud state began: if it was entered at t=50, this reads
        /// true until just before t=53.
        /// </summary>
        public static bool LoudStateIsEarlyToMelee => m_hasLoudStateEnter && m_loudStateEnter + 3F > Time.time;
        #endregion

        #region "Player Manager specials"
        /// <summary>
        /// Returns whether the first agent in the level with that slot index is a bot; an unmatched
        /// slot gives false.
        /// </summary>
        public static bool IsPlayerSlotIndexBot(int playerSlotIndex)
        {
            for (int playerIndex = 0; playerIndex < PlayerManager.PlayerAgentsInLevel.Count; playerIndex++)
            {
                PlayerAgent player = PlayerManager.PlayerAgentsInLevel[playerIndex];
                if (player != null && player.PlayerSlotIndex == playerSlotIndex)
                {
                    return player.Owner.IsBot;
                }
            }

            return false;
        }

        /// <summary>
        /// Registration ignores duplicates, so each recorder appears once in the unlock search.
        /// </summary>
        public static void RegisterBotRecorder(BotRecorder botRecorder)
        {
            if (!m_botRecorders.Contains(botRecorder))
            {
                m_botRecorders.Add(botRecorder);
            }
        }

        public static void DeRegisterBotRecorder(BotRecorder botRecorder)
        {
            if (m_botRecorders.Contains(botRecorder))
            {
                m_botRecorders.Remove(botRecorder);
            }
        }

        /// <summary>
        /// Adds the pack amount to the clip of the gear slot that uses that ammo type; any other
        /// ammo type returns 0, without counting pack ammo.
        /// </summary>
        public static float GetAmmoRel(PlayerBackpack backPack, AmmoType ammoType)
        {
            float ammoRel = backPack.AmmoStorage.GetAmmoInPack(ammoType);

            switch (ammoType)
            {
                case AmmoType.Standard:
                    {
                        ammoRel += backPack.AmmoStorage.GetClipAmmoFromSlot(InventorySlot.GearStandard);
                        break;
                    }

                case AmmoType.Special:
                    {
                        ammoRel += backPack.AmmoStorage.GetClipAmmoFromSlot(InventorySlot.GearSpecial);
                        break;
                    }

                default:
                    return 0F;
            }

            return ammoRel;
        }

        /// <summary>
        /// Walks from backpack item to equippable, weapon component and synced bullet weapon in
        /// turn; if any step is missing, it returns false with weapon null.
        /// </summary>
        public static bool TryGetBulletWeapon(PlayerBackpack playerBackpack, InventorySlot slot, out BulletWeaponSynced weapon)
        {
            weapon = null;

            if (playerBackpack.TryGetBackpackItem(slot, out var backPackItem) && backPackItem.Instance != null)
            {
                var itemToCompare = backPackItem.Instance.TryCast<ItemEquippable>();
                if (itemToCompare != null)
                {
                    if (itemToCompare.IsWeapon)
                    {
                        if (itemToCompare.WeaponComp != null)
                        {
                            weapon = itemToCompare.WeaponComp.TryCast<BulletWeaponSynced>();
                            if (weapon != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads only the melee slot, and is true when its equippable is a third-person melee
        /// weapon.
        /// </summary>
        public static bool TryGetBestMeleeWeapon(PlayerBackpack playerBackpack, out MeleeWeaponThirdPerson weapon)
        {
            weapon = null;

            if (playerBackpack.TryGetBackpackItem(InventorySlot.GearMelee, out BackpackItem backPackItem) && backPackItem.Instance != null)
            {
                var itemToCompare = backPackItem.Instance.TryCast<ItemEquippable>();
                if (itemToCompare != null)
                {
                    weapon = itemToCompare.TryCast<MeleeWeaponThirdPerson>();
                    return weapon != null;
                }
            }

            return false;
        }

        /// <summary>
        /// Works in two passes. The first picks the weapon with the most ammo left in its clip,
        /// checking special before main, so main must be strictly higher to win. Only when both
        /// clips are empty does the second pass pick the one with the most relative ammo in the
        /// pack. For example, clips of 0.5 and 0.5 pick special; clips of 0 and 0 with packs of 0.2
        /// and 0.6 pick the 0.6 one. It returns false when every value checked is zero.
        /// </summary>
        public static bool TryToGetBestWeapon(PlayerAgent playerAgent, out ItemEquippable bestItemToUse)
        {
            bestItemToUse = null;
            // The return value of TryGetBackpack is not used; the null check on the backpack
            // decides instead.
            PlayerBackpackManager.TryGetBackpack(playerAgent.Owner, out var playerBackpack);
            if (playerBackpack == null)
            {
                return false;
            }

            float highestClipsRel = 0;
            float highestBulletInPackRel = 0;

            bool hasMainWeaponBullets = TryGetBulletWeapon(playerBackpack, InventorySlot.GearStandard, out var mainWeaponBulletWeapon);
            bool hasSpecialWeaponBullets = TryGetBulletWeapon(playerBackpack, InventorySlot.GearSpecial, out var specialWeaponBulletWeapon);

            if (hasSpecialWeaponBullets)
            {
                CompareBulletWeapon(playerBackpack, specialWeaponBulletWeapon, false, ref bestItemToUse, ref highestClipsRel, ref highestBulletInPackRel);
            }

            if (hasMainWeaponBullets)
            {
                CompareBulletWeapon(playerBackpack, mainWeaponBulletWeapon, false, ref bestItemToUse, ref highestClipsRel, ref highestBulletInPackRel);
            }

            if (bestItemToUse == null)
            {
                if (hasSpecialWeaponBullets)
                {
                    CompareBulletWeapon(playerBackpack, specialWeaponBulletWeapon, true, ref bestItemToUse, ref highestClipsRel, ref highestBulletInPackRel);
                }

                if (hasMainWeaponBullets)
                {
                    CompareBulletWeapon(playerBackpack, mainWeaponBulletWeapon, true, ref bestItemToUse, ref highestClipsRel, ref highestBulletInPackRel);
                }
            }

            return bestItemToUse != null;
        }

        /// <summary>
        /// Updates the running best only on a strictly higher, non-zero value of the measure chosen
        /// by ignoreClip, so successive calls for several weapons build up a maximum.
        /// </summary>
        static void CompareBulletWeapon(PlayerBackpack playerBackpack, BulletWeaponSynced bulletWeapon, bool ignoreClip, ref ItemEquippable bestitemEquippable, ref float highestClipsRel, ref float highestBulletInPackRel)
        {
            float currentClipAmmo = bulletWeapon.GetCurrentClipRel();
            float bulletsInPack = playerBackpack.AmmoStorage.GetBulletsRelInPack(bulletWeapon.AmmoType);

            if (ignoreClip)
            {
                if (bulletsInPack > 0 && bulletsInPack > highestBulletInPackRel)
                {
                    bestitemEquippable = bulletWeapon;
                    highestBulletInPackRel = bulletsInPack;
                }
            }
            else
            {
                if (currentClipAmmo > 0 && currentClipAmmo > highestClipsRel)
                {
                    bestitemEquippable = bulletWeapon;
                    highestClipsRel = currentClipAmmo;
                }
            }
        }

        /// <summary>
        /// Agents without a PlayerAIBot component give false.
        /// </summary>
        public static bool TryGetActionDescriptor<PAD>(this PlayerAgent playerAgent, bool queued, bool active, out PAD targetDesc) where PAD : PlayerBotActionBase.Descriptor
        {
            targetDesc = default;
            PlayerAIBot bot = playerAgent.gameObject.GetComponent<PlayerAIBot>();
            return bot != null && bot.TryGetActionDescriptor<PAD>(queued, active, out targetDesc);
        }

        /// <summary>
        /// Queued actions are searched before running ones, and the first descriptor that casts to
        /// PAD is returned, so a queued match wins over an active one.
        /// </summary>
        public static bool TryGetActionDescriptor<PAD>(this PlayerAIBot bot, bool queued, bool active, out PAD targetDesc) where PAD : PlayerBotActionBase.Descriptor
        {
            targetDesc = default;
            if (bot == null)
            {
                return false;
            }

            if (queued)
            {
                for (int queuedIndex = 0; queuedIndex < bot.m_queuedActions.Count; queuedIndex++)
                {
                    var queuedDescriptor = bot.m_queuedActions[queuedIndex];
                    if (queuedDescriptor != null)
                    {
                        PAD castedDescriptor = queuedDescriptor.TryCast<PAD>();
                        if (castedDescriptor != null)
                        {
                            targetDesc = castedDescriptor;
                            return true;
                        }
                    }
                }
            }

            if (active)
            {
                for (int actionIndex = 0; actionIndex < bot.m_actions.Count; actionIndex++)
                {
                    var activeAction = bot.m_actions[actionIndex];
                    if (activeAction != null && activeAction.DescBase != null)
                    {
                        PAD castedDescriptor = activeAction.DescBase.TryCast<PAD>();
                        if (castedDescriptor != null)
                        {
                            targetDesc = castedDescriptor;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Averages the pack ratio over every standard and special weapon held by anyone in the
        /// level. One player with standard 1.0 and special 0.5, plus one with only standard 0.0,
        /// gives 1.5 / 3 = 0.5.
        /// </summary>
        public static float GetTotalAmmoRel()
        {
            int numberOfWeapons = 0;
            float totalAmmoRel = 0;
            for (int playerIndex = 0; playerIndex < PlayerManager.PlayerAgentsInLevel.Count; playerIndex++)
            {
                PlayerBackpack playerBackPack = PlayerBackpackManager.GetBackpack(PlayerManager.PlayerAgentsInLevel[playerIndex].Owner);

                if (playerBackPack.TryGetBackpackItem(InventorySlot.GearStandard, out var mainWeaponBackPackItem))
                {
                    numberOfWeapons++;
                    totalAmmoRel += playerBackPack.AmmoStorage.StandardAmmo.RelInPack;
                }

                if (playerBackPack.TryGetBackpackItem(InventorySlot.GearSpecial, out var specialWeaponBackPackItem))
                {
                    numberOfWeapons++;
                    totalAmmoRel += playerBackPack.AmmoStorage.SpecialAmmo.RelInPack;
                }
            }

            totalAmmoRel /= numberOfWeapons;
            return totalAmmoRel;
        }

        /// <summary>
        /// Mean health ratio over the non-null agents: 1.0 and 0.5 give 0.75.
        /// </summary>
        public static float GetOverallHealth()
        {
            float currentValue = 0.0F, maxValue = 0.0F;
            var playerAgentList = PlayerManager.PlayerAgentsInLevel;
            if (playerAgentList.Count > 0)
            {
                for (int i = 0; i < playerAgentList.Count; i++)
                {
                    var player = playerAgentList[i];
                    if (player != null)
                    {
                        currentValue += player.Damage.GetHealthRel();
                        maxValue++;
                    }
                }
            }

            return currentValue / maxValue;
        }

        /// <summary>
        /// Finds the nearest living human to sourcePlayer, skipping the source itself and any bots;
        /// it returns false when there is none.
        /// </summary>
        public static bool TryToGetClosestPlayerAgentToPlayer(PlayerAgent sourcePlayer, out PlayerAgent otherPlayer)
        {
            otherPlayer = null;

            var allPlayers = PlayerManager.PlayerAgentsInLevel;

            bool wasSet = false;
            float bestDist = 0;
            for (int playerIndex = 0; playerIndex < allPlayers.Count; playerIndex++)
            {
                PlayerAgent playerToTest = allPlayers[playerIndex];
                if (playerToTest.GetInstanceID() == sourcePlayer.GetInstanceID())
                {
                    continue;
                }

                if (playerToTest.Owner.IsBot || !playerToTest.Alive)
                {
                    continue;
                }

                float dist = Vector3.Distance(playerToTest.Position, sourcePlayer.Position);
                if (!wasSet || dist < bestDist)
                {
                    otherPlayer = playerToTest;
                    bestDist = dist;
                    wasSet = true;
                }
            }

            return wasSet;
        }
        #endregion

        #region "Actions miscs"

        /// <summary>
        /// Collects items whose non-trigger colliders lie within 2 units of the storage and whose
        /// position falls inside one of the storage's box colliders. The inner break stops one
        /// collider from adding its item again when boxes overlap. If the storage has no child box
        /// collider, the list stays empty.
        /// </summary>
        public static bool GetItemsFromStorageContainer(LG_ResourceContainer_Storage storage, out System.Collections.Generic.List<Item> storageItems)
        {
            storageItems = new System.Collections.Generic.List<Item>();
            var boundaries = storage.GetComponentsInChildren<BoxCollider>();
            if (boundaries != null && boundaries.Count > 0)
            {
                var colliders = Physics.OverlapSphere(storage.transform.position, 2F, LayerManager.MASK_APPLY_CARRY_ITEM, QueryTriggerInteraction.Ignore);
                if (colliders.Length > 0)
                {
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        Item itemWithin = colliders[i].GetComponentInParent<Item>();
                        if (itemWithin != null)
                        {
                            for (int boundaryIndex = 0; boundaryIndex < boundaries.Count; boundaryIndex++)
                            {
                                if (boundaries[boundaryIndex].bounds.Contains(itemWithin.transform.position))
                                {
                                    storageItems.Add(itemWithin);
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            return storageItems.Count > 0;
        }

        /// <summary>
        /// A higher return means a more wanted item; IDs not listed score 0.
        /// </summary>
        public static int PriorityBasedOnItem(uint itemID)
        {
            switch (itemID)
            {
                // Ammo pickup
                case 101:
                    return 10;

                case 127:
                    return 9;

                // Health pickup
                case 102:
                    return 8;

                case 132:
                    return 7;

                default:
                    return 0;
            }
        }
        #endregion
    }
}
