// Control surface of the DeltaDNA stand-in: the events recorded so far, and which decision points
// answer with an image message, for tests to read and set.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DeltaDNA
{
    public static class DeltaDNAStandIn
    {
        private static readonly List<(string Name, Dictionary<string, object> Parameters)> s_events =
            new List<(string Name, Dictionary<string, object> Parameters)>();

        /// <summary>Every recorded event in order: its name and its parameters in plain form.</summary>
        public static IReadOnlyList<(string Name, Dictionary<string, object> Parameters)> Events => s_events;

        /// <summary>Decision points whose engagement holds an image message; none by default.</summary>
        public static HashSet<string> ImageDecisionPoints { get; } = new HashSet<string>();

        internal static void Record(string name, Dictionary<string, object> parameters)
        {
            s_events.Add((name, parameters));
            Debug.Log("DeltaDNA event " + name + " " + EventJson.Write(parameters));
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                s_events.Clear();
                ImageDecisionPoints.Clear();
            };
        }
    }
}
