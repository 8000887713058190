/*
 * Starts the game: removes the dev-only objects, caps the frame rate, starts game services
 * (signing in at once when the player profile asks for it) and online services, then loads the
 * MainMenu scene through the Loading singleton. Telemetry, ads, invites and the splash-image
 * request wait for the online-services callback, which runs them whatever success value it
 * receives.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{
    public class Boot : MonoBehaviour
    {
        public GameObject[] m_devObjects;

        void Start()
        {
            //remove dev objects
            foreach (GameObject obj in m_devObjects)
            {
                Destroy(obj);
            }

            //set a fps cap for power saving
            Application.targetFrameRate = 30;

            //Init services
            Services.GameServices.Init();
            if (PlayerProfile.AutoSignInGameServices == true)
            {
                Debug.Log("Triggering AUTO SIGN IN to game services , from player preferences");
                Services.GameServices.SignIn(null);
            }

            Services.OnlineServices.Init((success) =>
            {
                Services.Telemetry.Init();

                //Ads after telemetry
                Services.Ads.Init();
                Services.InviteFriends.Init();

                //init splash images
                SplashProxyPanel.StartSplashImageRequest();
            });

            //start intro sequence
            StartCoroutine(IntroSequence());
        }

        private IEnumerator IntroSequence()
        {
            // Waits one frame, so the scene load starts after Start has returned.
            yield return null;
            MonoSingleton<Loading>.Instance.LoadScene("MainMenu");
        }
    }
}
