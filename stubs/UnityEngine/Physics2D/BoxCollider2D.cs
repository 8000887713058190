// Stand-in for the engine's box collider (UnityEngine.BoxCollider2D): size and offset in local
// space, sized to the object's sprite when none was set; turned and scaled with the transform.
namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 m_size = new Vector2(1f, 1f);
        private bool m_fitted;

        public Vector2 size
        {
            get { FitToSprite(); return m_size; }
            set { FitToSprite(); m_size = value; }
        }

        internal override void FitToSprite()
        {
            if (m_fitted)
                return;
            m_fitted = true;
            if (SpriteBox(out Vector2 center, out Vector2 spriteSize))
            {
                m_size = spriteSize;
                offset = center;
            }
        }

        internal override Shape2D WorldShape()
        {
            Vector2 s = size, o = offset;
            float hx = s.x * 0.5f, hy = s.y * 0.5f;
            return Shape2D.Polygon(new[]
            {
                ToWorld(new Vector2(o.x - hx, o.y - hy)),
                ToWorld(new Vector2(o.x + hx, o.y - hy)),
                ToWorld(new Vector2(o.x + hx, o.y + hy)),
                ToWorld(new Vector2(o.x - hx, o.y + hy)),
            });
        }
    }
}
