// Stand-in geometry for the engine's 2D collider shapes: world-space polygons and circles with the
// overlap, point, ray and sweep tests the 2D physics queries need (no dynamics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A collider shape in world space: a circle, or a polygon whose <see cref="Hull"/> (convex,
    /// counter-clockwise) is used for overlaps and casts while <see cref="Outline"/> (as given) decides
    /// point tests, so a concave polygon still answers points exactly.
    /// </summary>
    internal sealed class Shape2D
    {
        private const int CircleSides = 32;

        internal bool IsCircle;
        internal Vector2 Center;
        internal float Radius;
        internal Vector2[] Outline;
        internal Vector2[] Hull;
        internal Vector2 Min;
        internal Vector2 Max;

        internal static Shape2D Circle(Vector2 center, float radius)
        {
            return new Shape2D
            {
                IsCircle = true,
                Center = center,
                Radius = radius,
                Min = new Vector2(center.x - radius, center.y - radius),
                Max = new Vector2(center.x + radius, center.y + radius),
            };
        }

        internal static Shape2D Polygon(Vector2[] points)
        {
            var shape = new Shape2D { Outline = points, Hull = ConvexHull(points) };
            shape.Min = shape.Max = points.Length > 0 ? points[0] : Vector2.zero;
            foreach (Vector2 p in points)
            {
                shape.Min = new Vector2(MathF.Min(shape.Min.x, p.x), MathF.Min(shape.Min.y, p.y));
                shape.Max = new Vector2(MathF.Max(shape.Max.x, p.x), MathF.Max(shape.Max.y, p.y));
            }
            return shape;
        }

        /// <summary>A box of the given size centred on <paramref name="center"/>, turned by angle degrees.</summary>
        internal static Shape2D Box(Vector2 center, Vector2 size, float angle)
        {
            float rad = angle * MathF.PI / 180f;
            float c = MathF.Cos(rad), s = MathF.Sin(rad);
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            var corners = new Vector2[4];
            float[] xs = { -hx, hx, hx, -hx };
            float[] ys = { -hy, -hy, hy, hy };
            for (int i = 0; i < 4; i++)
                corners[i] = new Vector2(center.x + xs[i] * c - ys[i] * s, center.y + xs[i] * s + ys[i] * c);
            return Polygon(corners);
        }

        internal bool BoundsOverlap(Shape2D other)
        {
            return Min.x <= other.Max.x && other.Min.x <= Max.x && Min.y <= other.Max.y && other.Min.y <= Max.y;
        }

        /// <summary>Points on the boundary count as inside.</summary>
        internal bool Contains(Vector2 p)
        {
            if (IsCircle)
                return Sq(p.x - Center.x) + Sq(p.y - Center.y) <= Radius * Radius;
            if (p.x < Min.x || p.x > Max.x || p.y < Min.y || p.y > Max.y)
                return false;
            return OnOrInsideOutline(p);
        }

        /// <summary>Whether the shapes touch or overlap (separating-axis test; circles exactly).</summary>
        internal bool Overlaps(Shape2D other)
        {
            if (!BoundsOverlap(other))
                return false;
            if (IsCircle && other.IsCircle)
                return Sq(Center.x - other.Center.x) + Sq(Center.y - other.Center.y) <= Sq(Radius + other.Radius);
            if (IsCircle)
                return other.OverlapsCircle(Center, Radius);
            if (other.IsCircle)
                return OverlapsCircle(other.Center, other.Radius);
            // Overlaps between two polygons test their convex hulls, so a concave polygon collider
            // counts as overlapping anything inside its filled-in notches. Unity splits a concave
            // polygon collider into convex pieces and tests those, so an object sitting in a notch
            // does not overlap there.
            return !HasSeparatingEdge(Hull, other.Hull) && !HasSeparatingEdge(other.Hull, Hull);
        }

        /// <summary>
        /// First hit of the ray origin + t·dir (dir of unit length), t in [0, maxDistance]; a ray that
        /// starts inside hits at t = 0 with the normal against the ray.
        /// </summary>
        internal bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float t, out Vector2 normal)
        {
            if (IsCircle)
                return RayCircle(origin, dir, maxDistance, Center, Radius, out t, out normal);
            // Ray hits on a polygon also come from the convex hull. A ray crossing a concave notch
            // stops at the hull edge here, while Unity reports the first real edge of the outline.
            return RayConvex(Hull, origin, dir, maxDistance, out t, out normal);
        }

        /// <summary>
        /// Sweeps the convex shape <paramref name="moving"/> along dir (unit length) up to maxDistance;
        /// true with the travelled distance, the normal of this shape's surface and a contact point.
        /// </summary>
        internal bool Sweep(Shape2D moving, Vector2 movingCenter, Vector2 dir, float maxDistance,
            out float t, out Vector2 normal, out Vector2 point)
        {
            // A circle target becomes an enclosing 32-sided polygon. Its corners reach r /
            // cos(π/32), about 1.0048·r, so a sweep can stop up to roughly 0.5% of the radius
            // early, and the normal comes from a polygon face. Unity casts against the exact
            // circle, where the normal points from the centre to the contact.
            Vector2[] target = IsCircle ? CirclePoints(Center, Radius) : Hull;
            var difference = new List<Vector2>(target.Length * moving.Hull.Length);
            foreach (Vector2 b in target)
                foreach (Vector2 a in moving.Hull)
                    difference.Add(b - (a - movingCenter));
            point = Vector2.zero;
            if (!RayConvex(ConvexHull(difference.ToArray()), movingCenter, dir, maxDistance, out t, out normal))
                return false;
            point = ContactPoint(moving, dir * t, target);
            return true;
        }

        private Vector2 ContactPoint(Shape2D moving, Vector2 shift, Vector2[] target)
        {
            var moved = new Vector2[moving.Hull.Length];
            for (int i = 0; i < moved.Length; i++)
                moved[i] = moving.Hull[i] + shift;
            float sx = 0, sy = 0;
            int n = 0;
            foreach (Vector2 p in moved)
                if (DistanceToConvex(target, p) < 1e-3f) { sx += p.x; sy += p.y; n++; }
            foreach (Vector2 p in target)
                if (DistanceToConvex(moved, p) < 1e-3f) { sx += p.x; sy += p.y; n++; }
            if (n > 0)
                return new Vector2(sx / n, sy / n);
            Vector2 nearest = moved[0];
            float best = float.MaxValue;
            foreach (Vector2 p in moved)
            {
                float d = DistanceToConvex(target, p);
                if (d < best) { best = d; nearest = p; }
            }
            return nearest;
        }

        private bool OverlapsCircle(Vector2 c, float r)
        {
            return InsideConvex(Hull, c) || DistanceToConvex(Hull, c) <= r;
        }

        private bool OnOrInsideOutline(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = Outline.Length - 1; i < Outline.Length; j = i++)
            {
                Vector2 a = Outline[j], b = Outline[i];
                if (SegmentDistance(a, b, p) <= 1e-6f)
                    return true;
                if ((b.y > p.y) != (a.y > p.y) && p.x < (a.x - b.x) * (p.y - b.y) / (a.y - b.y) + b.x)
                    inside = !inside;
            }
            return inside;
        }

        private static bool InsideConvex(Vector2[] hull, Vector2 p)
        {
            if (hull.Length < 3)
                return hull.Length > 0 && DistanceToConvex(hull, p) <= 1e-6f;
            for (int i = 0; i < hull.Length; i++)
            {
                Vector2 a = hull[i], b = hull[(i + 1) % hull.Length];
                if (Cross(b - a, p - a) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>Distance from p to the hull's outline (0 on it; not signed).</summary>
        private static float DistanceToConvex(Vector2[] hull, Vector2 p)
        {
            if (hull.Length == 1)
                return MathF.Sqrt(Sq(p.x - hull[0].x) + Sq(p.y - hull[0].y));
            float best = float.MaxValue;
            for (int i = 0; i < hull.Length; i++)
                best = MathF.Min(best, SegmentDistance(hull[i], hull[(i + 1) % hull.Length], p));
            return best;
        }

        private static float SegmentDistance(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float len2 = Dot(ab, ab);
            float t = len2 > 0 ? Math.Clamp(Dot(p - a, ab) / len2, 0f, 1f) : 0f;
            Vector2 q = a + ab * t;
            return MathF.Sqrt(Sq(p.x - q.x) + Sq(p.y - q.y));
        }

        /// <summary>True when an edge normal of <paramref name="a"/> strictly separates the two hulls.</summary>
        private static bool HasSeparatingEdge(Vector2[] a, Vector2[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                Vector2 edge = a[(i + 1) % a.Length] - a[i];
                var axis = new Vector2(edge.y, -edge.x);
                Project(a, axis, out float minA, out float maxA);
                Project(b, axis, out float minB, out float maxB);
                if (maxA < minB || maxB < minA)
                    return true;
            }
            return false;
        }

        private static void Project(Vector2[] points, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 p in points)
            {
                float d = Dot(p, axis);
                min = MathF.Min(min, d);
                max = MathF.Max(max, d);
            }
        }

        private static bool RayConvex(Vector2[] hull, Vector2 origin, Vector2 dir, float maxDistance,
            out float t, out Vector2 normal)
        {
            t = 0;
            normal = new Vector2(-dir.x, -dir.y);
            if (hull.Length < 3)
                return false;
            float enter = 0, exit = maxDistance;
            for (int i = 0; i < hull.Length; i++)
            {
                Vector2 a = hull[i], edge = hull[(i + 1) % hull.Length] - a;
                float len = MathF.Sqrt(Dot(edge, edge));
                if (len == 0)
                    continue;
                var n = new Vector2(edge.y / len, -edge.x / len);
                float num = Dot(n, a - origin);
                float den = Dot(n, dir);
                if (den == 0)
                {
                    if (num < 0)
                        return false;
                }
                else if (den < 0)
                {
                    float te = num / den;
                    if (te > enter) { enter = te; normal = n; }
                }
                else
                {
                    exit = MathF.Min(exit, num / den);
                }
                if (enter > exit)
                    return false;
            }
            t = enter;
            return true;
        }

        private static bool RayCircle(Vector2 origin, Vector2 dir, float maxDistance, Vector2 c, float r,
            out float t, out Vector2 normal)
        {
            Vector2 m = origin - c;
            float cc = Dot(m, m) - r * r;
            t = 0;
            normal = new Vector2(-dir.x, -dir.y);
            if (cc <= 0)
                return true;
            float b = Dot(m, dir);
            float disc = b * b - cc;
            if (b > 0 || disc < 0)
                return false;
            t = -b - MathF.Sqrt(disc);
            if (t > maxDistance)
                return false;
            Vector2 hit = origin + dir * t - c;
            float len = MathF.Sqrt(Dot(hit, hit));
            if (len > 0)
                normal = new Vector2(hit.x / len, hit.y / len);
            return true;
        }

        private static Vector2[] CirclePoints(Vector2 c, float r)
        {
            // Corners lie slightly outside the circle so the polygon encloses it.
            float outer = r / MathF.Cos(MathF.PI / CircleSides);
            var points = new Vector2[CircleSides];
            for (int i = 0; i < CircleSides; i++)
            {
                float a = 2 * MathF.PI * i / CircleSides;
                points[i] = new Vector2(c.x + outer * MathF.Cos(a), c.y + outer * MathF.Sin(a));
            }
            return points;
        }

        /// <summary>Counter-clockwise convex hull (monotone chain).</summary>
        private static Vector2[] ConvexHull(Vector2[] points)
        {
            var sorted = new List<Vector2>(points);
            sorted.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            if (sorted.Count < 3)
                return sorted.ToArray();
            var hull = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Vector2 p in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull.ToArray();
        }

        private static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        private static float Sq(float v) => v * v;
    }
}
