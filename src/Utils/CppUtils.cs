/*
 * Copies an IL2CPP list into a new managed List by index, keeping order; an empty source yields an
 * empty list.
 */
using Il2CppSystem.Collections.Generic;

namespace BetterBots.Utils
{
    public static class CppUtils
    {
        public static System.Collections.Generic.List<T> ToList<T>(this List<T> cppList)
        {
            var list = new System.Collections.Generic.List<T>();
            for (int i = 0; i < cppList.Count; ++i)
                list.Add(cppList[i]);
            return list;
        }
    }
}
