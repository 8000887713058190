/*
 * Follows the same flow as the Facebook panel but for game services sign-in. After the enter
 * transition and a half-second real-time wait, it signs in, stores the result and closes, showing
 * an error box first if sign-in fails.
 */
using Balancity;
using System.Collections;
using UnityEngine;

namespace Balancity
{
    public class GameServicesConnectingPanel : BaseMenuPanel
    {
        [SerializeField] private MessageBox m_messageBoxError = null;

        public override void OnEnterTransitionFinished()
        {
            base.OnEnterTransitionFinished();
            StartCoroutine(StartLoginCoroutine());
        }

        private IEnumerator StartLoginCoroutine()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            Services.GameServices.SignIn(OnLoginFinished);
        }

        private void OnLoginFinished(bool success)
        {
            // Stored on success and failure alike, so a failed sign-in turns automatic sign-in
            // off.
            PlayerProfile.AutoSignInGameServices = success;

            if (!success)
            {
                m_messageBoxError.OpenMessageBox();
            }
            ClosePanel();
        }
    }
}
