// Stand-in for the engine's circle collider (UnityEngine.CircleCollider2D): radius and offset in
// local space; the radius grows with the larger of the transform's x/y scale.
using System;

namespace UnityEngine
{
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape()
        {
            Vector3 scale = transform.LossyScale;
            return Shape2D.Circle(ToWorld(offset), radius * MathF.Max(MathF.Abs(scale.x), MathF.Abs(scale.y)));
        }
    }
}
