// Stand-in for the DeltaDNA SDK's image messages (DeltaDNA.ImageMessage): made only from an
// engagement that holds an image; it is fetched at once, and once shown it is dismissed on the
// next frame (nobody is there to look at it).
using System;
using GooglePlayGames;

namespace DeltaDNA
{
    public class ImageMessage
    {
        private ImageMessage()
        {
        }

        public event Action OnDidReceiveResources;

        /// <summary>Never raised: resources are always at hand.</summary>
        public event Action<string> OnDidFailToReceiveResources { add { } remove { } }

        public event Action<EventArgs> OnDismiss;

        /// <summary>Null when the engagement holds no image message.</summary>
        public static ImageMessage Create(Engagement engagement)
        {
            return engagement != null && engagement.HasImageMessage ? new ImageMessage() : null;
        }

        public void FetchResources()
        {
            OnDidReceiveResources?.Invoke();
        }

        public void Show()
        {
            ServiceFrames.NextFrame(() => OnDismiss?.Invoke(EventArgs.Empty));
        }
    }
}
