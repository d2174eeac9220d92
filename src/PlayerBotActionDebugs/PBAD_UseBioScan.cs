/*
 * Adds the bioscan action's state to the debug text.
 */
using Player;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_UseBioScan : PlayerBotActionDebug<PlayerBotActionUseBioscan>
    {
        protected override void PostAdditionalFields(PlayerBotActionUseBioscan action)
        {
            AppendInformation("State", action.m_state.ToString());
        }
    }
}
