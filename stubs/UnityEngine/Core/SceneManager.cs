// Stand-in for the engine's scene loading (UnityEngine.SceneManagement.SceneManager): scenes are what
// EngineDriver.RegisterScene registered; loading happens at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            CoreLoop.QueueSceneLoad(sceneName, op);
            return op;
        }

        public static void LoadScene(string sceneName) => CoreLoop.QueueSceneLoad(sceneName, new AsyncOperation());
    }
}
