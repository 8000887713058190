// Control surface of the Google Play Games stand-in: sign-in refusal, recorded achievement progress
// and where saved games are kept, for tests to set and read.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GooglePlayGames
{
    public static class PlayGamesStandIn
    {
        /// <summary>When true, sign-in of the local player fails.</summary>
        public static bool RefuseSignIn { get; set; }

        /// <summary>Steps reported per achievement id (SetStepsAtLeast keeps the highest).</summary>
        public static Dictionary<string, int> AchievementSteps { get; } = new Dictionary<string, int>();

        /// <summary>Progress in percent reported per achievement id (ReportProgress keeps the highest).</summary>
        public static Dictionary<string, double> AchievementProgress { get; } = new Dictionary<string, double>();

        /// <summary>Folder holding one file per saved game, named after it.</summary>
        public static string SavedGamesFolder => Path.Combine(Application.persistentDataPath, "PlayGamesSavedGames");

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                RefuseSignIn = false;
                AchievementSteps.Clear();
                AchievementProgress.Clear();
                PlayGamesPlatform.ResetInstance();
            };
        }
    }
}
