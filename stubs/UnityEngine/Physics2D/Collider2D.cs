// Stand-in for the engine's 2D collider base (UnityEngine.Collider2D): a shape in world space that
// follows its transform, used by the Physics2D queries and triggers; no dynamics.
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        private Vector2 m_offset;

        internal Collider2D()
        {
            Physics2D.Register(this);
        }

        public bool isTrigger { get; set; }

        public Vector2 offset
        {
            get { FitToSprite(); return m_offset; }
            set { FitToSprite(); m_offset = value; }
        }

        /// <summary>World-space box around the shape (z from the transform, no depth).</summary>
        public Bounds bounds
        {
            get
            {
                Shape2D shape = WorldShape();
                var center = new Vector3((shape.Min.x + shape.Max.x) * 0.5f, (shape.Min.y + shape.Max.y) * 0.5f, transform.position.z);
                return new Bounds(center, new Vector3(shape.Max.x - shape.Min.x, shape.Max.y - shape.Min.y, 0f));
            }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent, or null.</summary>
        internal Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        internal abstract Shape2D WorldShape();

        /// <summary>Sizes a shape that was never set to the sprite of the object's SpriteRenderer, once.</summary>
        internal virtual void FitToSprite()
        {
        }

        /// <summary>The sprite's box in the object's local space, when the object shows a sprite.</summary>
        internal bool SpriteBox(out Vector2 center, out Vector2 size)
        {
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();
            Sprite sprite = renderer != null ? renderer.sprite : null;
            center = size = Vector2.zero;
            if (sprite == null)
                return false;
            Bounds b = sprite.bounds;
            center = new Vector2(b.center.x, b.center.y);
            size = new Vector2(b.size.x, b.size.y);
            return true;
        }

        /// <summary>A point of the collider's local plane (offset not applied) in world space.</summary>
        internal Vector2 ToWorld(Vector2 local)
        {
            Vector3 p = transform.TransformPoint(new Vector3(local.x, local.y, 0f));
            return new Vector2(p.x, p.y);
        }
    }
}
