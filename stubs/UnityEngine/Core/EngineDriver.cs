// The driver of the stand-in engine (no engine counterpart): the host and the tests run frames, register scenes and
// resources, make prefabs and assets, and read the log through it. Other stand-in folders add partial parts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineDriver
    {
        private static readonly List<string> s_log = new List<string>();

        /// <summary>Raised after each fixed step's FixedUpdate (physics triggers run there).</summary>
        internal static event Action AfterFixedStep;

        /// <summary>Raised by Reset so that stand-ins clear their static state.</summary>
        internal static event Action OnReset;

        /// <summary>Every Debug line, errors prefixed "[Error] " and warnings "[Warning] ".</summary>
        public static IReadOnlyList<string> Log => s_log;

        /// <summary>Also write each log line to the console.</summary>
        public static bool EchoLog { get; set; }

        /// <summary>The last URL passed to Application.OpenURL.</summary>
        public static string LastOpenedUrl { get; internal set; }

        /// <summary>Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void AddLog(string prefix, object message)
        {
            string line = prefix + (message?.ToString() ?? "Null");
            lock (s_log) s_log.Add(line);
            if (EchoLog) Console.WriteLine(line);
        }

        /// <summary>Destroys every object at once (no messages), forgets scenes, resources, the log and unsaved
        /// PlayerPrefs, sets time to 0 and timeScale to 1, seeds Random with 0, and raises OnReset.</summary>
        public static void Reset()
        {
            CoreLoop.Clear();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
            Random.InitState(0);
            lock (s_log) s_log.Clear();
            OnReset?.Invoke();
        }

        /// <summary>One frame of dt seconds: time; Start; fixed steps (FixedUpdate, then AfterFixedStep) while scaled
        /// time allows; Start; Update; coroutines; LateUpdate; end of frame (WaitForEndOfFrame coroutines, due timed
        /// destroys, destruction, scene loads).</summary>
        public static void Frame(float dt = 1f / 30f)
        {
            Time.FrameCount++;
            Time.UnscaledDelta = dt;
            Time.Unscaled += dt;
            Time.Delta = dt * Time.timeScale;
            Time.Now += Time.Delta;
            CoreLoop.RunPendingStarts();
            while (Time.fixedDeltaTime > 0f && Time.Fixed + Time.fixedDeltaTime <= Time.Now + 1e-6)
            {
                Time.Fixed += Time.fixedDeltaTime;
                CoreLoop.RunPendingStarts();
                Time.InFixedStep = true;
                try
                {
                    CoreLoop.SendToStarted(m => m.FixedUpdate);
                    AfterFixedStep?.Invoke();
                }
                finally
                {
                    Time.InFixedStep = false;
                }
            }
            CoreLoop.RunPendingStarts();
            CoreLoop.SendToStarted(m => m.Update);
            CoreLoop.ResumeCoroutines();
            CoreLoop.SendToStarted(m => m.LateUpdate);
            CoreLoop.EndOfFrame();
        }

        public static void Frames(int n, float dt = 1f / 30f)
        {
            for (int i = 0; i < n; i++) Frame(dt);
        }

        /// <summary>Runs frames of dt until at least the given unscaled seconds have passed.</summary>
        public static void RunSeconds(float seconds, float dt = 1f / 30f) =>
            Frames((int)Math.Ceiling(seconds / dt - 1e-4), dt);

        /// <summary>Runs frames until done() holds (checked before each frame) or maxSeconds of unscaled time have
        /// passed; true if done.</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds, float dt = 1f / 30f)
        {
            double end = Time.Unscaled + maxSeconds;
            while (!done())
            {
                if (Time.Unscaled >= end - 1e-6) return false;
                Frame(dt);
            }
            return true;
        }

        /// <summary>What loading a scene of that name creates (matched by name or by the last path segment).</summary>
        public static void RegisterScene(string name, Action build) => CoreLoop.Scenes[name] = build;

        /// <summary>An asset that Resources.Load/LoadAll find at that path ("Folder/Name").</summary>
        public static void RegisterResource(string path, Object asset)
        {
            string p = Resources.Normalize(path);
            Resources.Registered.RemoveAll(e => string.Equals(e.Key, p, StringComparison.OrdinalIgnoreCase));
            Resources.Registered.Add(new KeyValuePair<string, Object>(p, asset));
        }

        /// <summary>An asset GameObject: it and children parented under it get no messages; Instantiate of it makes a
        /// live scene object. Parent a child before adding its components.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { IsPrefab = true };

        /// <summary>A ScriptableObject asset with its null serialized fields filled; FindObjectsOfTypeAll finds it.</summary>
        public static T CreateAsset<T>() where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.Fill(asset);
            asset.name = typeof(T).Name;
            return asset;
        }

        /// <summary>Sends OnApplicationPause(paused) to every active and enabled behaviour.</summary>
        public static void SendApplicationPause(bool paused) => CoreLoop.SendApplicationPause(paused);
    }
}
