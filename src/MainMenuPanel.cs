/*
 * Fills the main menu each time the panel is entered: the best height, the finished-over-available
 * challenge count, and the new badges for challenges and scenarios. The badges read the same
 * marker entries that ChallengeButton writes. Every frame the panel hides the connect button while
 * Facebook is connected.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Balancity;

namespace Balancity
{
    public class MainMenuPanel : BaseMenuPanel
    {
        [SerializeField] private Text m_maxHeight = null;
        [SerializeField] private GameObject m_connectButton = null;
        [SerializeField] private Text m_challengesCountText = null;
        [SerializeField] private GameObject m_newChallenges = null;
        [SerializeField] private GameObject m_newScenarios = null;
        [SerializeField] private ScenariosMenuPanel m_scenariosPanel = null;

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

            // Replaces the [MAXHEIGHT] token in the inspector text with the progression manager's
            // value.
            m_maxHeight.text = m_maxHeight.text.Replace("[MAXHEIGHT]", MonoSingleton<ProgressionManager>.Instance.MaxHeight.ToString());

            // Update challenges count
            var globalConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
            var challengesConfig = globalConfig.MissionsConfiguration;
            // For example, 3 finished out of 10 available shows "3/10".
            m_challengesCountText.text = challengesConfig.GetFinishedChallengesCount() + "/" + challengesConfig.GetAvailableChallengesCount();

            // Update new challenges
            bool hasNewChallenges = false;
            foreach (var challenge in challengesConfig.m_challenges)
            {
                // A challenge counts as new when it is flagged show-new, is not finished, and
                // lacks its "_<UID>_NEW" marker; the loop stops at the first match.
                if (challenge.m_showNew && !MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(challenge.m_levelUID))
                {
                    string newKey = "_" + challenge.m_levelUID + "_NEW";
                    if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(newKey))
                    {
                        hasNewChallenges = true;
                        break;
                    }
                }
            }
            m_newChallenges.SetActive(hasNewChallenges);

            // Update new scenarios
            bool hasNewScenarios = false;
            var scenariosInfos = m_scenariosPanel.ScenariosInfo;
            foreach (var scenarioInfo in scenariosInfos)
            {
                // Scenarios build their marker from the scene name with a "_SN_" prefix, and must
                // also be available and not yet unlocked.
                if (scenarioInfo.m_isAvailable && scenarioInfo.m_showNew && !MonoSingleton<ProgressionManager>.Instance.HasUnlockedScenario(scenarioInfo.m_scenarioSceneName))
                {
                    string newKey = "_SN_" + scenarioInfo.m_scenarioSceneName + "_NEW";
                    if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(newKey))
                    {
                        hasNewScenarios = true;
                        break;
                    }
                }
            }
            m_newScenarios.SetActive(hasNewScenarios);
        }

        void Update()
        {
            UpdateButtons();
        }

        void UpdateButtons()
        {
            // Polled every frame so the button follows a login made while the menu is open.
            bool isConnected = FacebookConnection.IsConnected();
            m_connectButton.SetActive(!isConnected);
        }

        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
