/*
 * Wraps the DeltaDNA SmartAds singleton so game code can ask whether an ad is ready and then show
 * it with a result callback. Init must run first: it subscribes static handlers to the SDK's
 * registration and ad events, then starts registration. IsReady creates an ad object on demand and
 * caches it by zone name and kind. Show takes that cached ad out, stores the caller's callback as
 * the single pending result and plays the ad. The SDK's failed-to-open and closed events later
 * pass that pending callback its success flag and clear it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;
using DeltaDNAAds;

namespace Balancity.Services
{
    public class Ads
    {
        /// <summary>
        /// Set only by Init; IsReady and Show refuse to work while it is false.
        /// </summary>
        private static bool m_isInit = false;
        /// <summary>
        /// Ads created by IsReady and not yet shown, keyed by zone name; Interstitial and Video
        /// requests share this cache.
        /// </summary>
        private static Dictionary<string, InterstitialAd> m_interstitialAd;
        /// <summary>
        /// Same kind of cache for rewarded ads; every AdType other than Interstitial and Video
        /// lands here.
        /// </summary>
        private static Dictionary<string, RewardedAd> m_rewardedAd;
        /// <summary>
        /// The one callback waiting for an ad result; while it is non-null, Show rejects new
        /// requests until an SDK result event clears it.
        /// </summary>
        private static Action<bool> m_adResultCallback;
        

        public enum AdType{
            Interstitial,
            Video,
            RewardedVideo
        }
        public static void Init()
        {
            // Calling Init a second time replaces both caches, which drops unshown ads, and
            // attaches every handler again.
            m_isInit = true;
            m_interstitialAd = new Dictionary<string, InterstitialAd>();
            m_rewardedAd = new Dictionary<string, RewardedAd>();

            Singleton<DDNASmartAds>.Instance.OnDidRegisterForInterstitialAds += DeltaDNA_OnDidRegisterForInterstitialAds;
            Singleton<DDNASmartAds>.Instance.OnDidFailToRegisterForInterstitialAds += DeltaDNA_OnDidFailToRegisterForInterstitialAds;
            Singleton<DDNASmartAds>.Instance.OnDidRegisterForRewardedAds += DeltaDNA_OnDidRegisterForRewardedAds;
            Singleton<DDNASmartAds>.Instance.OnDidFailToRegisterForRewardedAds += DeltaDNA_OnDidFailToRegisterForRewardedAds;
            
            Singleton<DDNASmartAds>.Instance.OnInterstitialAdOpened += DeltaDNA_OnInterstitialAdOpened;
            Singleton<DDNASmartAds>.Instance.OnInterstitialAdFailedToOpen += DeltaDNA_OnInterstitialAdFailedToOpen;
            Singleton<DDNASmartAds>.Instance.OnInterstitialAdClosed += DeltaDNA_OnInterstitialAdClosed;
            Singleton<DDNASmartAds>.Instance.OnRewardedAdOpened += DeltaDNA_OnRewardedAdOpened;
            Singleton<DDNASmartAds>.Instance.OnRewardedAdFailedToOpen += DeltaDNA_OnRewardedAdFailedToOpen;
            Singleton<DDNASmartAds>.Instance.OnRewardedAdClosed += DeltaDNA_OnRewardedAdClosed;

            // Registration starts last, after every handler is in place, so its success or failure
            // events reach the log handlers above.
            Singleton<DDNASmartAds>.Instance.RegisterForAds();
        }

        private static void DeltaDNA_OnDidRegisterForInterstitialAds()
        {
            Debug.Log("DeltaDNA_OnDidRegisterForInterstitialAds!");
        }
        private static void DeltaDNA_OnDidFailToRegisterForInterstitialAds(string error)
        {
            Debug.LogError("DeltaDNA_OnDidFailToRegisterForInterstitialAds! " + error);
        }
        private static void DeltaDNA_OnDidRegisterForRewardedAds()
        {
            Debug.Log("DeltaDNA_OnDidRegisterForRewardedAds!");
        }
        private static void DeltaDNA_OnDidFailToRegisterForRewardedAds(string error)
        {
            Debug.LogError("DeltaDNA_OnDidFailToRegisterForRewardedAds! " + error);
        }
        private static void DeltaDNA_OnInterstitialAdOpened()
        {
            Debug.Log("DeltaDNA_OnInterstitialAdOpened!");
        }
        private static void DeltaDNA_OnInterstitialAdFailedToOpen(string error)
        {
            Debug.LogError("DeltaDNA_OnInterstitialAdFailedToOpen! " + error);
            if(m_adResultCallback != null)
            {
                // The field is cleared before the call so the callback can start another Show
                // without hitting the pending-result guard.
                var callback = m_adResultCallback;
                m_adResultCallback = null;
                callback.Invoke(false);
            }
        }
        private static void DeltaDNA_OnInterstitialAdClosed()
        {
            Debug.Log("DeltaDNA_OnInterstitialAdClosed!");
            if(m_adResultCallback != null)
            {
                var callback = m_adResultCallback;
                m_adResultCallback = null;
                // A closed interstitial is reported to the callback as true in every case.
                callback.Invoke(true);
            }
        }
        private static void DeltaDNA_OnRewardedAdOpened()
        {
            Debug.Log("DeltaDNA_OnRewardedAdOpened!");
        }
        private static void DeltaDNA_OnRewardedAdFailedToOpen(string error)
        {
            Debug.LogError("DeltaDNA_OnRewardedAdFailedToOpen! " + error);
            if(m_adResultCallback != null)
            {
                var callback = m_adResultCallback;
                m_adResultCallback = null;
                callback.Invoke(false);
            }
        }
        private static void DeltaDNA_OnRewardedAdClosed(bool rewardOk)
        {
            Debug.Log("DeltaDNA_OnRewardedAdClosed!"+ rewardOk);
            if(m_adResultCallback != null)
            {
                var callback = m_adResultCallback;
                m_adResultCallback = null;
                // The callback receives the SDK's rewardOk flag, so a rewarded ad that closes can
                // still report false.
                callback.Invoke(rewardOk);
            }
        }

        /// <summary>
        /// Reports readiness and, as a side effect, creates and caches an ad when the zone has
        /// none. The zone name serves only as the cache key, since Create takes no arguments.
        /// Returns false before Init or when Create returns null.
        /// </summary>
        public static bool IsReady(AdType adType, string adZoneName)
        {
            if(!m_isInit)
            {
                Debug.LogError("Must call init before using Ads!");
                return false;
            }
            if(adZoneName == null)
            {
                // Dictionary keys cannot be null, so a null zone is stored under the empty string.
                adZoneName = string.Empty;
            }
            bool isReady = false;
            if(adType == AdType.Interstitial || adType == AdType.Video)
            {
                if(m_interstitialAd.ContainsKey(adZoneName))
                {
                    isReady = true;
                }
                else
                {
                    var ad = InterstitialAd.Create();
                    if(ad != null)
                    {
                        isReady = true;
                        m_interstitialAd.Add(adZoneName, ad);
                    }
                }
            }
            else{
                if(m_rewardedAd.ContainsKey(adZoneName))
                {
                    isReady = true;
                }
                else
                {
                    var ad = RewardedAd.Create();
                    if(ad != null)
                    {
                        isReady = true;
                        m_rewardedAd.Add(adZoneName, ad);
                    }
                }
            }
            Debug.Log("Ad " + adZoneName +" ready state: "+ isReady);
            return isReady;
        }

        /// <summary>
        /// Answers through showResultCallback: at once with false when any guard fails, otherwise
        /// from a later SDK failed-to-open or closed event. Example: Show(RewardedVideo, null, cb)
        /// maps the zone to the empty string, IsReady caches a new RewardedAd, the ad is removed
        /// and shown, and OnRewardedAdClosed(true) later clears the pending field and calls
        /// cb(true).
        /// </summary>
        public static void Show(AdType adType, string adZoneName, Action<bool> showResultCallback)
        {
            if(!m_isInit)
            {
                Debug.LogError("Must call init before using Ads!");
                if(showResultCallback != null)
                {
                    showResultCallback.Invoke(false);
                }
                return;
            }
            if(adZoneName == null)
            {
                adZoneName = string.Empty;
            }
            // IsReady runs before the pending check, so a rejected request can still leave a newly
            // created ad cached for the zone.
            if(!IsReady(adType, adZoneName))
            {
                Debug.LogError("Calling Ads.Show but not ready yet! zone: "+ adZoneName);
                if(showResultCallback != null)
                {
                    showResultCallback.Invoke(false);
                }
                return;
            }
            // A null showResultCallback leaves this field null, so that show does not block the
            // next one.
            if(m_adResultCallback != null)
            {
                Debug.LogError("Can't show an AD before getting the completion callback of the previous one!"+ adZoneName);
                if(showResultCallback != null)
                {
                    showResultCallback.Invoke(false);
                }
                return;
            }
            if(adType == AdType.Interstitial || adType == AdType.Video)
            {
                InterstitialAd ad;
                if(!m_interstitialAd.TryGetValue(adZoneName, out ad))
                {
                    Debug.LogError("Could not find ad in dictionary! "+ adZoneName);
                    if(showResultCallback != null)
                    {
                        showResultCallback.Invoke(false);
                    }
                    return;
                }
                // The ad is removed before it plays, so the next IsReady for this zone creates a
                // new one.
                m_interstitialAd.Remove(adZoneName);
                m_adResultCallback = showResultCallback;
                ad.Show();
            }
            else
            {
                RewardedAd ad;
                if(!m_rewardedAd.TryGetValue(adZoneName, out ad))
                {
                    Debug.LogError("Could not find ad in dictionary! "+ adZoneName);
                    if(showResultCallback != null)
                    {
                        showResultCallback.Invoke(false);
                    }
                    return;
                }
                m_rewardedAd.Remove(adZoneName);
                m_adResultCallback = showResultCallback;
                ad.Show();
            }
        }

        
    }//end Ads
}//end ns
