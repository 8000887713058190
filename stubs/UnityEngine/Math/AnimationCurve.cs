// Stand-in for the engine's keyframed curve (UnityEngine.AnimationCurve, Keyframe): cubic Hermite between keys.
using System;

namespace UnityEngine
{
    /// <summary>One key of a curve: a value at a time, with the slopes arriving and leaving.</summary>
    [Serializable]
    public struct Keyframe
    {
        internal float time;
        internal float value;
        internal float inTangent;
        internal float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve() : this(Array.Empty<Keyframe>())
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = (Keyframe[])keys.Clone();
            Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// The curve's value at time: 0 with no keys, the end keys' values outside them, otherwise the cubic
        /// Hermite between the two keys around it from their out/in tangents (a step if either is infinite).
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0) return 0f;
            Keyframe first = m_keys[0], last = m_keys[m_keys.Length - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_keys[i].time <= time) i++;
            Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
