using UnityEngine;

namespace Balancity {

// Value that constantly changes to a defined end in the defined time, smooth.
// LiveValue liveValue = new LiveValue();
// liveValue.Init(someFloat); <-- call in awake
// liveValue.Set or liveValue.Value = x <-- control it later
// liveValue.Value <-- use the value
class LiveValue
{
    float m_start;
    float m_end;
    float m_timeStart;
    float m_timeLenght;

    public LiveValue()
    {
        m_start = 0;
        m_end = 0;
        m_timeStart = 0;
        m_timeLenght = 0;
    }

    public LiveValue( float startValue, float lenght )
    {
        m_start = startValue;
        m_end = startValue;
        // Starts already finished, because start equals end.
        m_timeStart = Time.time;
        m_timeLenght = lenght;
    }

    public void SetTimeLenght( float tl )
    {
        m_timeLenght = tl;
    }

    public void Init( float startValue )
    {
        m_start = startValue;
        m_end = startValue;
        m_timeStart = Time.time;
        m_timeLenght = 0;
    }

	public float Value
    {
        get{
			// Scaled Time.time, so the value freezes while the time scale is zero.
			float d = Time.time - m_timeStart;
			// A zero length returns the end at once, which also avoids dividing by zero.
			if( d >= m_timeLenght )
				return m_end;	// finished lerping, return the end value

			// Linear. For example, 0.5 s into a 2 s move from 0 to 10 gives 2.5.
			float t = d/m_timeLenght;
			return m_start + t*(m_end - m_start);	// in the middle of lerping, return a % of distance between Start-End
		}
        set
        {
			// The setter keeps the current length. Only Set, SetEnd and SetTimeLenght change it.
			if( m_end != value )
			{
				// reset the lerp to start from the current % from Start to End
				m_start = Value;
				m_end = value;
				m_timeStart = Time.time;
			}
		}
    }


    public void Set( float target, float lenght )
    {
        // Set restarts the timer even for an unchanged target, whereas SetEnd does not.
        m_start = Value;    // get current value to start new interpolation
        m_end = target;
        m_timeStart = Time.time;
        m_timeLenght = lenght;
    }

    public void SetEnd( float target, float lenght )
    {
        if (target != m_end)
        {
            m_start = Value;
            m_end = target;
            m_timeStart = Time.time;
            m_timeLenght = lenght;
        }
    }


    public bool HasFinished()
    {
        float d = Time.time - m_timeStart;
        return d >= m_timeLenght;
    }

    public float GetEnd()
    {
        return m_end;
    }


 };



}
