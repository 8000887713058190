// Control surface of the SmartAds stand-in: whether an ad is ready, for tests to set.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DeltaDNAAds
{
    public static class SmartAdsStandIn
    {
        /// <summary>An interstitial ad is ready; showing one consumes it. False by default.</summary>
        public static bool InterstitialReady { get; set; }

        /// <summary>A rewarded ad is ready; showing one consumes it. False by default.</summary>
        public static bool RewardedReady { get; set; }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                InterstitialReady = false;
                RewardedReady = false;
            };
        }
    }
}
