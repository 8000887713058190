// Control surface of the Unity Analytics stand-in: the events recorded so far and the user id, for
// tests to read.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Analytics
{
    public static class AnalyticsStandIn
    {
        private static readonly List<(string Name, Dictionary<string, object> Data)> s_events =
            new List<(string Name, Dictionary<string, object> Data)>();

        /// <summary>Every custom event in order, with a copy of its data.</summary>
        public static IReadOnlyList<(string Name, Dictionary<string, object> Data)> Events => s_events;

        /// <summary>The id given to SetUserId; null before.</summary>
        public static string UserId { get; internal set; }

        internal static void Record(string name, IDictionary<string, object> data)
        {
            s_events.Add((name, data == null ? null : new Dictionary<string, object>(data)));
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                s_events.Clear();
                UserId = null;
            };
        }
    }
}
