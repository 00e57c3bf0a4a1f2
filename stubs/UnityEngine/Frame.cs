// Stand-in for the Unity engine (UnityEngine), not Unity's code: the player loop, the clock, the
// console and layer names. Frame.Step is not Unity's: it is the one entry through which the host
// (example/ and tests/) runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Frame
    {
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> s_coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>
        /// One frame: pending Starts, then FixedUpdate, Update, coroutines and LateUpdate over the
        /// live, enabled components in the order they were added. A Start that returns an
        /// IEnumerator runs as a coroutine; each `yield return null` waits for the next frame.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<KeyValuePair<MonoBehaviour, IEnumerator>> started = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!Runs(b) || b.m_started) continue;
                b.m_started = true;
                IEnumerator routine = Send(b, "Start") as IEnumerator;
                if (routine != null && routine.MoveNext()) started.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(b, routine));
            }
            Each("FixedUpdate");
            Each("Update");
            foreach (KeyValuePair<MonoBehaviour, IEnumerator> c in s_coroutines.ToArray())
            {
                if (c.Key.m_destroyed || (Runs(c.Key) && !c.Value.MoveNext())) s_coroutines.Remove(c);
            }
            s_coroutines.AddRange(started);
            Each("LateUpdate");
        }

        private static void Each(string message)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (Runs(b)) Send(b, message);
            }
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_awake && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void Add(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null) s_behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) WakeOne(c);
        }

        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToArray()) WakeOne(c);
            foreach (Transform child in go.transform.m_children.ToArray()) Wake(child.gameObject);
        }

        private static void WakeOne(Component c)
        {
            if (c.m_awake) return;
            c.m_awake = true;
            Send(c, "Awake");
        }

        internal static void Forget(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            s_behaviours.Remove(b);
            if (b.m_awake) Send(b, "OnDestroy");
        }

        /// <summary>
        /// Calls the named message on a component, private ones too, the most derived declaration
        /// first. Returns what it returned, or null when it has none.
        /// </summary>
        internal static object Send(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            (Type, string, int) key = (type, message, args.Length);
            MethodInfo method;
            if (!s_methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != typeof(Object); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                s_methods[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
    }

    public static class LayerMask
    {
        private static readonly string[] s_builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Unity's built-in layers only; any other name gives -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_builtIn, layerName);
        }
    }
}
