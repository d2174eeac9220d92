// Stand-in for UnityEngine's scene: objects, game objects with their components and transform
// tree, and MonoBehaviours built the way the IL2CPP injector builds them. A destroyed or missing
// Object compares equal to null and is false.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        private static int s_lastInstanceID;
        private readonly int m_instanceID = ++s_lastInstanceID;
        internal bool m_destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => m_instanceID;

        public override string ToString() => name;
        public override bool Equals(object other) => other is Object otherObject && this == otherObject;
        public override int GetHashCode() => m_instanceID;

        public static implicit operator bool(Object obj) => !(obj is null) && !obj.m_destroyed;
        public static bool operator ==(Object first, Object second) => first ? ReferenceEquals(first, second) : !second;
        public static bool operator !=(Object first, Object second) => !(first == second);

        /// <summary>
        /// Destroys at once: a game object takes its children and components with it, and each
        /// MonoBehaviour gets its OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }

            // Here a Transform stands for its whole game object and destroys it. Unity refuses to
            // destroy a Transform and only logs an error.
            GameObject gameObject = obj as GameObject ?? (obj as Transform)?.gameObject;
            if (gameObject == null)
            {
                DestroyComponent((Component)obj);
                return;
            }

            foreach (Transform child in gameObject.transform.m_children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (Component component in gameObject.m_components.ToArray().Reverse())
            {
                DestroyComponent(component);
            }
            gameObject.transform.parent = null;
            // Unity finishes a destruction after the current frame's Update loop, but here the
            // object reads as null as soon as Destroy returns.
            gameObject.m_destroyed = true;
            GameObject.s_all.Remove(gameObject);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                Engine.Call(behaviour, "OnDestroy");
            }
            component.gameObject.m_components.Remove(component);
            component.m_destroyed = true;
        }

        /// <summary>
        /// This only sets a flag, and it accepts any object. Unity acts only on root objects and
        /// their components, and it moves them into a separate scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).m_keptAcrossLoads = true;
        }

        public static Il2CppArrayBase<T> FindObjectsOfType<T>() where T : Object
        {
            // Every live game object's components are returned, with no active or enabled filter
            // because the stub keeps no such state. Unity leaves out inactive objects.
            return GameObject.s_all.SelectMany(g => g.m_components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public int layer;

        /// <summary>
        /// Set by DontDestroyOnLoad: the object survives scene loads.
        /// </summary>
        public bool m_keptAcrossLoads;

        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("GameObject")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { m_gameObject = this };
            m_components.Add(transform);
            s_all.Add(this);
        }

        /// <summary>
        /// Builds the component through its (IntPtr) constructor when it has one, as the injector
        /// does, and runs its Awake at once. Types from outside the host must be registered first.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            Type type = typeof(T);
            if (type.Assembly != typeof(GameObject).Assembly && !ClassInjector.RegisteredTypes.Contains(type))
            {
                throw new InvalidOperationException(type.Name + " is not registered in IL2CPP");
            }

            var pointerConstructor = type.GetConstructor(new[] { typeof(IntPtr) });
            var component = (T)(pointerConstructor != null ? pointerConstructor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(type));
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Call(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();

        public Il2CppArrayBase<T> GetComponentsInChildren<T>() where T : Component
        {
            return m_components.OfType<T>().Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() where T : Component => m_gameObject.GetComponentInChildren<T>();
        public Il2CppArrayBase<T> GetComponentsInChildren<T>() where T : Component => m_gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        public MonoBehaviour()
        {
        }

        /// <summary>
        /// The pointer is ignored and no native object stands behind the instance. Il2CppInterop's
        /// constructor keeps the pointer as the wrapped native object.
        /// </summary>
        public MonoBehaviour(IntPtr pointer)
        {
        }
    }

    /// <summary>
    /// Positions are kept relative to the parent; rotation, forward and up are stored as set (the
    /// stand-in does no rotation math).
    /// </summary>
    public sealed class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward = Vector3.forward;
        public Vector3 up = Vector3.up;

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public Transform parent
        {
            get => m_parent;
            set
            {
                Vector3 worldPosition = position;
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
                position = worldPosition;
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; current != null; current = current.m_parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
