// Stand-in for Il2CppInterop and the Il2CppSystem types it generates: managed objects cast with
// TryCast/Cast, one Il2CppSystem.Type per runtime type, lists, dictionaries, arrays, actions and
// enumerators thin over the .NET ones, and the class injector's record of registered types.
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>
    /// Base of every object that crosses into IL2CPP.
    /// </summary>
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        public T Cast<T>() where T : Il2CppObjectBase => (T)this;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>
    /// An IL2CPP array: Length, Count and an indexer over a managed array.
    /// </summary>
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        private readonly T[] m_items;

        public Il2CppArrayBase(T[] items)
        {
            m_items = items;
        }

        public int Length => m_items.Length;
        public int Count => m_items.Length;
        public T this[int index] => m_items[index];

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();

        public static implicit operator T[](Il2CppArrayBase<T> array) => array?.m_items;
        public static implicit operator Il2CppArrayBase<T>(T[] items) => new Il2CppArrayBase<T>(items);
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => Il2CppSystem.Type.For(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        /// <summary>
        /// Every type registered so far, in registration order.
        /// </summary>
        public static readonly List<System.Type> RegisteredTypes = new List<System.Type>();

        public static void RegisterTypeInIl2Cpp<T>() where T : class
        {
            if (!RegisteredTypes.Contains(typeof(T)))
            {
                RegisteredTypes.Add(typeof(T));
            }
        }
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    /// <summary>
    /// Keeps a member out of the IL2CPP side of an injected class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class HideFromIl2CppAttribute : System.Attribute
    {
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public Type GetIl2CppType() => Type.For(GetType());
    }

    /// <summary>
    /// One instance per runtime type, so types compare by reference.
    /// </summary>
    public class Type : Object
    {
        private static readonly Dictionary<System.Type, Type> s_types = new Dictionary<System.Type, Type>();

        public string Name { get; private set; }

        internal static Type For(System.Type type)
        {
            lock (s_types)
            {
                if (!s_types.TryGetValue(type, out var il2CppType))
                {
                    s_types[type] = il2CppType = new Type { Name = type.Name };
                }
                return il2CppType;
            }
        }
    }

    public class Action : Object
    {
        private readonly System.Action m_action;

        public Action(System.Action action)
        {
            m_action = action;
        }

        public void Invoke() => m_action?.Invoke();

        public static implicit operator Action(System.Action action) => new Action(action);

        public static Action operator +(Action first, Action second)
        {
            return first == null ? second : second == null ? first : new Action(first.m_action + second.m_action);
        }
    }
}

namespace Il2CppSystem.Collections
{
    /// <summary>
    /// An IL2CPP enumerator driven through a managed one (what a coroutine runs on).
    /// </summary>
    public class IEnumerator : Object
    {
        private readonly System.Collections.IEnumerator m_managed;

        public IEnumerator(System.Collections.IEnumerator managed)
        {
            m_managed = managed;
        }

        public bool MoveNext() => m_managed.MoveNext();

        public object Current => m_managed.Current;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
    }
}
