/*
 * Adds the melee descriptor's state, strike and charge flag to the debug text, with the time
 * elapsed since m_chargeStartTime.
 */
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_Melee : PlayerBotActionDebug<PlayerBotActionMelee>
    {
        protected override void PostAdditionalFields(PlayerBotActionMelee action)
        {
            AppendInformation("State", action.m_desc.State.ToString());
            AppendInformation("Strike", action.m_desc.Strike.ToString());
            AppendInformation("IsCharged", action.m_desc.IsCharged.ToString());

            // Negative spans are clamped to zero. For example, a start of 12.5 at a time of 14
            // shows 1.5.
            float duration = Mathf.Max(Time.time - action.m_chargeStartTime, 0f);

            AppendInformation("ChargeDuraction", duration.ToString());
        }
    }
}
