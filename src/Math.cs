/*
 * Squared-distance helpers on the XY plane that skip the square root, so callers compare the
 * results against squared distances.
 */
using UnityEngine;
using System;

namespace Balancity
{
    // ********************************************************************
    // Math 2d utilities
    public static class Math
    {
        /// <summary>
        /// The test is strict: (3, 4) from the origin with distance2 25 returns false.
        /// </summary>
        public static bool GetIsInDistance2( float x, float y, float cx, float cy, float distance2 )
        {
            float dx = (cx - x);
            float dy = (cy - y);
            return (dx * dx + dy * dy) < distance2;
        }

        public static float GetXYDistance2Between( Vector3 p1, Vector3 p2 )
        {
            float dx = p2.x - p1.x;
            float dy = p2.y - p1.y;
            return dx * dx + dy * dy;
        }
    }
}
