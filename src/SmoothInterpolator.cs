/*
 * Eases a value from a start to an end over a given time along a sine curve, advanced by the
 * elapsed time the caller passes to Update.
 */
using UnityEngine;

namespace Balancity
{

    // ********************************************************************
    // Smooth interpolator. 
    public class SmoothInterpolator
    {
        // Interpolation parameters
        float m_from;
        float m_to;

        float m_totalTime;
        float m_timeLeft;


        public SmoothInterpolator()
        {
            m_from = 0;
            m_to = 0;

            // A default of 1 lets Update run before Start without dividing by zero. It then
            // returns m_to, because no time is left.
            m_totalTime = 1;
            m_timeLeft = 0;
        }

        public void Stop()
        {
            m_timeLeft = 0;
        }

        public bool IsValid()
        {
            return m_timeLeft > 0;
        }

        public void Start(float fromValue, float toValue, float totalTime)
        {
            m_from = fromValue;
            m_to = toValue;

            m_totalTime = totalTime;
            m_timeLeft = totalTime;
        }

        public float Update(float timeDelta)
        {
            m_timeLeft -= timeDelta;
            if (m_timeLeft < 0)
            {
                m_timeLeft = 0;
            }

            // The time-left ratio r falls from 1 to 0, and 0.5 + 0.5·sin(π(r − 0.5)) falls from 1
            // to 0 with zero slope at both ends, so the result moves smoothly from m_from to m_to.
            // From 0 to 10 at r = 0.5 it returns 5.
            return m_to + (m_from - m_to) * (0.5f + 0.5f * Mathf.Sin(Mathf.PI * ((m_timeLeft / m_totalTime) - 0.5f)));
        }
    }

}
