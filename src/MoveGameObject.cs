using UnityEngine;

namespace Balancity
{


    /// <summary>
    /// MoveGameObject class.
    /// Move an object along a predefined way for a predefined time.
    /// Calls a callback when finished.
    /// </summary>
    class MoveGameObject
    {
        Vector3 m_from;
        Vector3 m_to;

        float m_timeLenght;
        float m_time;
        GameObject m_go;

        /// <summary>
        /// Subclass this to be told once when a move reaches its target.
        /// </summary>
        public abstract class OnFinishCallback
        {
            public abstract void Call();
        }

        OnFinishCallback m_onFinish;

        public MoveGameObject()
        {
            m_from = Vector3.zero;
            m_to = Vector3.zero;
            m_timeLenght = 0.0f;
            m_time = 0.0f;
            m_go = null;
            m_onFinish = null;
        }

        /// <summary>
        /// Start a new movement.
        /// </summary>
        public void Start(Vector3 from, Vector3 to, float lenght, GameObject go, OnFinishCallback cb)
        {
            m_from = from;
            m_to = to;
            m_timeLenght = lenght;
            m_time = 0.0f;
            m_go = go;
            m_onFinish = cb;
        }

        /// <summary>
        /// Update sequence, usually from the main loop.
        /// </summary>
        public void Update(float dt)
        {
            // A length of zero or less means idle, so Update touches nothing.
            if (m_timeLenght > 0)
            {
                m_time += dt;
                float t = m_time / m_timeLenght;
                // Overshoot is clamped to 1. The final position is written before the callback, so
                // a callback that starts a new move is not snapped to its target.
                if (t > 1)
                {
                    t = 1;
                    m_timeLenght = 0;
                    m_go.transform.position = m_to;
                    if (m_onFinish != null)
                    {
                        m_onFinish.Call();
                    }
                    return;
                }

                // m_go must be set. For example, t = 0.5 places it midway between from and to.
                m_go.transform.position = m_from + (m_to - m_from) * t;
            }
        }


        /// <summary>
        /// Cancel the current movement movement.
        /// </summary>
        public void Cancel()
        {
            // Leaves the object where it is and fires no callback.
            m_timeLenght = 0;
        }


    }



}
