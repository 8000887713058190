/*
 * Splash-screen panel. On entry it sends a splash telemetry event once per run. Also once per run,
 * it compares a number read from a Resources text file with the configured latest and mandatory
 * versions to decide whether to open the update panel. Each frame it places the play and connect
 * buttons according to the Facebook connection state. Play sends the player to the FTUE scene, a
 * loaded autosave, or the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DeltaDNA;
using Balancity.Services;

namespace Balancity
{
	/// <summary>
	/// UI Panel that controls the splash screen.
	/// </summary>
	public class SplashPanel : BaseMenuPanel
	{
		[SerializeField]
		GameObject m_playButton;
		[SerializeField]
		GameObject m_connectButton;

		[SerializeField]
		BaseMenuPanel m_mainMenuPanel;

		[SerializeField]
		Animation m_mainMenuIntroAnim;

		/// <summary>
		/// Static, so the splash telemetry event fires once per application run, not once per panel
		/// entry.
		/// </summary>
		static bool sFirstTimeRun = true;
		[SerializeField]
		GameObject m_facebookConnectingPrefab;

        [SerializeField]
        UpdateAvailableMenuPanel m_updateAvailablePanel;

        /// <summary>
        /// Static, so the update panel is offered at most once per run; it is set only when that
        /// panel actually opens.
        /// </summary>
        static bool s_displayedUpdateMenu = false;

        /// <summary>
        /// Loads the text asset named by GlobalConfig.sPorongola and parses it as an integer, then
        /// subtracts 7, integer-divides by 3 and subtracts 200. For the text "1000" this gives 993,
        /// then 331, then 131. A missing file, empty text or unparsable text all yield 100.
        /// </summary>
        public static int ReadPorongon()
        {
            TextAsset file = Resources.Load(GlobalConfig.sPorongola) as TextAsset;
            if (file != null)
            {
                int porongon = 0;

                

                if (!string.IsNullOrEmpty(file.text) && int.TryParse(file.text, out porongon))
                {
                    porongon -= 7;
                    porongon /= 3;
                    porongon -= 200;
                    
                    return porongon;
                }
            }
            else
            {
                Debug.Log("NONES");
            }

            return 100; //Default to the low porongon! Always assume if there is a problem that we cant update
        }

		public override void OnEnterPanel()
		{
			base.OnEnterPanel();

			if (sFirstTimeRun)
			{
				Telemetry.SplashEvent();
				sFirstTimeRun = false;
			}

            //Check for updates
            if(!s_displayedUpdateMenu)
            {
                GlobalConfig config = ProgressionManager.Instance.GetGlobalConfig();

                int porongon = 200; //Default to the high porongon!
                porongon = ReadPorongon();


                Debug.Log("Poron:" + porongon);

                // Either configured version above the read value opens the update panel, and
                // continue is allowed only if the value still meets the mandatory version.
                // Example: value 131, latest 132 and mandatory 120 open the panel with continue
                // shown.
                if(porongon < config.LatestVersion || porongon < config.MandatoryVersion)
                {
                    Debug.Log("Opening the update panel! ##################################################");
                    BaseMenuManager.Instance.OpenPanel(m_updateAvailablePanel);
                    m_updateAvailablePanel.InitPanel(porongon >= config.MandatoryVersion);
                    s_displayedUpdateMenu = true;
                    return;
                }
            }
		}

		void Update()
		{
			UpdateButtons();
		}

		/// <summary>
		/// Runs every frame. When not connected, play moves to the negated local position of the
		/// connect button, so the two buttons sit symmetric about the origin. When connected, play
		/// moves to the origin and connect is hidden.
		/// </summary>
		void UpdateButtons()
		{
			bool isConnected = FacebookConnection.IsConnected();
			if (isConnected)
			{
				m_playButton.transform.localPosition = Vector3.zero;
				m_connectButton.SetActive(false);
			}
			else
			{
				m_playButton.transform.localPosition = -m_connectButton.transform.localPosition;
				m_connectButton.SetActive(true);
			}
		}
        

        public void Connect()
		{
            BaseMenuManager.Instance.OpenPanelPrefab(m_facebookConnectingPrefab);
        }

		/// <summary>
		/// Players who have not finished the FTUE go to the "FreeBuild" scene. Other players resume
		/// an autosave if one exists and loads, and otherwise go to the main menu.
		/// </summary>
		public void Play()
		{
			if (!ProgressionManager.Instance.HasCompletedFTUE())
			{
                //
                // Play the FTUE scene!
                //
                Loading.Instance.LoadScene("FreeBuild");
            }
            else
			{
                //
                // Try to load autosave
                //
                bool success = false;
                if (GameState.CheckForAutoSave())
                {
                    GameState autoSaveState = new GameState();
                    Debug.Log("Try to load autosave");
                    // Any result other than Sucessfull leaves success false, so the main menu
                    // opens instead.
                    if (autoSaveState.LoadAutoSave() == GameState.LoadResult.Sucessfull)
                    {
                        Loading.Instance.LoadSceneForGameState(autoSaveState, true);
                        success = true;
                        GoalsManager.Instance.RestoreProgress();
                    }
                }

                if (!success)
                {
                    GoToMainMenu();
                }
            }
		}

        /// <summary>
        /// SplashProxyPanel also calls this to skip the splash once it has been shown. It
        /// transitions to the main menu panel and plays its "MainMenuCameraIn" clip.
        /// </summary>
        public void GoToMainMenu()
        {
            BaseMenuManager.Instance.TransitionToPanel(m_mainMenuPanel);
            m_mainMenuIntroAnim.Play("MainMenuCameraIn");
        }
	}
}
