using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Player;

namespace BetterBots
{
    /// <summary>
    /// Typed handles to the bot's root actions, filled from the highlight action's base.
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
            // Each TryCast gives null unless the highlight action's base is of that exact type, so
            // at most the fields of matching types are set.
            HighLight = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionHighlight>();
            Idle = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionIdle>();
            Follow = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionFollow>();
            UseBioScan = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionUseBioscan>();
            Attack = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionAttack>();
            Revive = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionRevive>();
            UseEnemyScanner = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionUseEnemyScanner>();
            // TagEnemies uses the same type and source as UseEnemyScanner, so both always hold the
            // same value.
            TagEnemies = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionUseEnemyScanner>();
            CollectItem = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionCollectItem>();
            ShareResourcePack = rootAction.m_highlightAction.ActionBase.TryCast<PlayerBotActionShareResourcePack>();
        }
    }
}
