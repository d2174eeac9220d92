/*
 * Adds the carry action's state, target item and descriptor settings to the debug text.
 */
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_CarryExpeditionItem : PlayerBotActionDebug<PlayerBotActionCarryExpeditionItem>
    {
        protected override void PostAdditionalFields(PlayerBotActionCarryExpeditionItem action)
        {
            // With no descriptor, only the base status lines remain.
            if (action.m_desc == null)
                return;

            AppendColorInformation("State", Color.yellow, action.m_state.ToString());

            // A missing target prints a red NONE instead of failing on the name.
            if (action.m_desc.TargetItem != null)
                AppendInformation("TargetItem", "<color=yellow>" + action.m_desc.TargetItem.PublicName + "</color>");
            else
                AppendInformation("TargetItem", "<color=red>NONE</color>");

            AppendInformation("AllowIdleDrop", action.m_desc.AllowIdleDrop.ToString());
            AppendInformation("MaxLeaderDistance", action.m_desc.MaxLeaderDistance.ToString());
            AppendInformation("HoldPrio", action.m_desc.HoldPrio.ToString());
        }
    }
}
