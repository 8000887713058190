/*
 * Runs the end-of-mission screen. Start puts the main loop into GameOver, works out the coin
 * reward, records the level as finished and starts PanelSequence. The coroutine plays an open
 * animation chosen by whether coins are due, counts the coins up on screen and credits them once
 * the animation ends. It then waits for GoToNextMission or GoToMainMenu, plays the close
 * animation, and either loads the next mission or returns to the main menu. Each wait for an
 * animation ends only when AnimationFinished is called.
 */
using Balancity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class MissionFinishPanel : BaseMenuPanel
    {

        [Header("Components")]
        public Text m_coinsCounter;
        public CanvasGroup m_canvasGroup;

        [Header("Animations")]
        public AnimationClip m_openAnimation;
        public AnimationClip m_closeAnimation;

        [Header("Animations - No Coins")]
        public AnimationClip m_openAnimationNoCoins;
        public AnimationClip m_closeAnimationNoCoins;

        [Header("Animations - Controllers")]
        public Animator m_myAnimator;

        [Header("Panel Specifics")]
        public Button m_nextMissionButton;

        /// <summary>
        /// Polled by PanelSequence; cleared before each animation and set by AnimationFinished.
        /// </summary>
        private bool m_animationFinishedFlag;
        private string m_nextMission = string.Empty;
        /// <summary>
        /// Zero when the level was already finished or a config was missing; zero selects the
        /// no-coin animations and skips crediting.
        /// </summary>
        private int m_coinsToReward;
        private bool m_startCoinsCount;

        private enum UserSelection
        {
            None,
            NextMission,
            MainMenu,
        };
        private UserSelection m_userSelection;

        // Use this for initialization
        void Start()
        {
            MonoSingleton<MainLoop>.Instance.SetMainLoopState(MainLoop.MainLoopState.GameOver);
            Debug.Log("Mission complete::START");
            m_canvasGroup.alpha = 0;
            // Make sure to setup the coin counter
            m_coinsToReward = 0;
            // The reward is granted only on the first finish. HasFinishedLevel is checked here,
            // before AddFinishedLevel below marks the level, so swapping the two would always give
            // zero coins.
            if (MonoSingleton<LevelConfig>.Instance != null)
            {
                var storeConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig();
                if (storeConfig != null)
                {
                    if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(MonoSingleton<LevelConfig>.Instance.m_levelUID))
                    {
                        m_coinsToReward = storeConfig.GetMainPrizeForChallenge(MonoSingleton<LevelConfig>.Instance.m_levelUID);
                        m_coinsCounter.text = string.Empty;

                        Debug.Log("Got in " + MonoSingleton<LevelConfig>.Instance.m_levelUID + " coins:" + m_coinsToReward);
                    }
                    else
                    {
                        Debug.Log("Mission already finished " + MonoSingleton<LevelConfig>.Instance.m_levelUID);
                    }
                }
                else
                {
                    Debug.LogError("Store config not found!");
                }
            }
            else
            {
                Debug.LogError("NO LEVEL CONFIG!!!");
            }

            Services.Telemetry.LevelCompleted(m_coinsToReward);

            // Race condition! If we call these items before AddCredits finish.. they become 0 all the times ... so, we do it after
            MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(MonoSingleton<LevelConfig>.Instance.m_levelUID);
            GameOverSequence.DisableHud();
            // Start Show Sequence
            StartCoroutine(PanelSequence());
            // PanelSequence has already run up to its first yield, but it reads this name only
            // after a selection, so setting it here is early enough. An empty name disables the
            // next-mission button.
            m_nextMission = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().MissionsConfiguration.GetNextMissionFileName(MonoSingleton<LevelConfig>.Instance.m_levelUID);
            if (m_nextMission.Length == 0)
            {
                m_nextMissionButton.interactable = false;
            }
            Debug.Log("Next Mission:" + m_nextMission);

            // Display the mayor tip
            TallyScreenPanel.ShowMayorTip();
        }

        public void AnimationFinished()
        {
            Debug.Log("AnimationFInished event");
            m_animationFinishedFlag = true;
        }

        private IEnumerator PanelSequence()
        {
            Debug.Log("Start Panel sequence!" + m_coinsToReward);

            // Play Open Animation
            if (m_coinsToReward > 0)
            {
                Debug.Log("Play anuim1:" + m_openAnimation.name);
                m_myAnimator.Play(m_openAnimation.name);
            }
            else
            {
                m_myAnimator.Play(m_openAnimationNoCoins.name);
                Debug.Log("Play anuim2:" + m_openAnimationNoCoins.name);
            }
            m_canvasGroup.alpha = 1;
            // A choice made while the open animation plays is kept for after it.
            m_userSelection = UserSelection.None;
            // Wait for the completion of the animation
            m_animationFinishedFlag = false;
            m_startCoinsCount = false;

            float targetCoins = m_coinsToReward;
            float currentCoins = 0;
            // Coins rise by the reward amount per real second, so the count takes about one
            // second. For example, a reward of 200 at 0.02-second frames adds 4 per frame. The
            // integer value is clamped to the reward, and counting starts only after
            // StartCoinsCount.
            while (!m_animationFinishedFlag)
            {
                if (m_startCoinsCount && m_coinsToReward > 0)
                {
                    currentCoins += m_coinsToReward * Time.unscaledDeltaTime;
                    int currentCoinsTemp = (int)currentCoins;
                    if(currentCoinsTemp > m_coinsToReward)
                    {
                        currentCoinsTemp = m_coinsToReward;
                    }
                    m_coinsCounter.text = currentCoinsTemp.ToString();
                }
                yield return null;
            }
            // Add the coins after finishing the animation
            if (m_coinsToReward > 0)
            {
                // Credits are added once, after the open animation ends, whatever the counter
                // showed; the text is then set to the exact reward.
                MonoSingleton<ProgressionManager>.Instance.AddCredits(m_coinsToReward);
            }
            if (m_coinsToReward > 0)
            {
                m_coinsCounter.text = m_coinsToReward.ToString();
            }
            // Animation finished... make sure the content is the correct one...
            Debug.Log("Animation finito!");
            // Wait for the user to choose something from this screen... then start the close animation
            // Only the first choice counts; GoToNextMission and GoToMainMenu ignore later presses.
            while (m_userSelection == UserSelection.None)
            {
                yield return null;
            }
            Debug.Log("Selection Done!:" + m_userSelection);
            // Start the close animation...
            if (m_coinsToReward > 0)
            {
                Debug.Log("Play close:1" + m_closeAnimation.name);
                m_myAnimator.Play(m_closeAnimation.name);
            }
            else
            {
                Debug.Log("Play close:2" + m_closeAnimationNoCoins.name);
                m_myAnimator.Play(m_closeAnimationNoCoins.name);
            }
            // Cleared again so the wait below needs a fresh AnimationFinished from the close
            // animation.
            m_animationFinishedFlag = false;
            while (!m_animationFinishedFlag)
            {
                yield return null;
            }
            Debug.Log("Animation done 2!");
            switch (m_userSelection)
            {
                case UserSelection.NextMission:
                    {
                        // Guards against loading an empty scene name; in that case the panel stays
                        // open.
                        if (m_nextMission.Length != 0)
                        {
                            ClosePanel();
                            MonoSingleton<MissionManager>.Instance.UpdateNextMission();
                            Loading.Instance.LoadScene(m_nextMission);
                        }
                    }
                    break;
                // default covers any other value; None cannot reach this point because the loop
                // above waits until a choice is made.
                case UserSelection.MainMenu:
                default:
                    {
                        MonoSingleton<BaseMenuManager>.Instance.CloseAllPanels();
                        GameState.DeleteAutoSave();
                        MonoSingleton<MainLoop>.Instance.QuitToMainMenu();
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the coin count-up inside the open animation's wait loop; has no effect when no
        /// coins are due.
        /// </summary>
        public void StartCoinsCount()
        {
            m_startCoinsCount = true;
        }

        public void GoToNextMission()
        {
            // When the level config requests it, a game-over ad is shown before the choice is
            // recorded.
            if (MonoSingleton<LevelConfig>.Instance.m_showAdWhenFinished)
            {
                TallyScreenPanel.ShowGameOverAd();
            }

            if (m_userSelection == UserSelection.None)
            {
                m_userSelection = UserSelection.NextMission;
            }
            Debug.Log("GoTo Next Mision:" + m_userSelection);
        }

        public void GoToMainMenu()
        {
            if (MonoSingleton<LevelConfig>.Instance.m_showAdWhenFinished)
            {
                TallyScreenPanel.ShowGameOverAd();
            }

            if (m_userSelection == UserSelection.None)
            {
                m_userSelection = UserSelection.MainMenu;
            }
            Debug.Log("GoTo Main Menu:" + m_userSelection);
        }

        public void Share()
        {
            MonoSingleton<ScenarioBasics>.Instance.SharePicture();
        }
    }
}
