/*
 * Hooks Firebase Invites events so incoming invitations are logged, and can send an invite with
 * fixed text. Init must be called to subscribe the three static handlers. OnInviteReceived then
 * marks each received invitation as converted and logs the outcome, and SendInvite logs the IDs of
 * the invites that were sent.
 */
using System;
using Firebase.Invites;
using UnityEngine;

namespace Balancity.Services
{
internal class InviteFriends
{
	public InviteFriends ()
	{
	}

    /// <summary>
    /// Each call adds the handlers again, so repeated calls make every event be logged more than
    /// once.
    /// </summary>
    public static void Init()
    {
        // Register for invite events:
        FirebaseInvites.InviteReceived += OnInviteReceived;
        FirebaseInvites.InviteNotReceived += OnInviteNotReceived;
        FirebaseInvites.ErrorReceived += OnErrorReceived;
    }

    // An event fired if an incoming App Invite has been received.
    static void OnInviteReceived(object sender, InviteReceivedEventArgs e)
    {
        // The invitation ID and the deep link are tested independently, so an event that has only
        // a deep link still gets it logged.
        if (e.InvitationId != string.Empty)
        {
            UnityEngine.Debug.Log("Invite received: Invitation ID: " + e.InvitationId);
            // Conversion runs asynchronously; its result is only logged and nothing waits for it.
            FirebaseInvites.ConvertInvitationAsync(e.InvitationId).ContinueWith(conversionTask =>
            {
                // IsCompleted is also true for canceled and faulted tasks, so those cases are
                // tested first and IsCompleted is read last as success.
                if (conversionTask.IsCanceled)
                {
                    UnityEngine.Debug.Log("onversion canceled.");
                }
                else if (conversionTask.IsFaulted)
                {
                    UnityEngine.Debug.Log("Conversion encountered an error:" + conversionTask.Exception);
                }
                else if (conversionTask.IsCompleted)
                {
                    UnityEngine.Debug.Log("Conversion marked successfully.");
                }
                else
                {
                    UnityEngine.Debug.LogError("Unhandled invite conversion result!");
                }
            });
        }
        if (e.DeepLink.ToString() != string.Empty)
        {
            UnityEngine.Debug.Log("Invite received: Deep Link: " + e.DeepLink);
        }
    }

    // An event fired if no Invite was received on startup.
    static void OnInviteNotReceived(object sender, EventArgs e)
    {
        UnityEngine.Debug.Log("No Invite or Deep Link received on start up");
    }

    // An event fired if there was an error when receiving an invite.
    static void OnErrorReceived(object sender, InviteErrorReceivedEventArgs e)
    {
        UnityEngine.Debug.LogError("Error occurred received the invite: " + e.ErrorMessage);
    }

    public static void SendInvite()
    {
        UnityEngine.Debug.Log("Sending an invitation...");
        // The invite's title, message, call to action and deep link are fixed values set here.
        Invite invite = new Invite
        {
            TitleText = "Invites Test App",
            MessageText = "Please try my app! It's awesome.",
            CallToActionText = "Download it for FREE",
            DeepLinkUrl = new Uri("http://google.com/abc")
        };

        FirebaseInvites.SendInviteAsync(invite).ContinueWith(sendTask =>
        {
            if (sendTask.IsCanceled)
            {
                UnityEngine.Debug.Log("Invitation canceled.");
            }
            else if (sendTask.IsFaulted)
            {
                UnityEngine.Debug.LogError("Invitation encountered an error:" + sendTask.Exception);
            }
            else if (sendTask.IsCompleted)
            {
                // Result is read only in the success branch, because reading it on a faulted or
                // canceled task throws.
                foreach (var id in sendTask.Result.InvitationIds)
                {
                    UnityEngine.Debug.Log("SendInvite: Invite code: " + id);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Unhandled send invitation result!");
            }
        });
    }
}


}//end ns
