/*
 * Counts from a start value to an end value over a span of time, returned as an int. The caller
 * passes the current time both when setting the counter and when reading it.
 */
using UnityEngine;

namespace Balancity
{
    internal class TimedCounter
    {
        float m_startValue;
        float m_endValue;
        float m_timeLenght;
        float m_timeStart;

        public TimedCounter()
        {
            m_startValue = 0;
            m_endValue = 0;
            m_timeStart = 0;
        }

        public void Set(float start, float end, float lenght, float currentTime)
        {
            m_startValue = start;
            m_endValue = end;
            m_timeLenght = lenght;
            m_timeStart = currentTime;
        }

        public int GetRound(float currentTime)
        {
            // At or before the start time it returns the start value truncated, and after the span
            // it returns the end value truncated. Going from 0 to 100 over 2 s and read 0.5 s in,
            // t = 0.25 gives 25.
            float d = currentTime - m_timeStart;

            // Positive lenght?
            if (d > 0)
            {
                float t = d / m_timeLenght;

                if (t > 1f)
                {
                    return (int)m_endValue;
                }

                return (int)System.Math.Round(m_startValue + (m_endValue - m_startValue) * t, 0);
            }
            else
            {
                return (int)(m_startValue);
            }
        }
    }
}
