/*
 * Game-over tally panel. On entry it enables rewind by coins, rewind powerup or rewarded video,
 * based on whether the main loop can rewind, the powerup count and video-ad availability. Each
 * rewind path ends in MainLoop.RestoreRewind. Going to the main menu or retrying first may show a
 * game-over ad, with a persisted counter deciding between interstitial and video.
 */
using Balancity.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class TallyScreenPanel : BaseMenuPanel
    {
        [Header("UI Components")]
        public Button m_rewindCoinsButton;
        public Button m_rewindVideoButton;
		public Button m_rewindPowerupButton;
        public Text m_rewindCostsText;
		public Text m_rewindPowerupAmount;
        /// <summary>
        /// Ad zone names passed to Ads.IsReady and Ads.Show; the rewind zone serves the rewarded
        /// video that pays for a rewind.
        /// </summary>
        private const string gameOverRewindAdZoneName = "gameOverRewind";
        private const string gameOverInterstitialAdZoneName = "gameOverInterstitial";
        private const string gameOverVideoAdZoneName = "gameOverVideo";


        ProgressionManager m_progression;

        MainLoop m_mainLoop;

		public HudGoalDescription m_goalDescriptionTemplate;

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

            m_progression = ProgressionManager.Instance;
            m_mainLoop = MainLoop.Instance;

            bool canRewind = m_mainLoop.CanRewind();

            m_rewindCoinsButton.interactable = canRewind;
			m_rewindPowerupButton.interactable = canRewind;

            // The video option also needs the progression's video-ad allowance and a ready
            // rewarded ad, checked only at entry.
            m_rewindVideoButton.interactable = canRewind && m_progression.CanUseVideoAdAgain() && Ads.IsReady(Ads.AdType.RewardedVideo, gameOverRewindAdZoneName);

            m_rewindCostsText.text = m_progression.GetGlobalConfig().GetStoreConfig().m_rewindCost.ToString();

			int rewindPowerupCount = m_progression.GetPowerupCount(Powerup.EPowerupType.Rewind);
            // Owning a rewind powerup swaps the coin button for the powerup button, so only one
            // paid rewind option shows besides video.
            if(rewindPowerupCount > 0)
            {
                m_rewindPowerupAmount.text = rewindPowerupCount.ToString();
                m_rewindCoinsButton.gameObject.SetActive(false);
				m_rewindPowerupButton.gameObject.SetActive(true);
            }
            else
            {
				m_rewindPowerupButton.gameObject.SetActive(false);
                m_rewindCoinsButton.gameObject.SetActive(true);
            }
            
            ShowMayorTip();
        }


		public static void ShowMayorTip()
		{
		}

        /// <summary>
        /// Skipped entirely with the no-ads token. Otherwise the persisted counter rises by one per
        /// call, and once it exceeds GameOverInterstitialAdsPerVideo it resets to 0 and a rewarded
        /// video is chosen. With that setting at 2, counters 1 and 2 pick interstitials and the
        /// third call picks a video and stores 0. The counter advances even when the ad is not
        /// ready.
        /// </summary>
        public static void ShowGameOverAd()
        {
			if(ProgressionManager.Instance.HasNoAdsToken())
			{
				Debug.Log("Skip Ad, has no ads token!");
				return;
			}

            bool useVideoAd = false;
            int gameOverAdsCounter = ProgressionManager.Instance.GetGameOverAdsCounter();
            ++gameOverAdsCounter;
            if(gameOverAdsCounter > ProgressionManager.Instance.GetGlobalConfig().GameOverInterstitialAdsPerVideo)
            {
                gameOverAdsCounter = 0;
                useVideoAd = true;
            }
            ProgressionManager.Instance.SetGameOverAdsCounter(gameOverAdsCounter);
            string zoneName = useVideoAd ? gameOverVideoAdZoneName : gameOverInterstitialAdZoneName;
            Ads.AdType adType = useVideoAd ? Ads.AdType.RewardedVideo : Ads.AdType.Interstitial;
            Debug.Log("Show game over ad: " + zoneName);
            if(Ads.IsReady(adType, zoneName))
            {
                Ads.Show(adType, zoneName, null);
            }
        }

        /// <summary>
        /// Assumes the active menu manager is a HudMenuManager; the cast throws otherwise.
        /// </summary>
        public void ShowStoreDialog()
        {
            ((HudMenuManager)BaseMenuManager.Instance).OnAddCoins();
        }

        public void GoToMainMenu()
        {
            ShowGameOverAd();
            Loading.Instance.LoadScene("MainMenu");
        }

        public void RetryLevel()
        {
            Telemetry.RestartGame();

            ShowGameOverAd();
            PowerupMgr.Instance.StopAllPowerups();
            BaseMenuManager.Instance.CloseAllPanels();
            Loading.Instance.ReloadScene();
        }

        public void Rewind()
        {
            int rewindCost = m_progression.GetGlobalConfig().GetStoreConfig().m_rewindCost;
            // Without enough credits nothing is spent and the store opens through the HUD instead.
            if(m_progression.GetCreditsCount() >= rewindCost)
            {
                m_progression.UseCredits(rewindCost);
                Telemetry.TallyRewind(rewindCost);
                m_mainLoop.RestoreRewind();
            }
            else
            {
                ShowStoreDialog();
            }
        }


		/// <summary>
		/// Does not check the count; its button is shown only when the count was above zero at
		/// entry.
		/// </summary>
		public void UseRewindPowerup()
		{
			//
			// Use a rewind powerup!
			//
			m_progression.UsePowerup(Powerup.EPowerupType.Rewind);
			m_mainLoop.IncrementPowerupsUsed();
			Telemetry.UsePowerup(Powerup.EPowerupType.Rewind.ToString());

			m_mainLoop.RestoreRewind();
		}

        /// <summary>
        /// The rewind, telemetry and video-use timestamp happen only in the callback, and only when
        /// the ad reports success.
        /// </summary>
        public void RewindVideo()
        {
            Ads.Show(Ads.AdType.RewardedVideo, gameOverRewindAdZoneName, result =>
            {
                if(result)
                {
                    Telemetry.TallyRewindVideo();
                    m_progression.SaveUseVideoAdTimestamp();
                    m_mainLoop.RestoreRewind();
                }
            });
        }
    }
}
