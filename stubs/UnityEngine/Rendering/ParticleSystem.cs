// Stand-ins for the engine's particle effects (UnityEngine.ParticleSystem, ParticleSystemRenderer):
// they keep how far they were simulated and show nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>Seconds simulated so far.</summary>
        internal float time { get; private set; }

        /// <summary>Advances this system (and those below it) by t seconds; restart starts from 0.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            ParticleSystem[] systems = withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
            foreach (ParticleSystem system in systems)
                system.time = (restart ? 0f : system.time) + t;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
