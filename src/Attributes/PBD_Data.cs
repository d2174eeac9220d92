/*
 * Class attribute, allowed once per class, that tags the class with one PlayerBotActionType value.
 */
using System;

namespace BetterBots.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PBD_Data : Attribute
    {
        public PlayerBotActionDebugs.PlayerBotActionType ActionType;
    }
}
