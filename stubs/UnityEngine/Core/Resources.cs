// Stand-in for the engine's asset lookup (UnityEngine.Resources): what EngineDriver.RegisterResource registered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Registered assets by path, in registration order.</summary>
        internal static readonly List<KeyValuePair<string, Object>> Registered = new List<KeyValuePair<string, Object>>();

        internal static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static Object Load(string path)
        {
            string p = Normalize(path);
            foreach (KeyValuePair<string, Object> e in Registered)
                if (string.Equals(e.Key, p, StringComparison.OrdinalIgnoreCase) && e.Value != null) return e.Value;
            return null;
        }

        /// <summary>Everything registered at that path or in that folder (and below).</summary>
        public static Object[] LoadAll(string path)
        {
            string p = Normalize(path);
            var list = new List<Object>();
            foreach (KeyValuePair<string, Object> e in Registered)
            {
                bool inside = p.Length == 0
                    || string.Equals(e.Key, p, StringComparison.OrdinalIgnoreCase)
                    || e.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
                if (inside && e.Value != null) list.Add(e.Value);
            }
            return list.ToArray();
        }

        /// <summary>Every live object of type T, assets (ScriptableObjects, prefabs) and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => CoreLoop.FindAll<T>();

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
    }
}
