// Stand-in for the engine's 2D physics queries (UnityEngine.Physics2D): overlap, ray and box casts
// against the live colliders, honouring layer masks; settings are values; no dynamics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>Every layer but "Ignore Raycast" (2), the default mask of queries.</summary>
        private const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        private static readonly int[] s_layerCollisionMasks = new int[32];

        static Physics2D()
        {
            ResetSettings();
        }

        public static Vector2 gravity { get; set; }

        public static int velocityIterations { get; set; }

        /// <summary>Whether queries report trigger colliders (default true).</summary>
        internal static bool queriesHitTriggers { get; set; }

        /// <summary>The layers that the given layer collides with (all, unless changed).</summary>
        public static int GetLayerCollisionMask(int layer)
        {
            return s_layerCollisionMasks[layer];
        }

        internal static void SetLayerCollisionMask(int layer, int layerMask)
        {
            s_layerCollisionMasks[layer] = layerMask;
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
        {
            return OverlapPointNonAlloc(point, results, DefaultRaycastLayers);
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask)
        {
            return Fill(Overlapping(layerMask, shape => shape.Contains(point)), results);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            Shape2D circle = Shape2D.Circle(point, radius);
            return Fill(Overlapping(layerMask, circle.Overlaps), results);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            Shape2D box = Shape2D.Box(point, size, angle);
            return Overlapping(layerMask, box.Overlaps).ToArray();
        }

        /// <summary>The axis-aligned box with corners pointA and pointB.</summary>
        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results)
        {
            var center = new Vector2((pointA.x + pointB.x) * 0.5f, (pointA.y + pointB.y) * 0.5f);
            var size = new Vector2(MathF.Abs(pointA.x - pointB.x), MathF.Abs(pointA.y - pointB.y));
            Shape2D box = Shape2D.Box(center, size, 0f);
            return Fill(Overlapping(DefaultRaycastLayers, box.Overlaps), results);
        }

        /// <summary>Hits nearest first, one per collider; a ray starting inside a collider hits it at the origin.</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            Vector2 dir = Normalized(direction);
            var hits = new List<RaycastHit2D>();
            foreach ((Collider2D collider, Shape2D shape) in Candidates(layerMask))
            {
                if (shape.Raycast(origin, dir, distance, out float t, out Vector2 normal))
                {
                    Vector2 point = origin + dir * t;
                    hits.Add(new RaycastHit2D(collider, point, point, normal, t, Fraction(t, distance)));
                }
            }
            int count = 0;
            foreach (RaycastHit2D hit in hits.OrderBy(h => h.distance))
            {
                if (count == results.Length)
                    break;
                results[count++] = hit;
            }
            return count;
        }

        /// <summary>
        /// Sweeps a box (centre origin, turned by angle degrees) along direction; the first collider it
        /// touches, with centroid the box centre at that moment (the origin if it starts overlapping).
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            Shape2D box = Shape2D.Box(origin, size, angle);
            Vector2 dir = Normalized(direction);
            RaycastHit2D best = default;
            float bestDistance = float.PositiveInfinity;
            foreach ((Collider2D collider, Shape2D shape) in Candidates(layerMask))
            {
                if (shape.Sweep(box, origin, dir, distance, out float t, out Vector2 normal, out Vector2 point) && t < bestDistance)
                {
                    bestDistance = t;
                    best = new RaycastHit2D(collider, point, origin + dir * t, normal, t, Fraction(t, distance));
                }
            }
            return best;
        }

        internal static void Register(Collider2D collider)
        {
            s_colliders.Add(collider);
        }

        /// <summary>
        /// Colliders of live scene objects that are active and enabled, in creation order; those that
        /// Destroy was called on (or on their object) are left out already.
        /// </summary>
        internal static List<Collider2D> LiveColliders()
        {
            s_colliders.RemoveAll(c => c.IsDestroyed);
            return s_colliders.FindAll(c => c.isActiveAndEnabled && !c.DestroyQueued && !c.gameObject.DestroyQueued);
        }

        internal static void Reset()
        {
            s_colliders.Clear();
            ResetSettings();
        }

        private static void ResetSettings()
        {
            gravity = new Vector2(0f, -9.81f);
            velocityIterations = 8;
            queriesHitTriggers = true;
            Array.Fill(s_layerCollisionMasks, -1);
        }

        private static IEnumerable<(Collider2D collider, Shape2D shape)> Candidates(int layerMask)
        {
            foreach (Collider2D collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && (queriesHitTriggers || !collider.isTrigger))
                    yield return (collider, collider.WorldShape());
            }
        }

        private static List<Collider2D> Overlapping(int layerMask, Func<Shape2D, bool> test)
        {
            var found = new List<Collider2D>();
            foreach ((Collider2D collider, Shape2D shape) in Candidates(layerMask))
            {
                if (test(shape))
                    found.Add(collider);
            }
            return found;
        }

        private static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }

        private static Vector2 Normalized(Vector2 v)
        {
            float length = MathF.Sqrt(v.x * v.x + v.y * v.y);
            return length > 0f ? new Vector2(v.x / length, v.y / length) : Vector2.zero;
        }

        private static float Fraction(float t, float distance)
        {
            return distance > 0f && !float.IsInfinity(distance) ? t / distance : 0f;
        }
    }
}
