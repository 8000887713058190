// Stand-in for the engine's UI canvas components (UnityEngine.Canvas, CanvasGroup, CanvasRenderer): they
// keep the values code sets; nothing is drawn.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private bool m_overrideSorting;
        private float m_scaleFactor = 1f;
        private int m_sortingOrder;

        public bool overrideSorting
        {
            get { return m_overrideSorting; }
            set { m_overrideSorting = value; }
        }

        public float scaleFactor
        {
            get { return m_scaleFactor; }
            set { m_scaleFactor = value; }
        }

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_alpha = 1f;
        private bool m_blocksRaycasts = true;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_blocksRaycasts; }
            set { m_blocksRaycasts = value; }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        [NonSerialized] private float m_alpha = 1f;

        /// <summary>
        /// The alpha is only kept for the internal Alpha getter; Unity's CanvasRenderer also
        /// answers it through a public GetAlpha.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            m_alpha = alpha;
        }

        internal float Alpha
        {
            get { return m_alpha; }
        }
    }
}
