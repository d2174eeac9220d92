/*
 * Formats a bot action's descriptor status, required layers and priority into indented debug text,
 * coloring the priority orange.
 */
using Player;

namespace BetterBots.PlayerActionBotDescriptors
{
    public abstract class PlayerBotActionDebugBase
    {
        public virtual string GetDebugInformation(PlayerBotActionBase actionBase)
        {
            // Each entry opens with a newline and tab, so the text starts on a fresh line.
            return "\n\tStatus : " + actionBase.m_descBase.Status.ToString() +
                "\n\tRequiredLayers : " + actionBase.m_descBase.RequiredLayers.ToString() +
                "\n\tPriority : <color=orange>" + actionBase.m_descBase.Prio.ToString() +"</color>";
        }
    }
}
