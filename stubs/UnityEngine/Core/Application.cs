// Stand-in for the engine's application info (UnityEngine.Application, RuntimePlatform).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
    }

    public static class Application
    {
        internal const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        /// <summary>The folder named by UNITY_PERSISTENT_DATA_PATH, else one under the user's local data; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(local)) local = Path.GetTempPath();
                    path = Path.Combine(local, "StandInEngine", bundleIdentifier);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static string version => "1.0";

        public static string bundleIdentifier => "com.example.game";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Opens nothing; EngineDriver.LastOpenedUrl records the URL.</summary>
        public static void OpenURL(string url) => EngineDriver.LastOpenedUrl = url;

        /// <summary>Ends nothing; EngineDriver.QuitRequested records the call.</summary>
        public static void Quit() => EngineDriver.QuitRequested = true;

        internal static void Reset()
        {
            targetFrameRate = -1;
            EngineDriver.LastOpenedUrl = null;
            EngineDriver.QuitRequested = false;
        }
    }
}
