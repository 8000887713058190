// Stand-in for the engine's logging (UnityEngine.Debug): lines go to EngineDriver.Log.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => EngineDriver.AddLog("", message);

        public static void LogError(object message) => EngineDriver.AddLog("[Error] ", message);

        public static void LogWarning(object message) => EngineDriver.AddLog("[Warning] ", message);
    }
}
