/*
 * Starts a Facebook login once the panel's enter transition finishes, after a half-second
 * real-time wait. It opens an error box if the login fails and closes the panel in every case.
 */
using Balancity;
using System.Collections;
using UnityEngine;

namespace Balancity
{
    public class FacebookConnectingPanel : BaseMenuPanel
    {
        [SerializeField] private MessageBox m_messageBoxError = null;

        public override void OnEnterTransitionFinished()
        {
            base.OnEnterTransitionFinished();
            StartCoroutine(StartLoginCoroutine());
        }

        private IEnumerator StartLoginCoroutine()
        {
            // The wait is in real time, so a zero time scale does not stall the login.
            yield return new WaitForSecondsRealtime(0.5f);
            FacebookConnection.Login(OnLoginFinished);
        }

        private void OnLoginFinished(bool success)
        {
            if (!success)
            {
                m_messageBoxError.OpenMessageBox();
            }
            ClosePanel();
        }
    }
}
