/*
 * Builds a rich-text debug string describing a bot action. PrintFields clears the message, appends
 * the action name as a title, then appends the descriptor's status and priority. The generic
 * subclass seals PrintFields, casts the action to its own type, and calls PostAdditionalFields so
 * that each subclass can append its own lines. Message is read after PrintFields.
 */
using Player;
using System;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public abstract class PlayerBotActionDebugBase
    {
        /// <summary>
        /// The base returns no type and a placeholder name; PlayerBotActionDebug&lt;PA&gt; supplies
        /// both from PA.
        /// </summary>
        public virtual Il2CppSystem.Type ActionType => null;
        public virtual string ActionName => "UNKNOWN";

        /// <summary>
        /// The message is kept between calls and cleared at the start of each PrintFields.
        /// </summary>
        string m_currentMessage;


        public virtual void PrintFields(PlayerBotActionBase actionBase)
        {
            ResetMessage();
            SetTitle(ActionName);
            PrintBaseFields(actionBase);
        }

        protected void PrintBaseFields(PlayerBotActionBase actionBase)
        {
            if (actionBase.m_descBase != null)
            {
                AppendInformation("Status", actionBase.m_descBase.Status.ToString());
                AppendInformation("Priority", "<color=orange>" + actionBase.m_descBase.Prio.ToString() + "</color>");
            }
            else
            {
                AppendErrorInformation("Action Descriptor is null!!");
            }
        }

        /// <summary>
        /// The title is indented one tab and fields two, so the output nests under the action name.
        /// </summary>
        void SetTitle(string title) => m_currentMessage += "\n\t" + title;

        void ResetMessage() => m_currentMessage = string.Empty;

        protected void AppendInformation(string fieldName, string information) => m_currentMessage += "\n\t\t" + fieldName + " : " + information;

        /// <summary>
        /// informationObject must be non-null, because its ToString is called directly.
        /// </summary>
        protected void AppendInformation(string fieldName, object informationObject) => AppendInformation(fieldName, informationObject.ToString());

        /// <summary>
        /// ToHtmlStringRGBA gives eight hex digits: Color.red becomes FF0000FF, so the tag reads
        /// &lt;color=#FF0000FF&gt;.
        /// </summary>
        protected void AppendColorInformation(string fieldName, Color color, string information) => m_currentMessage += "\n\t\t" + fieldName + " : <color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + information + "</color>";
        
        protected void AppendColorInformation(string fieldName, Color color, object informationObj) => AppendColorInformation(fieldName, color, informationObj.ToString());

        protected void AppendErrorInformation(string information) => m_currentMessage += "\n\t\t<color=red>" + information + "</color>";

        public string Message { get => m_currentMessage; }
    }

    public class PlayerBotActionDebug<PA> : PlayerBotActionDebugBase where PA : PlayerBotActionBase
    {
        public override Il2CppSystem.Type ActionType => Il2CppInterop.Runtime.Il2CppType.Of<PA>();

        public override string ActionName => Il2CppInterop.Runtime.Il2CppType.Of<PA>().Name;

        /// <summary>
        /// Sealed so that subclasses extend the output only through PostAdditionalFields.
        /// </summary>
        public sealed override void PrintFields(PlayerBotActionBase actionBase)
        {
            base.PrintFields(actionBase);
            // TryCast hands the hook null when the action is not a PA.
            this.PostAdditionalFields(actionBase.TryCast<PA>());
        }

        protected virtual void PostAdditionalFields(PA action) { }

        /// <summary>
        /// Lines appended after the base debug text; none by default.
        /// </summary>
        protected virtual string GetSuffixDebugInformation(PA action) => string.Empty;
    }
}
