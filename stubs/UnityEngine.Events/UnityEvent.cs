// Stand-in for the engine's events (UnityEngine.Events.UnityAction, UnityEventBase, UnityEvent): listeners
// added at run time, invoked in order; they are not serialized, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_calls;

        internal List<UnityAction> Calls
        {
            get { return m_calls ?? (m_calls = new List<UnityAction>()); }
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Calls.Add(call);
        }

        /// <summary>Calls every listener, those added during the call not included.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray())
            {
                call();
            }
        }
    }
}
