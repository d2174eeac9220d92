/*
 * Adds the follow action's state, the client's owner, the maximum distance and the formation
 * priority to the debug text.
 */
using Player;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_Follow : PlayerBotActionDebug<PlayerBotActionFollow>
    {
        protected override void PostAdditionalFields(PlayerBotActionFollow action)
        {
            AppendInformation("State", action.m_state.ToString());
            AppendInformation("Client", action.m_desc.Client.Owner.ToString());
            AppendInformation("MaxDistance", action.m_desc.MaxDistance.ToString());
            AppendInformation("FormationPrio", action.m_desc.FormationPrio.ToString());
        }
    }
}
