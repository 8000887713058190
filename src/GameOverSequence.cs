/*
 * Runs the game-over flow once the component starts. Start marks the main loop as game over,
 * deletes the autosave, sends a server request for a game-over message and launches RunGameOver.
 * That coroutine removes the HUD, captures a render, shakes the camera, fades to grayscale and, in
 * free-build levels, shows a newspaper filled with localized city stats. It then waits for the
 * requested message to arrive, display and be dismissed, and finally opens the tally screen on a
 * click or a timer, or reloads the scene when FTUE is not completed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using UnityEngine.UI;

namespace Balancity
{
    public class GameOverSequence : MonoBehaviour {

        private enum GameOverState
        {
            Started,
            AnimatingNewspaper,
            NewspaperAnimationReady,
            DisplayingTallyScreen,
        }

        public float m_gameOverMusicSpeed;
        /// <summary>
        /// Used both as the music slowdown duration and as the duration of the grayscale ramp.
        /// </summary>
        public float m_gameOverMusicSlowdownTine;
        public float m_grayscaleWait = 1.0f;
        public float m_newspaperWait = 1.0f;
        public float m_showTallyScreenTime = 3.0f;
        public GameObject m_gameOverPanel;
        public GameObject m_newspaper;
        public GameObject m_tallyScreenPrefab;

        public RenderTexture m_renderTexture;

        public Text m_textDate;
        public Text m_textTitle;
        public Text m_textHeadline;
        public Text m_textMaxHeight;
        public Text m_textCitizens;
        public Text m_textRandom;

        private GameOverState m_state;
        private float m_timeCounter;
        private bool m_isFtueCompleted;
        private Texture2D m_screenShot;

        // Tag needs to be consistent with Localization
        public const string tagCityName = "[CITYNAME]";
        public const string tagPopulation = "[POPUL]";
        public const string tagMaxHeight = "[MAXHEIGHT]";
        private const string NewspaperTermPrefix = "Newspaper/";
        private const string NewspaperTitleTermPrefix = "Newspaper/Title/";
        public const string CityNameTermPrefix = "CityName/";

        public void Start()
        {
            m_isFtueCompleted = ProgressionManager.Instance.HasCompletedFTUE();

            MainLoop.Instance.SetMainLoopState(MainLoop.MainLoopState.GameOver);

            GameState.DeleteAutoSave();

            // Bring up server message
            s_requestGameOverMessage = new RequestGameOverMessage();
            // The game mode argument is 0 for free-build levels and 1 otherwise.
            s_requestGameOverMessage.StartRequest( LevelConfig.Instance.m_isFreeBuildLevel ? 0 : 1);

            StartCoroutine(RunGameOver());
        }

        public void OnButtonClicked()
        {
            // Clicks are ignored until the message wait in RunGameOver has finished.
            if (m_state == GameOverState.NewspaperAnimationReady)
            {
                if (m_isFtueCompleted)
                    ShowTallyScreen();
                else
                    Loading.Instance.ReloadScene();
            }
        }

        private void ShowTallyScreen()
        {
            m_state = GameOverState.DisplayingTallyScreen;
            BaseMenuManager.Instance.OpenPanelPrefab(m_tallyScreenPrefab);
        }

        /// <summary>
        /// Destroys the HUD singletons' objects, the advisor and the scenario height limit.
        /// </summary>
        public static void DisableHud()
        {
            Destroy(HudBuildButtons.Instance.gameObject);
            Destroy(HudMainButtons.Instance.gameObject);
            Destroy( ( (HudMenuManager)BaseMenuManager.Instance ).m_powerupButtons);
            Destroy(HudInfo.Instance.gameObject);
            Destroy(Advisor.Instance.gameObject);
            Destroy(ScenarioBasics.Instance.GetHeightLimit());
        }

        private IEnumerator RunGameOver()
        {
            m_gameOverPanel.SetActive(true);
            Services.Telemetry.GameOver();
            Services.OnlineServices.PostStats();
            AudioManager.Instance.SlowDownMusic(m_gameOverMusicSpeed, m_gameOverMusicSlowdownTine);
            DisableHud();

            // The short wait lets the HUD removal take effect before the screen is captured.
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(TakeScreenShot());
            yield return null;

            CameraController cc = Camera.main.GetComponent<CameraController>();
            cc.GameOverShake();

            StartCoroutine(GrayscaleEffect());

            yield return new WaitForSeconds(m_grayscaleWait);

            if (LevelConfig.Instance.m_isFreeBuildLevel)
            {
                m_state = GameOverState.AnimatingNewspaper;
                m_newspaper.SetActive(true);
                UpdateNewspaperTexts();
                yield return new WaitForSeconds(m_newspaperWait);
            }

            // Polls HasTimedOut each frame; the loop ends as soon as Status is no longer
            // Requested.
            while (s_requestGameOverMessage.Status==EGameOvertImageStatus.Requested)
            {
                s_requestGameOverMessage.HasTimedOut();
                yield return null;
            }


            // Any status other than Ready, such as Dismissed after an error, skips the message.
            if (s_requestGameOverMessage.Status == EGameOvertImageStatus.Ready)
            {
                // we are the highest priority!
                s_requestGameOverMessage.ShowTheMessage();

                while (s_requestGameOverMessage.Status != EGameOvertImageStatus.Dismissed)
                {
                    yield return null;
                }
            }

            m_state = GameOverState.NewspaperAnimationReady;

            if (m_isFtueCompleted)
            {
                // After m_showTallyScreenTime seconds (3 by default) the tally screen opens by
                // itself; an earlier click changes the state and also ends this loop.
                while (m_state != GameOverState.DisplayingTallyScreen)
                {
                    yield return null;
                    m_timeCounter += Time.deltaTime;
                    if (m_timeCounter > m_showTallyScreenTime)
                        ShowTallyScreen();
                }
            }
        }

        private IEnumerator TakeScreenShot()
        {
            // Rendering waits for the end of the frame, then the main camera draws once into
            // m_renderTexture before its target is restored.
            yield return new WaitForEndOfFrame();
            Camera camera = Camera.main;
            camera.targetTexture = m_renderTexture;
            camera.Render();
            camera.targetTexture = null;
        }

        private IEnumerator GrayscaleEffect()
        {
            GameOverGrayscale grayscaleEffect = Camera.main.GetComponent<GameOverGrayscale>();
            grayscaleEffect.enabled = true;

            float totalEffectTime = m_gameOverMusicSlowdownTine;
            float dt = 0.0f;

            while (dt < totalEffectTime)
            {
                yield return null;
                dt += Time.deltaTime;
                // Magnitude ramps linearly: with a 2 s total it is 0.25 after 0.5 s.
                float magnitude = (dt / totalEffectTime);
                grayscaleEffect.m_magnitude = magnitude;
            }

            // The last frame can push dt past the total, and a zero total skips the loop, so
            // magnitude is set to exactly 1 here.
            grayscaleEffect.m_magnitude = 1.0f;
        }

        private void UpdateNewspaperTexts()
        {
            CultureInfo ci = new CultureInfo(LocalizationManager.CurrentLanguageCode);
            // "D" is the long date pattern of the current language's culture.
            m_textDate.text = System.DateTime.Now.ToString("D", ci);

            string cityTerm = LevelConfig.Instance.ScenarioName;
            string headlineTitleTerm = NewspaperTitleTermPrefix + cityTerm;
            m_textTitle.text = LocalizationManager.GetTermTranslation(headlineTitleTerm);

            string cityName = LocalizationManager.GetTermTranslation(CityNameTermPrefix + cityTerm);
            // Tags are replaced inside the template strings already on the Text components; the
            // max-height text receives both the city and the height values.
            m_textHeadline.text = m_textHeadline.text.Replace(tagCityName, cityName);
            m_textMaxHeight.text = m_textMaxHeight.text.Replace(tagCityName, cityName);

            m_textCitizens.text = m_textCitizens.text.Replace(tagPopulation, ResidentialManager.Instance.TotalPopulationReal.ToString());
            m_textMaxHeight.text = m_textMaxHeight.text.Replace(tagMaxHeight, MainLoop.Instance.MaxHeight.ToString());

            // Get a random text
            string randomTextTerm = string.Format("Newspaper/RandomText{0:d}", UnityEngine.Random.Range(0, 4));
            m_textRandom.text = LocalizationManager.GetTermTranslation(randomTextTerm);
        }


        /// <summary>
        /// Recreated in each Start, so every game over begins with a fresh status of None.
        /// </summary>
        private static RequestGameOverMessage s_requestGameOverMessage = null;

        enum EGameOvertImageStatus
        {
            None,
            Requested,
            Ready,     // Downloaded but not shown
            Displayed, // shown
            Dismissed  // closed.
        }

        class RequestGameOverMessage : Balancity.Services.OnlineServices.RequestImageMessage
        {
          

            private EGameOvertImageStatus m_status;
            public override void OnDismiss()
            {
                // just remove and restore normal flow
                m_status = EGameOvertImageStatus.Dismissed;
            }

            public override void OnError(string message)
            {
                Debug.Log("Error:" + message);
                m_status = EGameOvertImageStatus.Dismissed;
            }

            public override void OnReadyToShow()
            {
                // A message arriving after an error has already marked it Dismissed is not shown.
                if( m_status == EGameOvertImageStatus.Dismissed ) return;

                Debug.Log("displayed!");

                m_status = EGameOvertImageStatus.Ready;

            }

            public void StartRequest(int gameModeID)
            {
                if (m_status == EGameOvertImageStatus.Dismissed) return;

                Status = EGameOvertImageStatus.Requested;
                var msgData = new Dictionary<string, object>();
                msgData.Add("gameModeID", gameModeID );
                // The request names the GameOverMessage and carries the game mode id.
                this.RequestMessage( 8f, "GameOverMessage", msgData);
            }

            public EGameOvertImageStatus Status
            {
                get
                {
                    return m_status;
                }
                set
                {
                    m_status = value;
                }
            }

            public void ShowTheMessage()
            {
                ShowMessage();
                // Status becomes Displayed so that RunGameOver keeps waiting until OnDismiss sets
                // Dismissed.
                Status = EGameOvertImageStatus.Displayed;
            }
        }
    }
}
