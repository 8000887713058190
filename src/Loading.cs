/*
 * Loads scenes behind an animated loading screen that survives scene changes. LoadScene and
 * LoadSceneForGameState record the scene name and start LoadSceneCoroutine. The coroutine fades
 * out the music, turns gravity off, passes through the Empty scene to free assets, and waits for a
 * minimum hint time and for cloud data. It then loads the target and either applies a saved
 * GameState or starts MainLoop clean. m_isLoading stays true for the whole run, and every wait
 * uses real time, so a changed time scale does not stall it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
    public class Loading : MonoSingleton<Loading>
    {
        [SerializeField] private AnimationClip AnimStart = null;
        [SerializeField] private AnimationClip AnimWait = null;
        [SerializeField] private AnimationClip AnimEnd = null;
        [SerializeField] private GameObject m_loadingPanel = null;
        [SerializeField] private UnscaledAnimation m_loadingAnimation = null;
        /// <summary>
        /// Counted from the end of the start animation, so the wait animation shows for at least
        /// this long.
        /// </summary>
        [SerializeField][Tooltip("allows showing hints that are readable")] private float m_minLoaingTime = 0.0f;
        private const string EmptySceneName = "Empty";

        private bool m_isLoading = false;
        private string m_sceneName;

        public bool GetIsLoading()
        {
            return m_isLoading;
        }

        protected override void SingletonAwake()
        {
            // DontDestroyOnLoad only applies to root objects, so the object is detached from its
            // parent first.
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
        }

        public static string GetScenePath(string sceneName)
        {
            return "Scenes/" + sceneName;
        }

        public string GetLastLoadedSceneName()
        {
            return m_sceneName;
        }

        /// <summary>
        /// Reloads whatever name the last load recorded, including a name taken from a GameState.
        /// </summary>
        public void ReloadScene()
        {
            LoadScene(m_sceneName);
        }

        public void LoadScene(string sceneName)
        {
            m_sceneName = sceneName;
            StartCoroutine(LoadSceneCoroutine(sceneName, true));
        }

        public void LoadSceneForGameState(GameState gs, bool showLoadingPanel)
        {
            m_sceneName = gs.m_sgei.sceneFileName;
            StartCoroutine(LoadSceneCoroutine(m_sceneName, showLoadingPanel, gs));
        }

        private IEnumerator LoadSceneCoroutine(string sceneName, bool showLoadingPanel, GameState gsToProcess = null)
        {
            Debug.Log(Time.time + " Start loading of " + sceneName);

            m_isLoading = true;
            if (showLoadingPanel)
            {
                m_loadingPanel.SetActive(true);
            }

            //Free resources and fade out music
            AudioManager audio = MonoSingleton<AudioManager>.Instance;
            audio.FadeOutMusic(fadeOutTime:1.0f);

            //Disable Gravity
            LevelConfig.SetGravity(false);

            //Show loading panel
            float loadingWaitTime = 0.05f;
            m_loadingAnimation.Play(AnimStart);
            // Polls every 0.05 s of real time until the start animation finishes.
            while (m_loadingAnimation.IsPlaying())
            {
                yield return new WaitForSecondsRealtime(loadingWaitTime);
            }

            //Wait min loading time
            float endTimeToShowHints = Time.unscaledTime + m_minLoaingTime;

            //Play wait animation
            m_loadingAnimation.Play(AnimWait);

            //Load temp scene
            yield return SceneManager.LoadSceneAsync(GetScenePath(EmptySceneName));
            // Passing through the Empty scene unloads the old scene, so its assets are no longer
            // referenced when UnloadUnusedAssets runs.
            yield return new WaitForSecondsRealtime(loadingWaitTime);

            //free resources
            yield return Resources.UnloadUnusedAssets();

            //Wait end of hint reading time
            while (Time.unscaledTime < endTimeToShowHints)
            {
                yield return new WaitForSecondsRealtime(loadingWaitTime);
            }

            //wait for cloud data
            while (Services.OnlineServices.IsLoadingCloudData())
            {
                // Holds back the target scene while online services report that cloud data is
                // still loading.
                yield return new WaitForSecondsRealtime(0.1f);
            }

            //Load new scene
            yield return SceneManager.LoadSceneAsync(GetScenePath(sceneName));
            yield return new WaitForSecondsRealtime(loadingWaitTime);

            // A given GameState is applied to the new scene's MainLoop. Otherwise MainLoop starts
            // clean, but only when a MainLoop instance exists; a scene without one gets neither.
            if (gsToProcess != null)
            {
                Debug.Log("Load game state");
                MonoSingleton<MainLoop>.Instance.LoadGameState(gsToProcess);
            }
            else if (MonoSingleton<MainLoop>.HasInstance())
            {
                MonoSingleton<MainLoop>.Instance.StartWithCleanState();
            }

            //remove loading lock screen
            m_loadingAnimation.Play(AnimEnd);
            while (m_loadingAnimation.IsPlaying())
            {
                yield return new WaitForSecondsRealtime(loadingWaitTime);
            }

            if (showLoadingPanel)
            {
                m_loadingPanel.SetActive(false);
            }

            Debug.Log(Time.time + " Finished loading of " + sceneName);

            // Cleared only after the end animation, so GetIsLoading reports true through the whole
            // transition.
            m_isLoading = false;
        }
    }
}
