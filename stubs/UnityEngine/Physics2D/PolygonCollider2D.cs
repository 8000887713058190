// Stand-in for the engine's polygon collider (UnityEngine.PolygonCollider2D): one path of points in
// local space (default: the sprite's box, or a unit square), moved by offset and the transform.
namespace UnityEngine
{
    public sealed class PolygonCollider2D : Collider2D
    {
        private Vector2[] m_points;

        public Vector2[] points
        {
            get { FitToSprite(); return (Vector2[])m_points.Clone(); }
            set { m_points = (Vector2[])value.Clone(); }
        }

        internal override void FitToSprite()
        {
            if (m_points != null && m_points.Length > 0)
                return;
            if (!SpriteBox(out Vector2 c, out Vector2 s))
            {
                c = Vector2.zero;
                s = new Vector2(1f, 1f);
            }
            float hx = s.x * 0.5f, hy = s.y * 0.5f;
            m_points = new[]
            {
                new Vector2(c.x - hx, c.y - hy), new Vector2(c.x + hx, c.y - hy),
                new Vector2(c.x + hx, c.y + hy), new Vector2(c.x - hx, c.y + hy),
            };
        }

        internal override Shape2D WorldShape()
        {
            FitToSprite();
            Vector2 o = offset;
            var world = new Vector2[m_points.Length];
            for (int i = 0; i < world.Length; i++)
                world[i] = ToWorld(new Vector2(m_points[i].x + o.x, m_points[i].y + o.y));
            return Shape2D.Polygon(world);
        }
    }
}
