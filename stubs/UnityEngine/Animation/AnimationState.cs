// Stand-in for the engine's animation state (UnityEngine.AnimationState): the playhead of one clip on an
// Animation (or an Animator state), firing the clip's events as it passes them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        private readonly Component m_owner;
        private float m_time;
        // Events are fired up to this time (down to it when playing backwards), so setting the time
        // back and forth never sends an event twice in one play.
        private float m_eventMark;
        private bool m_eventMarkInclusive;

        internal AnimationState(Component owner, AnimationClip clip)
        {
            m_owner = owner;
            Clip = clip;
            wrapMode = clip.WrapMode;
        }

        internal AnimationClip Clip { get; }

        internal bool Playing { get; private set; }

        /// <summary>Playhead in seconds; setting it while playing fires the events passed and may end the play.</summary>
        public float time
        {
            get { return m_time; }
            set
            {
                m_time = value;
                if (Playing)
                {
                    Sample();
                }
            }
        }

        public float normalizedTime
        {
            get { return Clip.Length > 0f ? m_time / Clip.Length : 0f; }
            set { time = value * Clip.Length; }
        }

        public float speed { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        private bool Loops
        {
            get { return (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong) && Clip.Length > 0f; }
        }

        /// <summary>Starts playing from the current time; a clip without length is sampled and ends at once.</summary>
        internal void Begin()
        {
            Playing = true;
            m_eventMark = m_time;
            m_eventMarkInclusive = true;
            if (Clip.Length <= 0f)
            {
                Sample();
            }
        }

        /// <summary>Stops and rewinds to the start, as the engine does.</summary>
        internal void End()
        {
            Playing = false;
            m_time = 0f;
        }

        internal void Advance(float deltaTime)
        {
            time = m_time + deltaTime * speed;
        }

        private void Sample()
        {
            float length = Clip.Length;
            bool forward = speed >= 0f;
            float to = m_time;
            if (!Loops)
            {
                to = Mathf.Clamp(to, 0f, length);
            }
            bool passed = forward
                ? to > m_eventMark || (m_eventMarkInclusive && to >= m_eventMark)
                : to < m_eventMark || (m_eventMarkInclusive && to <= m_eventMark);
            if (passed)
            {
                float from = m_eventMark;
                bool inclusive = m_eventMarkInclusive;
                m_eventMark = to;
                m_eventMarkInclusive = false;
                foreach (AnimationEvent e in EventsBetween(from, to, inclusive, forward))
                {
                    if (!Playing || m_owner == null)
                    {
                        return;
                    }
                    m_owner.gameObject.SendMessage(e.FunctionName, e.StringParameter);
                }
            }

            bool atEnd = forward ? m_time >= length : m_time <= 0f;
            if (Playing && atEnd && !Loops && wrapMode != WrapMode.ClampForever)
            {
                End();
            }
        }

        /// <summary>The clip's events whose times (repeated every cycle when looping) lie between from and to.</summary>
        private List<AnimationEvent> EventsBetween(float from, float to, bool inclusive, bool forward)
        {
            float low = Math.Min(from, to);
            float high = Math.Max(from, to);
            float length = Clip.Length;
            int firstCycle = Loops ? (int)Math.Floor(low / length) : 0;
            int lastCycle = Loops ? (int)Math.Floor(high / length) : 0;
            var hits = new List<(float at, AnimationEvent e)>();
            for (int cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                foreach (AnimationEvent e in Clip.Events)
                {
                    float at = cycle * length + e.Time;
                    bool afterStart = forward ? at > from || (inclusive && at == from) : at < from || (inclusive && at == from);
                    if (afterStart && at >= low && at <= high)
                    {
                        hits.Add((at, e));
                    }
                }
            }
            var ordered = forward ? hits.OrderBy(h => h.at) : hits.OrderByDescending(h => h.at);
            return ordered.Select(h => h.e).ToList();
        }
    }
}
