// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics): events and the user id are kept
// in AnalyticsStandIn; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            AnalyticsStandIn.Record(customEventName, eventData);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            AnalyticsStandIn.UserId = userId;
            return AnalyticsResult.Ok;
        }
    }
}
