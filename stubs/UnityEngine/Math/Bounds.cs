// Stand-in for the engine's axis-aligned box (UnityEngine.Bounds): a centre and half-size extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => m_center;
            set => m_center = value;
        }

        public Vector3 extents
        {
            get => m_extents;
            set => m_extents = value;
        }

        public Vector3 size
        {
            get => m_extents * 2f;
            set => m_extents = value * 0.5f;
        }

        /// <summary>The min corner; setting it keeps the max corner.</summary>
        public Vector3 min
        {
            get => m_center - m_extents;
            set => SetMinMax(value, max);
        }

        /// <summary>The max corner; setting it keeps the min corner.</summary>
        public Vector3 max
        {
            get => m_center + m_extents;
            set => SetMinMax(min, value);
        }

        private void SetMinMax(Vector3 newMin, Vector3 newMax)
        {
            m_extents = (newMax - newMin) * 0.5f;
            m_center = newMin + m_extents;
        }

        /// <summary>Grows the box to hold the other one too.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        /// <summary>Grows the box to hold the point too.</summary>
        internal void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            SetMinMax(
                new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        /// <summary>True when the boxes overlap or touch.</summary>
        internal bool Intersects(Bounds bounds)
        {
            Vector3 lo = min, hi = max, oLo = bounds.min, oHi = bounds.max;
            return lo.x <= oHi.x && hi.x >= oLo.x && lo.y <= oHi.y && hi.y >= oLo.y && lo.z <= oHi.z && hi.z >= oLo.z;
        }

        /// <summary>True when the point is inside the box or on its surface.</summary>
        internal bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }
    }
}
