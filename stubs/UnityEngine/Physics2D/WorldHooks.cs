// Stand-in wiring of the engine's 2D physics, rendering and input stand-ins into the driver: trigger
// reports after each fixed step, and their static state cleared on EngineDriver.Reset.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class WorldHooks
    {
        [ModuleInitializer]
        internal static void Hook()
        {
            EngineDriver.AfterFixedStep += Triggers2D.Step;
            EngineDriver.OnReset += () =>
            {
                Triggers2D.Reset();
                Physics2D.Reset();
                Camera.Reset();
                RenderTexture.active = null;
                Gizmos.color = Color.white;
                Input.Reset();
            };
        }
    }
}
