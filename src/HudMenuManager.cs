/*
 * In-game menu manager. It exposes HUD actions for the alert icons and for the pause, store,
 * purchase and start-screen panels, and keeps the credits counter in step with the progression
 * manager. Every panel opening pauses the main loop through OnOpenPanel, and closing all panels
 * unpauses it. Clicking an alert asks the matching incident manager to look at that incident. Most
 * panels are opened through the BaseMenuManager singleton rather than through this instance.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class HudMenuManager : BaseMenuManager
    {
        [Header("Panel prefabs")]
        public GameObject m_pauseMenuPanelPrefab;
        public GameObject m_purchasePowerupPanelPrefab;
        public GameObject m_startScreenPanelPrefab;
        public GameObject m_purchaseBoosterSlotPrefab;
        public GameObject m_milestoneCelebrationPrefab;
        public GameObject m_missionFinishPrefab;

        [Header("Helpers items")]
        public GameObject m_scrollHelper;

        [Header("Hud items")]
        public GameObject m_powerupButtons;
        public GameObject m_creditsInfo;

        public GameObject m_alertFire;
        public GameObject m_alertCrime;
        public GameObject m_alertHealth;
        public GameObject m_alertRiot;

        public GameObject m_dooberCanvas;
        public HudGoalsContainer m_hudGoalsContainer;
        public StartScreen m_startScreen;
        public Text m_hudCreditsText;
        public AudioClip m_bipSound;
        /// <summary>
        /// Animated credits text, set up in OnStart and given the current credit count on every
        /// base update.
        /// </summary>
        private DynamicText<int> m_creditsCounter = new DynamicText<int>();

        /// <summary>
        /// Seconds of scaled time between a milestone and its celebration panel.
        /// </summary>
        public float m_milestoneCelebrationStartDelay = 0.5f;

        public void SharePicture()
        {
            MonoSingleton<ScenarioBasics>.Instance.SharePicture();
        }

        /// <summary>
        /// The four Display methods only show or hide their alert object; callers decide when an
        /// alert applies.
        /// </summary>
        public void DisplayFireAlert(bool value)
        {
            m_alertFire.SetActive(value);
        }

        public void DisplayRiotAlert(bool value)
        {
            m_alertRiot.SetActive(value);
        }

        public void DisplayCrimeAlert(bool value)
        {
            m_alertCrime.SetActive(value);
        }

        public void DisplayHealthAlert(bool value)
        {
            m_alertHealth.SetActive(value);
        }

        public void OnClickAlertFire()
        {
            MonoSingleton<FireMgr>.Instance.LookAtAFire();
        }

        public void OnClickAlertCrime()
        {
            MonoSingleton<RobberyManager>.Instance.LookAtARobbery();
        }

        public void OnClickAlertHealth()
        {
            MonoSingleton<FallenCitizenManager>.Instance.LookAtAFallenCitizen();
        }

        public void OnClickAlertRiot()
        {
            MonoSingleton<RiotManager>.Instance.LookAtARiot();
        }

        public void ShowPauseMenu()
        {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(m_pauseMenuPanelPrefab);
        }

        public void ShowMissionFinishScreen()
        {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(m_missionFinishPrefab);
        }

        public void ShowMilestoneCelebration()
        {
            StartCoroutine(MilestoneCelebrationCoroutine());
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, unlike the real-time waits in the connecting panels.
        /// The panel opens only if the main loop is still in Playing after the delay, so a
        /// milestone reached just before leaving play shows nothing.
        /// </summary>
        private IEnumerator MilestoneCelebrationCoroutine()
        {
            yield return new WaitForSeconds(m_milestoneCelebrationStartDelay);

            if (MonoSingleton<MainLoop>.Instance.State == MainLoop.MainLoopState.Playing)
            {
                OpenPanelPrefab(m_milestoneCelebrationPrefab);
            }
        }

        public void OnAddCoins()
        {
            // The store panel prefab comes from the store config, not from a field on this
            // manager.
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig().m_storeMenuPanelPrefab);
        }

        public void ShowPurchasePowerupDialog(Powerup.EPowerupType type)
        {
            // The as cast gives null when the prefab's panel is not a PurchasePowerup, and then no
            // panel opens. Setup runs before OpenPanel so the panel knows its powerup type when it
            // is shown.
            PurchasePowerup purchasePanel = MonoSingleton<BaseMenuManager>.Instance.InstantiatePanelPrefab(m_purchasePowerupPanelPrefab) as PurchasePowerup;

            if (purchasePanel)
            {
                purchasePanel.Setup(type);
                MonoSingleton<BaseMenuManager>.Instance.OpenPanel(purchasePanel);
            }
        }

        public void ShowPurchaseBoosterSlotDialog()
        {
            PurchaseBoosterSlot purchasePanel = MonoSingleton<BaseMenuManager>.Instance.InstantiatePanelPrefab(m_purchaseBoosterSlotPrefab) as PurchaseBoosterSlot;

            if (purchasePanel)
            {
                MonoSingleton<BaseMenuManager>.Instance.OpenPanel(purchasePanel);
            }
        }

        /// <summary>
        /// Pauses whenever any panel opens, whatever its type; the game is unpaused only from
        /// OnCloseAllPanels.
        /// </summary>
        protected override void OnOpenPanel(BaseMenuPanel panel)
        {
            MonoSingleton<MainLoop>.Instance.PauseGame();
        }

        protected override void OnCloseAllPanels()
        {
            MonoSingleton<MainLoop>.Instance.UnPauseGame();
        }

        protected override void OnStart()
        {
            m_creditsCounter.InitializeWithGameObject(m_hudCreditsText, "[CREDITS]", 0, m_bipSound, 0.5f);
            m_creditsCounter.FormatType = DynamicTextFormat.CommaSeparated;
        }

        protected override void OnBaseMenuUpdate()
        {
            // Read from the progression manager on each base update, so credits added anywhere
            // reach the HUD without a separate call.
            m_creditsCounter.Update(MonoSingleton<ProgressionManager>.Instance.GetCreditsCount());
        }

        public void OpenStartScreen()
        {
            // As with the purchase dialogs, the cast gives null if the prefab holds a different
            // panel type, and then OpenPanel is skipped.
            StartScreenPanel startScreenPanel = MonoSingleton<BaseMenuManager>.Instance.InstantiatePanelPrefab(m_startScreenPanelPrefab) as StartScreenPanel;

            if (startScreenPanel)
            {
                MonoSingleton<BaseMenuManager>.Instance.OpenPanel(startScreenPanel);
            }
            m_startScreen.Open(startScreenPanel);
        }
    }
}
