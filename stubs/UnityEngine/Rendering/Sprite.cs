// Stand-in for the engine's sprite asset (UnityEngine.Sprite): a rectangle of a texture with a pivot,
// 100 pixels per world unit.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>pivot is relative to the rect: (0, 0) bottom-left, (0.5, 0.5) centre.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = 100f,
            };
        }

        public Texture2D texture { get; private set; }

        public Rect textureRect => rect;

        /// <summary>The sprite's area of the texture, in pixels.</summary>
        internal Rect rect { get; private set; }

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        internal Vector2 pivot { get; private set; }

        internal float pixelsPerUnit { get; private set; }

        /// <summary>The sprite's box in its own space (pivot at the origin), in world units.</summary>
        internal Bounds bounds
        {
            get
            {
                float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit;
                var center = new Vector3(w * 0.5f - pivot.x / pixelsPerUnit, h * 0.5f - pivot.y / pixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0f));
            }
        }
    }
}
