/*
 * Three subclasses of the generic PlayerBotActionDebug each supply a suffix string for one bot
 * action type: attack, follow and item collection. Each suffix is a run of lines that start with a
 * newline and a tab and read fields of the action's descriptor or state. Some values are wrapped
 * in rich-text color tags.
 */
using Player;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PlayerBotActionDebugAttack : PlayerBotActionDebug<PlayerBotActionAttack>
    {
        protected override string GetSuffixDebugInformation(PlayerBotActionAttack action)
        {
            // The angle-bracket color tags stay in the returned text as markup.
            return
                $"\n\tPosture: {action.m_desc.Posture}"  +
                $"\n\tStance : {action.m_desc.Stance}"    +
                $"\n\tHaste : <color=orange>{action.m_desc.Haste}</color>" +
                $"\n\tMeans : <color=#FFA8A8>{action.m_desc.Means}</color>";
            
        }
    }

    public class PlayerBotActionDebugFollow : PlayerBotActionDebug<PlayerBotActionFollow>
    {
        protected override string GetSuffixDebugInformation(PlayerBotActionFollow action)
        {
            // State is read from the action itself, and the other values come from its descriptor
            // m_desc.
            return
                $"\n\tState : {action.m_state}" +
                $"\n\tClient : {action.m_desc.Client.Owner.NickName}" +
                $"\n\tMaxDistance : {action.m_desc.MaxDistance}" +
                $"\n\tFormationPrio: {action.m_desc.FormationPrio}";

        }
    }   

    public class PlayerBotActionDebugCollectItem : PlayerBotActionDebug<PlayerBotActionCollectItem>
    {
        protected override string GetSuffixDebugInformation(PlayerBotActionCollectItem action)
        {
            return 
                $"\n\tState : {action.m_state}" +
                $"\n\tTargetItem : <color=yellow>{action.m_desc.TargetItem.PublicName}</color>" +
                $"\n\tTargetContainer Status : {action.m_desc.TargetContainer.m_core.Status}";

        }
    }
}
