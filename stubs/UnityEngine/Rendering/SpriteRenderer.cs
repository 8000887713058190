// Stand-in for the engine's sprite renderer (UnityEngine.SpriteRenderer): sprite, tint and flip,
// with bounds from the sprite's size and pivot through the transform; draws nothing.
using System;

namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        /// <summary>Mirrors the sprite about its pivot.</summary>
        public bool flipX { get; set; }

        /// <summary>The box around the sprite's corners in world space (turned, scaled, flipped).</summary>
        internal override Bounds WorldBounds()
        {
            Sprite shown = sprite;
            if (shown == null)
                return base.WorldBounds();
            Bounds local = shown.bounds;
            float x0 = local.min.x, x1 = local.max.x, y0 = local.min.y, y1 = local.max.y;
            if (flipX)
                (x0, x1) = (-x1, -x0);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
            {
                Vector3 p = transform.TransformPoint(new Vector3(x, y, 0f));
                minX = MathF.Min(minX, p.x);
                minY = MathF.Min(minY, p.y);
                maxX = MathF.Max(maxX, p.x);
                maxY = MathF.Max(maxY, p.y);
            }
            var center = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, transform.position.z);
            return new Bounds(center, new Vector3(maxX - minX, maxY - minY, 0f));
        }
    }
}
