/*
 * Fills a message box prefab: the message text through localization, and the button labels and
 * click events from terms or from a MessageBox definition. OverrideButtonAction then lets a caller
 * replace one button's handler after the box is set up, as ChallengeButton does for its video-ad
 * box.
 */
using Balancity;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Balancity
{
    public class MessageBoxPanel : BaseMenuPanel
    {
        [SerializeField] private Button[] m_buttons = null;
        [SerializeField] private Text[] m_buttonTexts = null;
        [SerializeField] private Text m_messageText = null;

        /// <summary>
        /// Sets only the message and the first button's label; the other buttons keep their text.
        /// </summary>
        public void UpdateInfo1(string messageTerm, string buttonTerm)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(messageTerm);
            m_buttonTexts[0].text = LocalizationManager.GetTermTranslation(buttonTerm);
        }

        public void UpdateInfo(string messageTerm, string[] buttonTerms)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(messageTerm);

            // Button labels are written as given, one per text slot in order; entries beyond the
            // last slot are dropped.
            int idx = 0;
            foreach (var terms in buttonTerms)
            {
                m_buttonTexts[idx].text = terms;
                ++idx;
                if (idx >= m_buttonTexts.Length)
                    break;
            }
        }

        public void UpdateInfo(MessageBox.Definition info)
        {
            // The definition and the prefab must have the same button count; on a mismatch the
            // error is logged and the panel keeps its previous content.
            if (m_buttons.Length != info.m_buttons.Length)
            {
                Debug.LogError("MessageBox buttons count does not match prefab buttons count!");
                return;
            }

            m_messageText.text = LocalizationManager.GetTermTranslation(info.m_messageTerm);

            int idx = 0;
            foreach (var button in info.m_buttons)
            {
                m_buttons[idx].onClick = button.m_onClick;
                m_buttonTexts[idx].text = LocalizationManager.GetTermTranslation(button.m_textTerm);
                ++idx;
            }

            // A negative cancel index leaves the back button unchanged; otherwise that button also
            // acts as back, so index 1 makes the second button the back action.
            if (info.m_cancelButtonIdx >= 0)
            {
                m_backButton = m_buttons[info.m_cancelButtonIdx];
            }
        }

        public void OverrideButtonAction(int buttonIdx, UnityAction action)
        {
            // A new click event replaces the one shared with the definition, so only the given
            // action runs: RemoveAllListeners would leave its inspector-set listeners.
            m_buttons[buttonIdx].onClick = new Button.ButtonClickedEvent();
            m_buttons[buttonIdx].onClick.AddListener(action);
        }

        public void UpdateMsgText(string key)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(key);
        }
    }
}
