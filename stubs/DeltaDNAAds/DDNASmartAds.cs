// Stand-in for DeltaDNA SmartAds (DeltaDNAAds.DDNASmartAds): registration succeeds at once; ads are
// ready only when SmartAdsStandIn says so, and a shown ad opens and closes at once.
using System;
using DeltaDNA;

namespace DeltaDNAAds
{
    public class DDNASmartAds : Singleton<DDNASmartAds>
    {
        private DDNASmartAds()
        {
        }

        public event Action OnDidRegisterForInterstitialAds;

        /// <summary>Never raised: registration always succeeds.</summary>
        public event Action<string> OnDidFailToRegisterForInterstitialAds { add { } remove { } }

        public event Action OnDidRegisterForRewardedAds;

        /// <summary>Never raised: registration always succeeds.</summary>
        public event Action<string> OnDidFailToRegisterForRewardedAds { add { } remove { } }

        public event Action OnInterstitialAdOpened;

        public event Action<string> OnInterstitialAdFailedToOpen;

        public event Action OnInterstitialAdClosed;

        public event Action OnRewardedAdOpened;

        public event Action<string> OnRewardedAdFailedToOpen;

        /// <summary>Raised with true: a rewarded ad is always watched to its end.</summary>
        public event Action<bool> OnRewardedAdClosed;

        public void RegisterForAds()
        {
            OnDidRegisterForInterstitialAds?.Invoke();
            OnDidRegisterForRewardedAds?.Invoke();
        }

        /// <summary>Opens and closes an interstitial, consuming the readiness; fails to open without it.</summary>
        internal void ShowInterstitial()
        {
            if (!SmartAdsStandIn.InterstitialReady)
            {
                OnInterstitialAdFailedToOpen?.Invoke("No interstitial ad is ready");
                return;
            }
            SmartAdsStandIn.InterstitialReady = false;
            OnInterstitialAdOpened?.Invoke();
            OnInterstitialAdClosed?.Invoke();
        }

        /// <summary>Opens and closes a rewarded ad with its reward, consuming the readiness; fails to open without it.</summary>
        internal void ShowRewarded()
        {
            if (!SmartAdsStandIn.RewardedReady)
            {
                OnRewardedAdFailedToOpen?.Invoke("No rewarded ad is ready");
                return;
            }
            SmartAdsStandIn.RewardedReady = false;
            OnRewardedAdOpened?.Invoke();
            OnRewardedAdClosed?.Invoke(true);
        }
    }
}
