/*
 * Update prompt: InitPanel decides whether continuing is allowed, OpenUpdate opens the update URL
 * from the store config, and PressContinue closes the panel only when continuing is allowed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class UpdateAvailableMenuPanel : BaseMenuPanel
	{
        public GameObject m_continue_button; //We only show it if the porongon value is not low enough

        bool m_continue;

        public void InitPanel(bool bShowContinue)
        {
            m_continue = bShowContinue;
            m_continue_button.SetActive(m_continue);
        }

        public void OpenUpdate()
        {
            Application.OpenURL(ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().m_googlePlayUpdateUrl);
        }

        /// <summary>
        /// When continuing is not allowed the button is also hidden, so this does nothing and the
        /// panel stays open.
        /// </summary>
        public void PressContinue()
        {
            if (m_continue)
            {
                BaseMenuManager.Instance.ClosePanel(this);
            }

        }
	}
}
