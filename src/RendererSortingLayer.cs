/*
 * Applies a sorting layer and order chosen in the inspector to this object's Renderer once, at
 * Start. Without a Renderer it does nothing.
 */
using UnityEngine;

namespace Balancity
{
    public class RendererSortingLayer : MonoBehaviour
    {
        [SerializeField]
        private int m_sortingOrder;

        /// <summary>
        /// Start assigns this value to sortingLayerID, so it must hold a layer's ID, not its index.
        /// </summary>
        [SerializeField, SortingLayer]
        private int m_sortingLayer;

        // Use this for initialization
        void Start()
        {
            Renderer rend = GetComponent<Renderer>();
            if (rend != null)
            {
                rend.sortingLayerID = m_sortingLayer;
                rend.sortingOrder = m_sortingOrder;
            }
        }
    }
}
