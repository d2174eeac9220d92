// Stand-in for Unity's player loop. Engine is the stand-in's own API (not Unity's): Step advances
// Time.time and calls each live MonoBehaviour's Start (once), FixedUpdate, Update and LateUpdate,
// found by name as Unity does, and steps the coroutines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public static class Engine
    {
        private class Coroutine
        {
            public Il2CppSystem.Collections.IEnumerator Routine;
            public float ResumeAt;
        }

        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// One frame of deltaTime seconds.
        /// </summary>
        public static void Step(float deltaTime = 0.05f)
        {
            Time.time += deltaTime;

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b && !b.m_started))
            {
                behaviour.m_started = true;
                Call(behaviour, "Start");
            }
            Send(behaviours, "FixedUpdate");
            Send(behaviours, "Update");
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (Time.time >= coroutine.ResumeAt)
                {
                    Advance(coroutine);
                }
            }
            Send(behaviours, "LateUpdate");
        }

        /// <summary>
        /// Frames of deltaTime until the given seconds have passed.
        /// </summary>
        public static void Run(float seconds, float deltaTime = 0.05f)
        {
            int frames = (int)Math.Round(seconds / deltaTime);
            for (int frame = 0; frame < frames; frame++)
            {
                Step(deltaTime);
            }
        }

        /// <summary>
        /// Drops the scene, the coroutines and the clock, as a fresh start of the game would.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.s_all)
            {
                gameObject.m_destroyed = true;
                gameObject.m_components.ForEach(c => c.m_destroyed = true);
            }
            GameObject.s_all.Clear();
            s_coroutines.Clear();
            Time.time = 0f;
        }

        /// <summary>
        /// Runs the routine to its first yield at once, as Unity does.
        /// </summary>
        public static void StartCoroutine(Il2CppSystem.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine { Routine = routine };
            s_coroutines.Add(coroutine);
            Advance(coroutine);
        }

        private static void Advance(Coroutine coroutine)
        {
            if (!coroutine.Routine.MoveNext())
            {
                s_coroutines.Remove(coroutine);
                return;
            }
            coroutine.ResumeAt = coroutine.Routine.Current is WaitForSeconds wait ? Time.time + wait.m_seconds : Time.time;
        }

        private static void Send(MonoBehaviour[] behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour)
                {
                    Call(behaviour, message);
                }
            }
        }

        internal static void Call(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type declaring = type; method == null && declaring != typeof(MonoBehaviour); declaring = declaring.BaseType)
                {
                    method = declaring.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    // The class injector leaves a method marked [HideFromIl2Cpp] out, so the host never calls it.
                    if (method != null && method.IsDefined(typeof(Il2CppInterop.Runtime.Attributes.HideFromIl2CppAttribute), false))
                    {
                        method = null;
                    }
                }
                s_messages[(type, message)] = method;
            }

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }
}
