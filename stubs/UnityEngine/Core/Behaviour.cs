// Stand-in for the engine's switchable component (UnityEngine.Behaviour): enabled gates the per-frame messages.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool m_enabled = true;

        internal Behaviour()
        {
        }

        /// <summary>OnEnable was sent and OnDisable not yet: the behaviour is live, active and enabled.</summary>
        internal bool EnabledSent { get; set; }

        /// <summary>Start has run.</summary>
        internal bool Started { get; set; }

        /// <summary>Waiting in the Start queue.</summary>
        internal bool StartQueued { get; set; }

        /// <summary>Switching sends OnEnable/OnDisable when the object is live and active.</summary>
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (value) CoreLoop.EnableIfNeeded(this);
                else CoreLoop.DisableIfNeeded(this);
            }
        }

        internal void SetEnabledRaw(bool value) => m_enabled = value;

        public bool isActiveAndEnabled => EnabledSent;
    }
}
