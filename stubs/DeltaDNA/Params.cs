// Stand-in for the DeltaDNA SDK's parameter bag (DeltaDNA.Params).
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params : IEventValue
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            m_values[key] = value;
            return this;
        }

        object IEventValue.ToPlain()
        {
            return EventJson.Plain(m_values);
        }
    }
}
