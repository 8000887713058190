/*
 * Shows one mission in a selection grid as coming soon, locked, open or won, and starts its level
 * when it is pressed while open. Init looks the UID up in the missions config, where each
 * challenge is locked until the challenge listed before it is finished, unless it is already won.
 * Press chooses between a message box and StartGame based on the state Init left. Update fades the
 * icon group in.
 */
using Balancity;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class MissionIcon : MonoBehaviour
    {
        [Header("Components")]
        public Image m_icon;
        public GameObject m_lock;
        public CanvasGroup m_group;
        public GameObject m_notAvailable;
        public MessageBoxPanel m_messageBox;
        public GameObject m_check;

        private string m_levelUID;
        private string m_levelToLoad;
        private bool m_isLocked;

        public void Init(string levelUID)
        {
            // An empty UID gives a coming-soon slot: invisible icon, no lock image, the
            // not-available marker shown, and the slot treated as locked.
            if (string.IsNullOrEmpty(levelUID))
            {
                m_lock.SetActive(false);
                m_icon.color = new Color(0, 0, 0, 0);
                m_notAvailable.SetActive(true);
                m_isLocked = true;
            }
            else
            {
                var globalConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
                var challengesConfig = globalConfig.MissionsConfiguration;
                m_isLocked = false;
                // Holds the UID of the entry before the current one; it stays empty for the first
                // entry, which is therefore never locked.
                string previousLevelUID = string.Empty;
                foreach (var challengeInfo in challengesConfig.m_challenges)
                {
                    if (string.Equals(levelUID, challengeInfo.m_levelUID))
                    {
                        Debug.Log("CHECK LEVEL: " + m_levelUID);
                        m_levelUID = challengeInfo.m_levelUID;
                        m_levelToLoad = challengeInfo.m_levelFileName;
                        m_icon.sprite = challengeInfo.m_icon;
                        m_icon.color = new Color(1, 1, 1, 1);
                        m_isLocked = false;

                        var won = MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(m_levelUID);
                        // Check if locked..
                        if (!string.IsNullOrEmpty(previousLevelUID))
                        {
                            // For example, with the list A, B, C and Init("C"), C is locked when B
                            // is not finished and C has not been won; whether A is finished does
                            // not matter.
                            if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(previousLevelUID) && !won)
                            {
                                m_lock.SetActive(true);
                                m_isLocked = true;
                                m_icon.color = new Color(1, 1, 1, 0.5f);
                            }
                        }
                        if(won)
                        {
                            m_check.SetActive(true);
                        }
                        break;
                    }
                    previousLevelUID = challengeInfo.m_levelUID;
                }
            }
        }

        public void Press()
        {
            // Checked first because a coming-soon slot is also marked locked; activeInHierarchy
            // also requires the object's parents to be active.
            if (m_notAvailable.activeInHierarchy)
            {
                m_messageBox.UpdateInfo1("selectChallenge_comming_soon", "generic_ok");
                m_messageBox.OpenPanel();
            }
            else if (!m_isLocked)
            {
                // The as cast expects the menu manager singleton to be a MainMenuManager.
                MainMenuManager mainMenuManager = MonoSingleton<BaseMenuManager>.Instance as MainMenuManager;
                mainMenuManager.StartGame(m_levelToLoad);
            }
            else
            {
                m_messageBox.UpdateInfo1("selectChallenge_locked", "generic_ok");
                m_messageBox.OpenPanel();
            }
        }

        public void Update()
        {
            if(m_group != null)
            {
                // Alpha rises by 4 per real second and is capped at 1, so a fade from 0 takes a
                // quarter of a second; the null check allows m_group to be left unset.
                m_group.alpha += Time.unscaledDeltaTime * 4;
                m_group.alpha = System.Math.Min(m_group.alpha, 1);
            }
        }
    }
}
