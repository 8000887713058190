// Stand-in for DeltaDNA SmartAds ad handles (DeltaDNAAds.InterstitialAd, RewardedAd): Create gives
// null while no ad is ready.
using DeltaDNA;

namespace DeltaDNAAds
{
    public class InterstitialAd
    {
        private InterstitialAd()
        {
        }

        public static InterstitialAd Create()
        {
            return SmartAdsStandIn.InterstitialReady ? new InterstitialAd() : null;
        }

        public void Show()
        {
            Singleton<DDNASmartAds>.Instance.ShowInterstitial();
        }
    }

    public class RewardedAd
    {
        private RewardedAd()
        {
        }

        public static RewardedAd Create()
        {
            return SmartAdsStandIn.RewardedReady ? new RewardedAd() : null;
        }

        public void Show()
        {
            Singleton<DDNASmartAds>.Instance.ShowRewarded();
        }
    }
}
