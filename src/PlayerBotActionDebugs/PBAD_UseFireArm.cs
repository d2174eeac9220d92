/*
 * Adds firearm-action flags to the debug text, each one green when true and red when false.
 */
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public class PBAD_UseFireArm : PlayerBotActionDebug<PlayerBotActionUseFirearm>
    {
        protected override void PostAdditionalFields(PlayerBotActionUseFirearm action)
        {
            // TestFriendlyFire is called on the live action each time the text is built.
            var friendlyFire = action.TestFriendlyFire();
            AppendColorInformation("TestFriendlyFire", friendlyFire ? Color.green : Color.red, friendlyFire);

            AppendColorInformation("OpenFire", action.m_desc.OpenFire ? Color.green : Color.red, action.m_desc.OpenFire);
            // This line shows whether a look action exists, rather than a boolean.
            AppendColorInformation("m_lookAction", (action.m_lookAction != null) ? Color.green : Color.red, action.m_lookAction != null ? "Active" : "Not Active");
            AppendColorInformation("m_aimIsBlending", (action.m_agent.SyncIK.m_aimIsBlending) ? Color.green : Color.red, action.m_agent.SyncIK.m_aimIsBlending);
            AppendColorInformation("requireVisibility", action.m_desc.requireVisibility ? Color.green : Color.red, action.m_desc.requireVisibility);
        }
    }
}
