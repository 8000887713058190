using UnityEngine;

namespace Balancity
{
    // ********************************************************************
    // CurveInterpolator class. 
    public class CurveInterpolator
    {
        // Interpolation parameters
        float m_startValue;
        /// <summary>
        /// Both values are set only by Set, MoveTo or Update. Value lags Target until Update
        /// reports that the move has finished.
        /// </summary>
        float m_currentValue;
        float m_targetValue;

        // Elapsed time
        float m_timeLenght;
        float m_currentTime;

        // Current factor
        float m_currentFactor;

        AnimationCurve m_curve;

        public CurveInterpolator()
        {
            m_currentTime = 0;
            m_targetValue = 0;
            m_timeLenght = 0;
            m_currentTime = 0;
        }

        void Reset()
        {
            m_timeLenght = 0;
        }

        //----------------------------------------------------------
        // Property

        /// <summary>
        /// Return true if valid.
        /// </summary>
        public bool Valid
        {
            // True only while a move is running. Set(value), Reset and the final Update all zero
            // the length.
            get { return m_timeLenght > 0; }
        }

        /// <summary>
        /// Return the current value.
        /// </summary>
        public float Value
        {
            get { return m_currentValue; }
        }

        /// <summary>
        /// Return the starting value.
        /// </summary>
        public float Start
        {
            get { return m_startValue; }
        }

        /// <summary>
        /// Return the target value.
        /// </summary>
        public float Target
        {
            get { return m_targetValue; }
        }

        /// <summary>
        /// Return the current factor.
        /// </summary>
        public float Factor
        {
            get { return m_currentFactor; }
        }

        /// <summary>
        /// Set the start and end values an the time to move them.
        /// </summary>
        public void Set(float start, float end, float time, AnimationCurve curve)
        {
            m_startValue = start;
            m_currentValue = start;
            m_targetValue = end;
            m_currentTime = 0;
            m_timeLenght = time;
            m_curve = curve;
        }

        /// <summary>
        /// Copy the end value to the start one immediately.
        /// </summary>
        public void Set(float value)
        {
            m_startValue = value;
            m_currentValue = value;
            m_targetValue = value;
            m_currentTime = 0;
            m_timeLenght = 0;
            m_curve = null;
        }

        /// <summary>
        /// Set the interpolation to end in the indicated value.
        /// </summary>
        public void MoveTo(float end, float time, AnimationCurve curve)
        {
            // Starts from the current value rather than the old start, so retargeting mid-move
            // causes no jump.
            m_startValue = m_currentValue;
            m_targetValue = end;
            m_currentTime = 0;
            m_timeLenght = time;
            m_curve = curve;
        }

        /// <summary>
        /// Update the values with the indicated time.
        /// Return true when finished.
        /// </summary>
        public bool Update(float dt)
        {
            m_currentTime += dt;

            if (m_timeLenght > 0)
            {
                // Linear progress before the curve reshapes it. For example, 0.3 s into a 1.2 s
                // move gives 0.25.
                m_currentFactor = m_currentTime / m_timeLenght;
                if (m_currentFactor < 1)
                {
                    if (m_curve != null)
                    {
                        // The curve output is used directly as the blend weight, so a curve
                        // leaving 0..1 overshoots start or target.
                        m_currentFactor = m_curve.Evaluate(m_currentFactor);
                    }
                    // Example: start 10, target 20 and factor 0.25 give 12.5.
                    m_currentValue = m_startValue + m_currentFactor * (m_targetValue - m_startValue);
                    return false;
                }
                else
                {
                    // Zeroing the length makes every later Update snap to the target and return
                    // true.
                    m_timeLenght = 0;
                }
            }

            // Also reached with a zero or negative length, so Set(start, end, 0, curve) lands on
            // end at the first Update.
            m_currentFactor = 1;
            m_currentValue = m_targetValue;
            return true;
        }
    }
}
