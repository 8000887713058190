/*
 * Entry panel that plays music and, each frame, drives a static splash-image request through its
 * states before choosing a panel. The request's callbacks move it to GotResponse or Dismissed,
 * Update then moves it on to requesting image resources, and the ready-to-show callback displays
 * the message unless it was already dismissed. Panel selection waits until there is no request or
 * it is Dismissed. The first selection in a run opens the splash panel, and later ones go straight
 * to the main menu.
 */
using UnityEngine;
using Balancity.Services;
using static Balancity.Services.OnlineServices;

namespace Balancity
{
	/// <summary>
	/// Decided if we are showing the splash screen or not.
	/// </summary>
	public class SplashProxyPanel : BaseMenuPanel
	{
		/// <summary>
		/// Per-instance flag, so each proxy instance selects once, while the static m_shownSplash
		/// lasts for the whole run.
		/// </summary>
		bool m_selectedPanel = false;
		[SerializeField]
		SplashPanel m_splashPanel;

		[SerializeField]
		AudioClip m_music;

		static bool m_shownSplash = false;


		static RequestSplashMessage s_requestSplashMsg;

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

			AudioManager.Instance.PlayMusic(m_music);

        }

		/// <summary>
		/// Only Dismissed lets Update go on to select a panel; Displayed holds until the message is
		/// dismissed.
		/// </summary>
		private enum ESplashImageStatus
		{
			None,
			Requested,
			GotResponse,
			RequestedImageResources,//We dont need to wait for a response on this one at the moment
			Displayed,
			Dismissed,
		}

		class RequestSplashMessage : RequestImageMessage
		{
			DeltaDNA.Engagement m_response;
			ESplashImageStatus m_status;

            public ESplashImageStatus Status
            {
                get
                {
                    return m_status;
                }

                set
                {
                    m_status = value;
                }
            }

            public override void OnDismiss()
			{
				m_status = ESplashImageStatus.Dismissed;
			}

			/// <summary>
			/// Errors count as dismissed, so Update stops waiting and selects a panel.
			/// </summary>
			public override void OnError(string message)
			{
				Debug.Log("RequestSplashMessage Error:" + message);
				m_status = ESplashImageStatus.Dismissed;
			}

			/// <summary>
			/// The response is stored but image resources are not requested yet; the next Update
			/// sees GotResponse and calls ProceedToRequestImageResources.
			/// </summary>
			public override void OnGotResponse(DeltaDNA.Engagement response)
			{
				Debug.Log("Got first response, but lets wait before requesting resources");
				m_status = ESplashImageStatus.GotResponse;
				m_response = response;
			}

			public override void OnReadyToShow()
			{
				if (m_status == ESplashImageStatus.Dismissed)
				{
					Debug.Log("Already dismissed, move forward!");
					return;//We already dismissed it!
				}

				Debug.Log("RequestSplashMessage displayed!");
				ShowMessage();
				m_status = ESplashImageStatus.Displayed;

			}

			/// <summary>
			/// Does nothing once dismissed; otherwise marks the static request Requested and asks
			/// for "splashMessage", passing 8.0f.
			/// </summary>
			public void StartRequest()
			{
				if (m_status == ESplashImageStatus.Dismissed)
				{
					return;//We already dismissed it!
				}

				//...Tag the right status
				s_requestSplashMsg.Status = ESplashImageStatus.Requested;
				//Start the request
				s_requestSplashMsg.RequestMessage(8.0f, "splashMessage", null);
			}




			public void ProceedToRequestImageResources()
			{
				m_status = ESplashImageStatus.RequestedImageResources;
				RequestImageResources(m_response);//We dont have to wait for the image resource to finish loading
			}
		}

		/// <summary>
		/// Replaces any earlier request with a new one and starts it; until this is called, Update
		/// selects a panel on its first frame.
		/// </summary>
		public static void StartSplashImageRequest()
		{
			Debug.Log("Start display splash image");
			s_requestSplashMsg = new RequestSplashMessage();
			s_requestSplashMsg.StartRequest();
		}

		void Update()
		{
			if(s_requestSplashMsg != null)
			{
				// Every state except Dismissed returns early and postpones selection; Requested
				// and RequestedImageResources call HasTimedOut each frame while waiting.
				switch(s_requestSplashMsg.Status)
				{
				case ESplashImageStatus.None:
					Debug.Log("This should not be happening");
					return;
				case ESplashImageStatus.Requested:
					s_requestSplashMsg.HasTimedOut();
					return;
				case ESplashImageStatus.GotResponse:
					s_requestSplashMsg.ProceedToRequestImageResources();
					return;
				case ESplashImageStatus.RequestedImageResources:
					s_requestSplashMsg.HasTimedOut();
					return;
				case ESplashImageStatus.Displayed:
					return;
				case ESplashImageStatus.Dismissed:
					break;
				}
			}


			if (!m_selectedPanel) 
			{
				m_selectedPanel = true;

				// The first proxy of a run opens the splash, later ones transition to the main
				// menu via the splash panel.
				if (!m_shownSplash)
				{
					//Show the splash
					Debug.Log("SHOW THE SPLASH PANEL!");
					m_shownSplash = true;
					BaseMenuManager.Instance.OpenPanel(m_splashPanel);
				}
				else
				{
					//Go straight to main menu
					m_splashPanel.GoToMainMenu();
		        }
			}
		}
    }
}
