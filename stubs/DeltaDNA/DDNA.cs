// Stand-in for the DeltaDNA analytics SDK (DeltaDNA.DDNA, AndroidNotifications): events are kept in
// DeltaDNAStandIn and logged; engagement requests answer at once with no engagement. No network.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA : Singleton<DDNA>
    {
        private DDNA()
        {
        }

        public string ClientVersion { get; set; }

        public AndroidNotifications AndroidNotifications { get; } = new AndroidNotifications();

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            Debug.Log("DeltaDNA started, user " + userID + ", client version " + ClientVersion);
        }

        public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
            DeltaDNAStandIn.Record(gameEvent.Name, gameEvent.PlainParameters());
        }

        /// <summary>
        /// Answers through onCompleted with the engagement itself: it holds an image message only
        /// when DeltaDNAStandIn.ImageDecisionPoints names its decision point.
        /// </summary>
        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            Debug.Log("DeltaDNA engagement " + engagement.DecisionPoint + " " + EventJson.Write(engagement.PlainParameters()));
            engagement.HasImageMessage = DeltaDNAStandIn.ImageDecisionPoints.Contains(engagement.DecisionPoint);
            onCompleted(engagement);
        }
    }

    public class AndroidNotifications
    {
        internal AndroidNotifications()
        {
        }

        /// <summary>Does nothing: no notifications are delivered here.</summary>
        public void RegisterForPushNotifications(bool secondary)
        {
        }
    }
}
