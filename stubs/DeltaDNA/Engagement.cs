// Stand-in for the DeltaDNA SDK's engagement requests (DeltaDNA.Engagement<T>, Engagement): a
// decision point and parameters; the answer holds no engagement unless a test asked for an image.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Engagement<T> where T : Engagement<T>
    {
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        internal Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
        }

        internal string DecisionPoint { get; }

        /// <summary>Whether the answer holds an image message (see DeltaDNAStandIn.ImageDecisionPoints).</summary>
        internal bool HasImageMessage { get; set; }

        public T AddParam(string key, object value)
        {
            m_parameters[key] = value;
            return (T)this;
        }

        internal Dictionary<string, object> PlainParameters()
        {
            return EventJson.Plain(m_parameters);
        }
    }

    public class Engagement : Engagement<Engagement>
    {
        public Engagement(string decisionPoint) : base(decisionPoint)
        {
        }
    }
}
