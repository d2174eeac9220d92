/*
 * Adds the attack descriptor's stance, posture, haste and means to the debug text, with haste and
 * means colored by rich-text tags.
 */
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_Attack : PlayerBotActionDebug<PlayerBotActionAttack>
    {
        protected override void PostAdditionalFields(PlayerBotActionAttack action)
        {
            AppendInformation("Stance", action.m_desc.Stance.ToString());
            AppendInformation("Posture", action.m_desc.Posture.ToString());
            AppendInformation("Haste", "<color=orange>" + action.m_desc.Haste.ToString() + "</color>");
            AppendInformation("Means", "<color=#FFA8A8>" + action.m_desc.Means.ToString() + "</color>");
        }
    }
}
