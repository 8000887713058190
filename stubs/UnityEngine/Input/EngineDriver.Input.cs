// Driver part for the stand-in engine's input (UnityEngine.EngineDriver): the touches that Input
// reports, as a test or host sets them.
namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>The touches Input reports from the next frame on, until set again (none: no arguments).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input.SetTouches(touches);
        }

        /// <summary>A touch of finger fingerId at a screen position (pixels) in the given phase.</summary>
        public static Touch MakeTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            return new Touch(fingerId, position, phase);
        }
    }
}
