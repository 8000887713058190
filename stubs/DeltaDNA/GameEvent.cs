// Stand-in for the DeltaDNA SDK's events (DeltaDNA.GameEvent<T>, GameEvent, Transaction): a name
// and parameters, recorded by DDNA.RecordEvent.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent<T> where T : GameEvent<T>
    {
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        internal GameEvent(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public T AddParam(string key, object value)
        {
            m_parameters[key] = value;
            return (T)this;
        }

        /// <summary>The parameters in plain form (nested Params and Products as dictionaries).</summary>
        internal Dictionary<string, object> PlainParameters()
        {
            return EventJson.Plain(m_parameters);
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }

    /// <summary>The "transaction" event: what the player got and what was paid for it.</summary>
    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }
    }
}
