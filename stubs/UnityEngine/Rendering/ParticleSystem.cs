// Stand-ins for the engine's particle effects (UnityEngine.ParticleSystem, ParticleSystemRenderer):
// they keep how far they were simulated and whether Simulate left them paused, and show nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>Seconds simulated so far.</summary>
        internal float time { get; private set; }

        /// <summary>Paused by Simulate, as in the engine, until Play.</summary>
        public bool isPaused { get; private set; }

        /// <summary>Advances this system (and those below it) by t seconds, then pauses it; restart starts from 0.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.time = (restart ? 0f : system.time) + t;
                system.isPaused = true;
            }
        }

        /// <summary>Plays this system (and those below it): none stays paused.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.isPaused = false;
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
