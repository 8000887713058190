// Stand-in for Firebase Invites (Firebase.Invites): sending answers not sent, conversion answers
// false, and no invite ever arrives (start-up reports none).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Invites
{
    public class Invite
    {
        public string TitleText { get; set; }

        public string MessageText { get; set; }

        public string CallToActionText { get; set; }

        public Uri DeepLinkUrl { get; set; }
    }

    public class SendInviteResult
    {
        internal SendInviteResult()
        {
        }

        public IEnumerable<string> InvitationIds { get; } = new string[0];
    }

    public class InviteReceivedEventArgs : EventArgs
    {
        private InviteReceivedEventArgs()
        {
        }

        public string InvitationId { get; }

        public Uri DeepLink { get; }
    }

    public class InviteErrorReceivedEventArgs : EventArgs
    {
        private InviteErrorReceivedEventArgs()
        {
        }

        public string ErrorMessage { get; }
    }

    public static class FirebaseInvites
    {
        /// <summary>Never raised: no invite arrives here.</summary>
        public static event EventHandler<InviteReceivedEventArgs> InviteReceived { add { } remove { } }

        /// <summary>Raised once for each new handler, on the next frame: no invite arrived at start-up.</summary>
        public static event EventHandler<EventArgs> InviteNotReceived
        {
            add { GooglePlayGames.ServiceFrames.NextFrame(() => value(null, EventArgs.Empty)); }
            remove { }
        }

        /// <summary>Never raised.</summary>
        public static event EventHandler<InviteErrorReceivedEventArgs> ErrorReceived { add { } remove { } }

        /// <summary>Completes with no invitation ids: nothing is sent.</summary>
        public static Task<SendInviteResult> SendInviteAsync(Invite invite)
        {
            return Task.FromResult(new SendInviteResult());
        }

        public static Task<bool> ConvertInvitationAsync(string invitationId)
        {
            return Task.FromResult(false);
        }
    }
}
