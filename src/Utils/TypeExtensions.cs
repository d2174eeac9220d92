/*
 * Tells whether a type is MonoBehaviorFixed or derives from it, directly or through any depth of
 * inheritance.
 */
using BetterBots.Components;
using System;
using UnityEngine;

namespace BetterBots.Utils
{
    public static class TypeExtensions
    {
        public static bool IsTypeMonoBehaviorFixed(Type type)
        {
            if (type == typeof(MonoBehaviorFixed))
                return true;

            if (type.BaseType == typeof(MonoBehaviorFixed) || type.IsSubclassOf(typeof(MonoBehaviorFixed)))
                return true;

            return false;
        }
    }
}
