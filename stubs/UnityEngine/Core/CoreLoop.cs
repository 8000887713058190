// Stand-in for the engine's player loop internals: object registry, messages by name, the Start queue,
// coroutine scheduling, deferred destruction and scene loading. EngineDriver.Frame drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class CoreLoop
    {
        /// <summary>The engine messages a component type declares (most-derived declaration, any accessibility).</summary>
        internal sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause;
        }

        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static int s_nextId;
        private static readonly SortedDictionary<int, Object> s_objects = new SortedDictionary<int, Object>();
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> s_pendingStart = new List<Behaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<(Object obj, double due)> s_timedDestroy = new List<(Object, double)>();
        private static readonly List<(string name, AsyncOperation op)> s_sceneLoads = new List<(string, AsyncOperation)>();
        private static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_byName = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>Scene builders by name.</summary>
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        internal static void Register(Object o)
        {
            o.Id = ++s_nextId;
            s_objects[o.Id] = o;
        }

        internal static void MarkDestroyed(Object o)
        {
            o.IsDestroyed = true;
            s_objects.Remove(o.Id);
        }

        /// <summary>Index by reference (List.IndexOf would use the engine's null rule: two destroyed objects are equal).</summary>
        internal static int IndexOfRef<T>(List<T> list, T item) where T : class => list.FindIndex(x => ReferenceEquals(x, item));

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i >= 0) list.RemoveAt(i);
        }

        internal static T[] FindAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in s_objects.Values)
                if (o is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Destroys everything at once, without messages, and empties every queue.</summary>
        internal static void Clear()
        {
            foreach (Object o in s_objects.Values) o.IsDestroyed = true;
            s_objects.Clear();
            s_behaviours.Clear();
            s_pendingStart.Clear();
            foreach (Coroutine c in s_coroutines) c.Done = true;
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_timedDestroy.Clear();
            s_sceneLoads.Clear();
            Scenes.Clear();
            Resources.Registered.Clear();
        }

        // ---- messages ----

        internal static Messages For(Type type)
        {
            if (!s_messages.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake", 0),
                    OnEnable = Find(type, "OnEnable", 0),
                    Start = Find(type, "Start", 0),
                    FixedUpdate = Find(type, "FixedUpdate", 0),
                    Update = Find(type, "Update", 0),
                    LateUpdate = Find(type, "LateUpdate", 0),
                    OnDisable = Find(type, "OnDisable", 0),
                    OnDestroy = Find(type, "OnDestroy", 0),
                    OnApplicationPause = Find(type, "OnApplicationPause", 1),
                };
                s_messages[type] = m;
            }
            return m;
        }

        /// <summary>The most-derived method of that name and parameter count, any accessibility.</summary>
        private static MethodInfo Find(Type type, string name, int parameters)
        {
            for (Type t = type; t is not null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) return m;
            return null;
        }

        /// <summary>Calls a message; an exception is logged as an error and the frame goes on, as in the engine.</summary>
        internal static void Send(Object target, MethodInfo method, object[] args = null)
        {
            if (method is null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>SendMessage: a method by name taking the value (or nothing).</summary>
        internal static void SendByName(Object target, string name, object value)
        {
            var key = (target.GetType(), name, value is not null);
            if (!s_byName.TryGetValue(key, out MethodInfo m))
            {
                m = value is not null
                    ? Find(key.Item1, name, 1) ?? Find(key.Item1, name, 0)
                    : Find(key.Item1, name, 0) ?? Find(key.Item1, name, 1);
                s_byName[key] = m;
            }
            // When no method of that name is found, nothing happens here; the engine's SendMessage
            // by default uses RequireReceiver and logs an error that the message has no receiver.
            if (m is not null) Send(target, m, m.GetParameters().Length == 1 ? new[] { value } : null);
        }

        // ---- lifecycle ----

        /// <summary>A component on a live, active object: Awake once, then OnEnable if it is an enabled behaviour.</summary>
        internal static void Wake(Component c)
        {
            if (!c.Awoken)
            {
                c.Awoken = true;
                if (c is Behaviour b) s_behaviours.Add(b);
                Send(c, For(c.GetType()).Awake);
            }
            if (c is Behaviour behaviour) EnableIfNeeded(behaviour);
        }

        internal static void EnableIfNeeded(Behaviour b)
        {
            if (b.EnabledSent || !b.Awoken || b.IsDestroyed || !b.enabled) return;
            GameObject go = b.GameObjectRaw;
            if (!go.IsLive || !go.activeInHierarchy) return;
            b.EnabledSent = true;
            Send(b, For(b.GetType()).OnEnable);
            if (!b.Started && !b.StartQueued)
            {
                b.StartQueued = true;
                s_pendingStart.Add(b);
            }
        }

        internal static void DisableIfNeeded(Behaviour b)
        {
            if (!b.EnabledSent) return;
            b.EnabledSent = false;
            Send(b, For(b.GetType()).OnDisable);
        }

        /// <summary>go has become active in the hierarchy: wake its components and those of its active children.</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (!go.IsLive || !go.activeInHierarchy) return;
            foreach (Component c in go.Components.ToArray())
                if (!c.IsDestroyed && go.activeInHierarchy) Wake(c);
            foreach (Transform child in go.transform.Children.ToArray())
                ActivateTree(child.GameObjectRaw);
        }

        /// <summary>go has become inactive: OnDisable and coroutines stopped below it.</summary>
        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.Components.ToArray())
            {
                if (c is Behaviour b) DisableIfNeeded(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform.Children.ToArray())
                DeactivateTree(child.GameObjectRaw);
        }

        /// <summary>Start for every queued behaviour that is still active and enabled and not being destroyed.</summary>
        internal static void RunPendingStarts()
        {
            if (s_pendingStart.Count == 0) return;
            Behaviour[] batch = s_pendingStart.ToArray();
            s_pendingStart.Clear();
            foreach (Behaviour b in batch)
            {
                b.StartQueued = false;
                if (!b.EnabledSent || b.Started || BeingDestroyed(b)) continue;
                b.Started = true;
                // The return value of the call is thrown away, so a Start declared as IEnumerator
                // never runs its body here, whereas the engine runs such a Start as a coroutine.
                Send(b, For(b.GetType()).Start);
            }
        }

        private static bool BeingDestroyed(Component c)
        {
            if (c.IsDestroyed || c.DestroyQueued) return true;
            for (Transform t = c.GameObjectRaw.transform; t is not null; t = t.ParentRaw)
                if (t.GameObjectRaw.DestroyQueued) return true;
            return false;
        }

        /// <summary>Sends a per-frame message to every started, active and enabled behaviour.</summary>
        internal static void SendToStarted(Func<Messages, MethodInfo> pick)
        {
            int count = s_behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                Behaviour b = s_behaviours[i];
                if (b.Started && b.EnabledSent && !b.IsDestroyed) Send(b, pick(For(b.GetType())));
            }
        }

        internal static void SendApplicationPause(bool paused)
        {
            var args = new object[] { paused };
            foreach (Behaviour b in s_behaviours.ToArray())
                if (b.EnabledSent && !b.IsDestroyed) Send(b, For(b.GetType()).OnApplicationPause, args);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines)
                if (ReferenceEquals(c.Owner, owner)) c.Done = true;
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        private static void Step(Coroutine co)
        {
            co.LastFrame = Time.FrameCount;
            while (!co.Done)
            {
                IEnumerator top = co.Routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    co.Done = true;
                    return;
                }
                if (co.Done) return;
                if (!more)
                {
                    co.Routines.Pop();
                    if (co.Routines.Count == 0) co.Done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.Routines.Push(nested);
                    continue;
                }
                co.Waiting = yielded;
                if (yielded is WaitForSeconds w) co.WaitUntil = Time.Now + w.Seconds;
                return;
            }
        }

        private static bool Ready(Coroutine co) => co.Waiting switch
        {
            WaitForSeconds _ => Time.Now >= co.WaitUntil,
            WaitForSecondsRealtime r => Time.Unscaled >= r.Until,
            WaitForEndOfFrame _ => false,
            AsyncOperation op => op.isDone,
            Coroutine other => other.Done,
            _ => true,
        };

        /// <summary>Resumes, once per frame, every coroutine whose wait is over.</summary>
        internal static void ResumeCoroutines()
        {
            int count = s_coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_coroutines[i];
                if (!co.Done && co.LastFrame != Time.FrameCount && Ready(co)) Step(co);
            }
            s_coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>End of frame: the coroutines waiting for it, due timed destroys, destruction, scene loads.</summary>
        internal static void EndOfFrame()
        {
            int count = s_coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_coroutines[i];
                if (!co.Done && co.Waiting is WaitForEndOfFrame) Step(co);
            }
            for (int i = s_timedDestroy.Count - 1; i >= 0; i--)
            {
                if (Time.Now < s_timedDestroy[i].due) continue;
                QueueDestroy(s_timedDestroy[i].obj, 0f);
                s_timedDestroy.RemoveAt(i);
            }
            ProcessDestroyQueue();
            while (s_sceneLoads.Count > 0)
            {
                (string name, AsyncOperation op) = s_sceneLoads[0];
                s_sceneLoads.RemoveAt(0);
                LoadScene(name);
                op.Complete();
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null || obj.DestroyQueued) return;
            if (delay > 0f)
            {
                s_timedDestroy.Add((obj, Time.Now + delay));
                return;
            }
            obj.DestroyQueued = true;
            s_destroyQueue.Add(obj);
        }

        private static void ProcessDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            s_behaviours.RemoveAll(b => b.IsDestroyed);
        }

        private static void DestroyNow(Object o)
        {
            if (o.IsDestroyed) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    o.DestroyQueued = false;
                    Debug.LogError("Destroying the Transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    MarkDestroyed(o);
                    break;
            }
        }

        /// <summary>OnDisable for the whole hierarchy, then OnDestroy parent first, then everything is gone.</summary>
        private static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            CollectTree(root, all);
            foreach (GameObject go in all)
                foreach (Component c in go.Components.ToArray())
                {
                    if (c is Behaviour b) DisableIfNeeded(b);
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
            foreach (GameObject go in all)
                foreach (Component c in go.Components.ToArray())
                    if (c.Awoken && !c.IsDestroyed) Send(c, For(c.GetType()).OnDestroy);
            root.transform.AttachRaw(null);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.Components) MarkDestroyed(c);
                MarkDestroyed(go);
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.Children) CollectTree(child.GameObjectRaw, all);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b) DisableIfNeeded(b);
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            if (c.Awoken) Send(c, For(c.GetType()).OnDestroy);
            c.GameObjectRaw.RemoveComponent(c);
            MarkDestroyed(c);
        }

        // ---- scenes ----

        internal static void QueueSceneLoad(string name, AsyncOperation op) => s_sceneLoads.Add((name, op));

        /// <summary>Destroys every scene root not kept by DontDestroyOnLoad, then runs the scene's builder (if any).</summary>
        private static void LoadScene(string name)
        {
            var roots = new List<GameObject>();
            foreach (Object o in s_objects.Values)
                if (o is GameObject go && go.IsLive && go.transform.ParentRaw is null && !go.KeepOnLoad) roots.Add(go);
            foreach (GameObject go in roots)
                if (!go.IsDestroyed) DestroyGameObject(go);
            ProcessDestroyQueue();
            FindScene(name)?.Invoke();
            ProcessDestroyQueue();
            // The engine writes no log line when a scene loads; this stub does.
            Debug.Log("Scene loaded: " + name);
        }

        /// <summary>By exact name, else by the last path segment ("Scenes/MainMenu" finds "MainMenu").</summary>
        private static Action FindScene(string name)
        {
            if (Scenes.TryGetValue(name, out Action build)) return build;
            string last = LastSegment(name);
            foreach (KeyValuePair<string, Action> e in Scenes)
                if (LastSegment(e.Key) == last) return e.Value;
            return null;
        }

        private static string LastSegment(string path) => path.Substring(path.LastIndexOf('/') + 1);
    }
}
