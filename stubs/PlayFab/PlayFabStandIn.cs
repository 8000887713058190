// Control surface of the PlayFab stand-in: what the game server would hold, for tests to set and read.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabStandIn
    {
        private static readonly HashSet<string> s_friends = new HashSet<string>();

        /// <summary>Title data that GetTitleData answers; empty unless a test sets it.</summary>
        public static Dictionary<string, string> TitleData { get; } = new Dictionary<string, string>();

        /// <summary>User data per player id.</summary>
        public static Dictionary<string, Dictionary<string, string>> UserData { get; } =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Statistic values per player id, then per statistic name.</summary>
        public static Dictionary<string, Dictionary<string, int>> Statistics { get; } =
            new Dictionary<string, Dictionary<string, int>>();

        /// <summary>Title display names per player id.</summary>
        public static Dictionary<string, string> DisplayNames { get; } = new Dictionary<string, string>();

        /// <summary>When true, the server cannot be reached: login answers an error.</summary>
        public static bool Offline { get; set; }

        /// <summary>The logged-in player's id; null before login.</summary>
        public static string PlayerId { get; internal set; }

        /// <summary>Makes a friend of the player, with a display name and one statistic value.</summary>
        public static void AddFriend(string playFabId, string displayName, string statisticName, int value)
        {
            s_friends.Add(playFabId);
            DisplayNames[playFabId] = displayName;
            SetStatistic(playFabId, statisticName, value);
        }

        internal static IEnumerable<string> Friends => s_friends;

        internal static void SetStatistic(string playFabId, string statisticName, int value)
        {
            if (!Statistics.TryGetValue(playFabId, out var stats))
            {
                stats = new Dictionary<string, int>();
                Statistics[playFabId] = stats;
            }
            stats[statisticName] = value;
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += Reset;
        }

        private static void Reset()
        {
            s_friends.Clear();
            TitleData.Clear();
            UserData.Clear();
            Statistics.Clear();
            DisplayNames.Clear();
            PlayerId = null;
            Offline = false;
        }
    }
}
