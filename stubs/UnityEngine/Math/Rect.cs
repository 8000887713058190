// Stand-in for the engine's 2D rectangle (UnityEngine.Rect): position of the min corner plus size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        internal float x => m_x;

        internal float y => m_y;

        internal float xMax => m_x + m_width;

        internal float yMax => m_y + m_height;

        public float width
        {
            get => m_width;
            set => m_width = value;
        }

        public float height
        {
            get => m_height;
            set => m_height = value;
        }

        /// <summary>The min corner; setting it moves that corner and keeps the max corner in place.</summary>
        public Vector2 min
        {
            get => new Vector2(m_x, m_y);
            set
            {
                float oldXMax = xMax, oldYMax = yMax;
                m_x = value.x;
                m_y = value.y;
                m_width = oldXMax - m_x;
                m_height = oldYMax - m_y;
            }
        }

        /// <summary>The centre; setting it moves the rectangle and keeps its size.</summary>
        public Vector2 center
        {
            get => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);
            set
            {
                m_x = value.x - m_width / 2f;
                m_y = value.y - m_height / 2f;
            }
        }
    }
}
