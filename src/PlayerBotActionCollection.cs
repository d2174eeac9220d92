/*
 * Resolves the root action's sub-actions into concrete types once, so other code can reach each
 * action without casting again. OnSetupRootAction must run with the root action before any field
 * is read; until then every field is null.
 */
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Player;

namespace BetterBots
{
    /// <summary>
    /// Typed handles to the bot's root actions, each filled from its own action's base.
    /// </summary>
    public class PlayerBotActionCollection
    {
        public PlayerBotActionHighlight HighLight;
        public PlayerBotActionIdle Idle;
        public PlayerBotActionFollow Follow;
        public PlayerBotActionUseBioscan UseBioScan;
        public PlayerBotActionAttack Attack;
        public PlayerBotActionRevive Revive;
        public PlayerBotActionUseEnemyScanner UseEnemyScanner;
        public PlayerBotActionUseEnemyScanner TagEnemies;
        public PlayerBotActionCollectItem CollectItem;
        public PlayerBotActionShareResourcePack ShareResourcePack;

        public void OnSetupRootAction(RootPlayerBotAction rootAction)
        {
            // TryCast yields null when the underlying object is not of the requested type, so a
            // field can stay null after setup.
            HighLight = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionHighlight>();
            Idle = rootAction.m_idleAction.ActionBase.TryCast<PlayerBotActionIdle>();
            Follow = rootAction.m_followLeaderAction.ActionBase.TryCast<PlayerBotActionFollow>();
            UseBioScan = rootAction.m_useBioscanAction.ActionBase.TryCast<PlayerBotActionUseBioscan>();
            Attack = rootAction.m_attackAction.ActionBase.TryCast<PlayerBotActionAttack>();
            Revive = rootAction.m_reviveAction.ActionBase.TryCast<PlayerBotActionRevive>();
            UseEnemyScanner = rootAction.m_useEnemyScannerAction.ActionBase.TryCast<PlayerBotActionUseEnemyScanner>();
            // Tag-enemies is cast to the enemy-scanner type, so both TagEnemies and
            // UseEnemyScanner are handled through PlayerBotActionUseEnemyScanner.
            TagEnemies = rootAction.m_tagEnemiesAction.ActionBase.TryCast<PlayerBotActionUseEnemyScanner>();
            CollectItem = rootAction.m_collectItemAction.ActionBase.TryCast<PlayerBotActionCollectItem>();
            ShareResourcePack = rootAction.m_shareResourceAction.ActionBase.TryCast<PlayerBotActionShareResourcePack>();
        }
    }
}
