/*
 * Adds the collect action's state and target item to the debug text, plus the target container's
 * status and name when one is set.
 */
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_CollectItem : PlayerBotActionDebug<PlayerBotActionCollectItem>
    {
        protected override void PostAdditionalFields(PlayerBotActionCollectItem action)
        {
            AppendInformation("State", action.m_state.ToString());

            if (action.m_desc.TargetItem != null)
                AppendInformation("TargetItem", "<color=yellow>" + action.m_desc.TargetItem.PublicName + "</color>");
            else
                AppendInformation("TargetItem", "<color=red>NONE</color>");

            // The container lines appear only when a container is targeted.
            if (action.m_desc.TargetContainer != null)
            {
                AppendInformation("TargetContainer Status", action.m_desc.TargetContainer.m_core.Status.ToString());
                AppendInformation("TargetContainer Name", action.m_desc.TargetContainer.name.ToString());
            }
        }
    }
}
