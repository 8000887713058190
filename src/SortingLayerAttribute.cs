/*
 * Marker attribute placed on int fields that hold a sorting layer ID, as in RendererSortingLayer.
 */
using UnityEngine;

namespace Balancity
{
    public class SortingLayerAttribute : PropertyAttribute { }

}
