// Stand-in for the engine's frame clock (UnityEngine.Time); EngineDriver advances it.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Scaled time.</summary>
        internal static double Now { get; set; }

        /// <summary>Unscaled time.</summary>
        internal static double Unscaled { get; set; }

        /// <summary>Scaled time of the last fixed step.</summary>
        internal static double Fixed { get; set; }

        internal static float Delta { get; set; }

        internal static float UnscaledDelta { get; set; }

        internal static int FrameCount { get; set; }

        /// <summary>Inside FixedUpdate: time and deltaTime read as the fixed step's.</summary>
        internal static bool InFixedStep { get; set; }

        public static float time => (float)(InFixedStep ? Fixed : Now);

        public static float deltaTime => InFixedStep ? fixedDeltaTime : Delta;

        public static float unscaledTime => (float)Unscaled;

        public static float unscaledDeltaTime => UnscaledDelta;

        public static float fixedTime => (float)Fixed;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>0 pauses scaled time and fixed steps.</summary>
        public static float timeScale { get; set; } = 1f;

        public static float realtimeSinceStartup => (float)Unscaled;

        internal static void Reset()
        {
            Now = Unscaled = Fixed = 0.0;
            Delta = UnscaledDelta = 0f;
            FrameCount = 0;
            InFixedStep = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
