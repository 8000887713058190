// Stand-in for the engine's layer bit mask (UnityEngine.LayerMask) used by physics queries.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        /// <summary>Bit i set means layer i is included.</summary>
        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
    }
}
