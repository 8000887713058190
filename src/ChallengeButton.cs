/*
 * Drives one challenge entry in a list. Init binds the entry to a challenge record and the
 * progression singleton. UpdateState turns availability and progress into a State value and shows
 * the matching images, and Select reacts to a press according to that state. The state comes from
 * the record's availability flag and from the progression manager's unlocked and finished sets. A
 * separate marker entry in the finished set records that the challenge's new badge has been seen.
 * Init must run before Update or Select, because both read the fields it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using Balancity;

namespace Balancity
{
    public class ChallengeButton : MonoBehaviour
    {
        /// <summary>
        /// Each value decides which images UpdateState shows and which branch Select takes.
        /// </summary>
        private enum State
        {
            Unavailable,
            UnlockeableWithVideoAd,
            Locked,
            Unlocked
        }

        /// <summary>
        /// Placement name passed to the ad service when a rewarded video is shown to unlock a
        /// challenge.
        /// </summary>
        private const string unlockScenarioAdZoneName = "unlockScenario";

        [Header("Challenge Button")]
        [SerializeField] private Text m_challengeNameText = null;
        [SerializeField] private Image m_challengeIconImage = null;
        [SerializeField] private GameObject m_checkmarkIconImage = null;
        [SerializeField] private GameObject m_rewardedAdImage = null;
        [SerializeField] private GameObject m_lockedImage = null;
        [SerializeField] private GameObject m_backgroundEnabledImage = null;
        [SerializeField] private GameObject m_backgroundDisabledImage = null;
        [SerializeField] private GameObject m_newIcon = null;

        [Header("Message Boxes")]
        [SerializeField] private MessageBox m_unlockVideoMessageBox = null;
        [SerializeField] private MessageBox m_unavailableMessageBox = null;
        [SerializeField] private MessageBox m_lockedMessageBox = null;

        private State m_state;
        private MissionsConfig.ChallengeInfo m_challengeInfo;
        private ProgressionManager m_progression;

        public void Init(MissionsConfig.ChallengeInfo challengeInfo)
        {
            // Set before UpdateState below, which reads it; Update and Select also depend on it.
            m_progression = MonoSingleton<ProgressionManager>.Instance;

            m_challengeInfo = challengeInfo;
            // For example, a level file name of "park01" names the object "challenge_park01".
            gameObject.name = "challenge_" + challengeInfo.m_levelFileName;

            // Localization term built from the UID; Select loads a scene named with the same
            // "Challenges/" prefix.
            string term = "Challenges/" + challengeInfo.m_levelUID;
            m_challengeNameText.text = I2.Loc.LocalizationManager.GetTermTranslation(term);

            UpdateState();

            // The object is activated only after its text and images are set.
            gameObject.SetActive(true);
        }

        void Update()
        {
            // Progress is polled every frame only in the video-ad state; in other states it is
            // refreshed only by Init or an outside call to UpdateState.
            if (m_state == State.UnlockeableWithVideoAd)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Unavailable takes precedence; otherwise the progression manager's unlocked set chooses
        /// between Unlocked and Locked.
        /// </summary>
        public void UpdateState()
        {
            // Check availability
            if (!m_challengeInfo.m_isAvailable)
            {
                m_state = State.Unavailable;
            }
            else
            {
                if (m_progression.HasUnlockedChallenge(m_challengeInfo.m_levelUID))
                {
                    m_state = State.Unlocked;
                }
                else
                {
                    m_state = State.Locked;
                }
            }

            // Setup elements
            bool enabled = m_state != State.Unavailable;
            // Locked and Unavailable both show the lock image. Only Unavailable swaps to the
            // disabled background, and the challenge icon is shown only when the challenge is
            // Unlocked.
            m_rewardedAdImage.SetActive(m_state == State.UnlockeableWithVideoAd);
            m_challengeIconImage.sprite = m_challengeInfo.m_icon;
            m_challengeIconImage.gameObject.SetActive(m_state == State.Unlocked);
            m_backgroundEnabledImage.SetActive(enabled);
            m_backgroundDisabledImage.SetActive(!enabled);
            m_lockedImage.SetActive(m_state == State.Locked || m_state == State.Unavailable);

            // Check if the player has won
            bool won = m_progression.HasFinishedLevel(m_challengeInfo.m_levelUID);
            if (won)
            {
                m_checkmarkIconImage.SetActive(true);
            }

            // Check if the icon is new
            bool shownew = false;
            // The badge needs the record's show-new flag, a challenge not yet won, and no marker
            // entry. For example, UID "c3" gives the marker "_c3_NEW", which Select adds to the
            // finished set and MainMenuPanel checks using the same format.
            if (m_challengeInfo.m_showNew && !won)
            {
                string keyNew = "_" + m_challengeInfo.m_levelUID + "_NEW";
                if (!m_progression.HasFinishedLevel(keyNew))
                {
                    shownew = true;
                }
            }
            m_newIcon.SetActive(shownew);
        }

        public void Select()
        {
            // Makes it not new
            m_progression.AddFinishedLevel("_" + m_challengeInfo.m_levelUID + "_NEW");
            m_newIcon.SetActive(false);

            // The marker is written before the state switch, so any press clears the badge, even
            // when the challenge only opens a message box.
            switch (m_state)
            {
                case State.Locked:
                    {
                        m_lockedMessageBox.OpenMessageBox();
                    }
                    break;
                case State.Unavailable:
                    {
                        m_unavailableMessageBox.OpenMessageBox();
                    }
                    break;
                case State.UnlockeableWithVideoAd:
                    {
                        m_unlockVideoMessageBox.OpenMessageBox();
                        // Button 0 of the unlock box is rewired to close the box and show a
                        // rewarded video. The unlock steps run only when the ad callback reports
                        // success; on failure nothing further happens.
                        m_unlockVideoMessageBox.Panel.OverrideButtonAction(0, () =>
                        {
                            m_unlockVideoMessageBox.CloseMessageBox();
                            Services.Ads.Show(Services.Ads.AdType.RewardedVideo, unlockScenarioAdZoneName, result =>
                            {
                                if (result)
                                {
                                    Services.Telemetry.UnlockScenarioVideo();

                                    m_progression.SaveUseVideoAdTimestamp();
                                    UnlockChallenge();
                                }
                            });
                        });
                    }
                    break;
                case State.Unlocked:
                    {
                        string challengeName = "Challenges/" + m_challengeInfo.m_levelUID;
                        // Unlocked challenges load the scene named by the same "Challenges/" term
                        // used for the title.
                        Loading.Instance.LoadScene(challengeName);
                    }
                    break;
            }
        }

        public void UnlockChallenge()
        {
        }
    }
}
