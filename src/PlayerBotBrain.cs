/*
 * Gathers one bot's sub-brains and turns their snapshots into yes-or-no decisions about combat,
 * highlighting and revives. Setup binds the agent and builds each sub-brain with a back-reference
 * to this object. It must run before Update or any property, which would otherwise touch null
 * fields. The properties only read stored results, so they reflect the last Update. The ammo
 * helpers read the agent's backpack directly, and the bioscan lookup searches every chained puzzle
 * in the level.
 */
using Agents;
using BetterBots.Data;
using BetterBots.Utils;
using ChainedPuzzles;
using Player;
using System;
using UnityEngine;


namespace BetterBots
{
    public class PlayerBotBrain
    {
        public PB_Revive m_reviveBrain;
        public PB_Damage m_damageBrain;
        public PB_Enemy m_enemyBrain;
        public PB_Friendlies m_friendliesBrain;
        public PB_UnlockResourceContainer m_unlockResourceContainerBrain;

        private PlayerAgent m_agent;
        public PlayerAgent Agent => m_agent;
        public Vector3 EyePosition => m_agent.EyePosition;

        public void Setup(PlayerAgent agent)
        {
            m_agent = agent;
            m_reviveBrain = new PB_Revive(this);
            m_damageBrain = new PB_Damage(this);
            m_enemyBrain = new PB_Enemy(this);
            m_friendliesBrain = new PB_Friendlies(this);
            m_unlockResourceContainerBrain = new PB_UnlockResourceContainer(this);
        }

        public void Update()
        {
            // Order matters for sub-brains that read each other's data: enemy data is fresh for
            // those after it, while friendly data is refreshed only after revive and damage.
            m_enemyBrain.UpdateBrain();
            m_reviveBrain.UpdateBrain();
            m_damageBrain.UpdateBrain();
            m_friendliesBrain.UpdateBrain();
            m_unlockResourceContainerBrain.UpdateBrain();
        }

        public bool IsTakingDamage => m_damageBrain.IsTakingDamage;

        /// <summary>
        /// Returns the bioscan whose scanner requires exactly one player and currently has the
        /// given agent on it; there is no early exit, so if several cores match, the last one found
        /// wins.
        /// </summary>
        public bool TryToGetBioScanOnPlayerAgent(PlayerAgent playerAgent, out CP_Bioscan_Core selectedCore)
        {
            selectedCore = null;
            var localPuzzles = ChainedPuzzleManager.Current.m_instances;
            if (localPuzzles == null)
                return false;

            for (var i = 0; i < localPuzzles.Count; i++)
            {
                var puzzle = localPuzzles[i];
                if (puzzle == null)
                {
                    continue;
                }
                var cores = puzzle.m_chainedPuzzleCores;
                if (cores == null || cores.Count <= 0)
                {
                    continue;
                }

                for (int j = 0; j < cores.Count; j++)
                {
                    if (cores[j] == null)
                    {
                        continue;
                    }

                    var core = cores[j].TryCast<CP_Bioscan_Core>();
                    if (core == null)
                    {
                        continue;
                    }

                    var scanner = core.PlayerScanner.TryCast<CP_PlayerScanner>();
                    if(scanner != null && scanner.ScanPlayersRequired == PlayerRequirement.ExactlyOnePlayer)
                    {
                        if (core.PlayersOnScan.ToList().Contains(playerAgent))
                        {
                            selectedCore = core;
                        }
                    }
                }
            }

            return selectedCore != null;
        }

        public bool ForceBulletsOnly
        {
            get
            {
                // Bullets-only is forced only when some ammo remains; with empty guns it is always
                // false.
                if(HasAmmo())
                {
                    if (IsTakingDamage)
                        return true;

                    if (m_enemyBrain.EnemyDetection.m_amountOfSeenOneShotEnemies > 0)
                        return true;

                    // Example: three visible enemies, none of them one-shot and no damage taken,
                    // force bullets only, while ForceAvoidStance would need a fourth.
                    if (m_enemyBrain.EnemyDetection.m_amountOfSeenEnemies > 2)
                        return true;
                }

                return false;
            }
        }

        public bool ForceAvoidStance
        {
            get
            {
                // Unlike ForceBulletsOnly this ignores ammo, and it needs more than three visible
                // enemies when no other rule fires.
                if (IsTakingDamage)
                    return true;

                if (m_enemyBrain.EnemyDetection.m_amountOfSeenOneShotEnemies > 0)
                    return true;

                if (m_enemyBrain.EnemyDetection.m_amountOfSeenEnemies > 3)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True while any visible aggressive enemy is within 8 units.
        /// </summary>
        public bool RestrictHighlightingItems => m_enemyBrain.EnemyDetection.m_amountOfSeenEnemiesClose > 0;

        /// <summary>
        /// Sums the loaded clip of the matching gear slot with the ammo held in the pack; any other
        /// ammo type gives 0.
        /// </summary>
        public float GetAmmoRel(PlayerBackpack backPack, AmmoType ammoType)
        {
            var ammoInPack = backPack.AmmoStorage.GetAmmoInPack(ammoType);
            switch (ammoType)
            {
                case AmmoType.Standard:
                    var baseAmmo = backPack.AmmoStorage.GetClipAmmoFromSlot(InventorySlot.GearStandard);
                    return baseAmmo + ammoInPack;

                case AmmoType.Special:
                    var specialAmmo = backPack.AmmoStorage.GetClipAmmoFromSlot(InventorySlot.GearSpecial);
                    return specialAmmo + ammoInPack;
            }

            return 0f;
        }

        public bool HasAmmo()
        {
            var backPack = PlayerBackpackManager.GetBackpack(m_agent.Owner);
            // Each slot is checked only if it holds an item, and one slot with ammo left is
            // enough, so an empty standard gun with special ammo still returns true.
            if (backPack.TryGetBackpackItem(InventorySlot.GearStandard, out var _))
            {
                var base_ammo = GetAmmoRel(backPack, AmmoType.Standard);
                if (base_ammo > 0f)
                    return true;
            }

            if (backPack.TryGetBackpackItem(InventorySlot.GearSpecial, out var _))
            {
                var special_ammo = GetAmmoRel(backPack, AmmoType.Special);
                if (special_ammo > 0f)
                    return true;
            }

            return false;
        }

        public bool ReviveRestricted => m_reviveBrain.ReviveIsDangerous;
    }
}
