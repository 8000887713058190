// Stand-in for the engine's input (UnityEngine.Input, Touch, TouchPhase, KeyCode): reports the touches
// the driver set (EngineDriver.SetTouches), none by default; no keys are ever pressed.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public struct Touch
    {
        internal Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }

        public int fingerId { get; }

        /// <summary>Screen position in pixels.</summary>
        public Vector2 position { get; }

        public TouchPhase phase { get; }
    }

    public static class Input
    {
        private static Touch[] s_touches = new Touch[0];

        public static int touchCount => s_touches.Length;

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        /// <summary>There is no keyboard or device back key here: never pressed.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        internal static void SetTouches(Touch[] touches)
        {
            s_touches = (Touch[])touches.Clone();
        }

        internal static void Reset()
        {
            s_touches = new Touch[0];
        }
    }
}
