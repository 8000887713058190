/*
 * Tracks up to two touches per update, from the device's touch input or from values injected for
 * testing. UpdateInput copies the current pressed state and position into a TouchState per slot,
 * keeping the previous pressed flag so that press and release edges can be read. The main camera,
 * cached in Start, converts screen positions into world positions.
 */
using UnityEngine;

namespace Balancity
{
    public class GameInput : MonoSingleton<GameInput>
    {
        /// <summary>
        /// Holds one touch slot; JustPressed and JustReleased compare this Update call with the
        /// previous one, so each is true for a single update.
        /// </summary>
        public class TouchState
        {
            private Vector2 m_uiPos;
            private bool m_pressed;
            private bool m_lastPressed;
            private int m_touchId;

            public TouchState()
            {
            }

            public bool JustReleased
            {
                get
                {
                    return (!m_pressed && m_lastPressed);
                }
            }

            public bool JustPressed
            {
                get
                {
                    return (m_pressed && !m_lastPressed);
                }
            }

            public bool Pressed
            {
                get
                {
                    return m_pressed;
                }
            }

            public Vector2 UIPos
            {
                get
                {
                    return m_uiPos;
                }
            }

            /// <summary>
            /// zPos is passed to ScreenToWorldPoint as the distance from the camera.
            /// </summary>
            public Vector2 WorldPos(float zPos = 0.0f)
            {
                return m_mainCamera.ScreenToWorldPoint(new Vector3(m_uiPos.x, m_uiPos.y, zPos));
            }

            public static Vector3 UIToWorldPos(float x, float y, float z)
            {
                return m_mainCamera.ScreenToWorldPoint(new Vector3(x, y, z));
            }

            public int TouchId
            {
                get
                {
                    return m_touchId;
                }
            }

            public void Update(bool pressed, Vector2 pos, int touchId)
            {
                m_lastPressed = m_pressed;
                m_pressed = pressed;
                m_uiPos = pos;
                m_touchId = touchId;
            }
        };

        /// <summary>
        /// Only the first two touches are tracked; further touches are ignored.
        /// </summary>
        private const int MaxTouch = 2;

        private static Camera m_mainCamera;

        // Touch Control

        private TouchState[] m_touchState;

        private int m_touchCount;
        private int m_lastTouchCount;

        private bool m_testInputMode;
        private bool[] m_testButtonPressed = new bool[MaxTouch];
        private Vector2[] m_testButtonPos = new Vector2[MaxTouch];

        public int TouchCount
        {
            get
            {
                return m_touchCount;
            }
        }

        public int LastTouchCount
        {
            get
            {
                return m_lastTouchCount;
            }
        }

        public TouchState GetTouchState(int touchId)
        {
            if (touchId < 0 || touchId >= MaxTouch)
            {
                Debug.LogError("Invalid touch id" + touchId);
                return null;
            }

            return m_touchState[touchId];
        }

        private void Start()
        {
            m_mainCamera = Camera.main;

            m_touchState = new TouchState[MaxTouch];
            for (int i = 0; i < MaxTouch; ++i)
                m_touchState[i] = new TouchState();

            m_touchCount = m_lastTouchCount = 0;
        }

        public void UpdateInput()
        {
            // Kept so callers can compare the touch count with the value from the previous
            // UpdateInput call.
            m_lastTouchCount = m_touchCount;

            if (m_testInputMode)
                UpdateFromTestMode();
            else
                UpdateFromTouch();
        }

        private void UpdateFromTouch()
        {
            m_touchCount = Input.touchCount;

            // Slot i follows Input's touch index, while the touch's fingerId is stored separately
            // as TouchId.
            for (int i = 0; i < m_touchCount && i < MaxTouch; ++i)
            {
                var touch = Input.GetTouch(i);

                // Ended and Canceled phases count as not pressed, so the following update reports
                // JustReleased for that slot.
                bool pressed = (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved ||
                                touch.phase == TouchPhase.Stationary);

                m_touchState[i].Update(pressed, touch.position, touch.fingerId);
            }
        }

        public bool TestModeEnabled
        {
            get
            {
                return m_testInputMode;
            }
        }

        public void SetTestInputMode(bool enabled)
        {
            m_testInputMode = enabled;
        }

        public void UpdateFromTestMode()
        {
            // The count is the highest slot that is pressed or just changed, plus one; with slot 0
            // up and slot 1 held, it is 2.
            m_touchCount = 0;

            for (int i = 0; i < MaxTouch; ++i)
            {
                TouchState state = m_touchState[i];
                // Test touches have no finger, so TouchId is -1.
                state.Update(m_testButtonPressed[i], m_testButtonPos[i], -1);

                // A slot released in this update still counts, so callers can still read its
                // JustReleased edge.
                if (state.Pressed || state.JustPressed || state.JustReleased)
                    m_touchCount = i + 1;
            }
        }

        public void TestInput(int touchIdx, bool pressed, Vector2 screenPos)
        {
            // Values are stored here and take effect on the next UpdateInput in test mode.
            m_testButtonPos[touchIdx] = screenPos;
            m_testButtonPressed[touchIdx] = pressed;
        }

        /// <summary>
        /// Reads Input directly for the first touch only, ignoring the stored TouchState and test
        /// mode.
        /// </summary>
        public bool IMIsMainTouchReleased()
        {
            bool result = false;

            if (Input.touchCount > 0)
            {
                result = (Input.GetTouch(0).phase == TouchPhase.Ended);
            }

            return result;
        }

        public bool IMIsMainTouchJusPressed()
        {
            bool result = false;

            if ( Input.touchCount > 0 )
            {
                result = ( Input.GetTouch(0).phase == TouchPhase.Began );
            }

            return result;
        }
    }
}
