using UnityEngine;

namespace Balancity
{
    [RequireComponent(typeof(ParticleSystem))]
    public class UnscaledParticleSystem : MonoBehaviour
    {
        ParticleSystem m_particleSystem;

        // Use this for initialization
        void Start()
        {
            m_particleSystem = GetComponent<ParticleSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            // Only while paused: advance by unscaled delta, with children and without restarting.
            // Simulate leaves the system paused, so once the game resumes it plays again on normal
            // time.
            if (MonoSingleton<MainLoop>.Instance.IsPaused())
            {
                m_particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
            }
            else if (m_particleSystem.isPaused)
            {
                m_particleSystem.Play(true);
            }
        }
    }
}
