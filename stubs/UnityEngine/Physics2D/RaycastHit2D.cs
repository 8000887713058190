// Stand-in for the engine's 2D cast result (UnityEngine.RaycastHit2D); default when nothing was hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private readonly Collider2D m_collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 centroid, Vector2 normal, float distance, float fraction)
        {
            m_collider = collider;
            this.point = point;
            this.centroid = centroid;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
        }

        public Collider2D collider => m_collider;

        public Rigidbody2D rigidbody => m_collider != null ? m_collider.attachedRigidbody : null;

        /// <summary>Where the cast touched the collider's surface.</summary>
        public Vector2 point { get; set; }

        /// <summary>The ray's point (raycast) or the cast box's centre (box cast) at the hit.</summary>
        public Vector2 centroid { get; set; }

        internal Vector2 normal { get; }

        internal float distance { get; }

        internal float fraction { get; }
    }
}
