// Stand-in for the engine's global random number source (UnityEngine.Random); seedable through InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_rng = new System.Random();

        /// <summary>Restarts the sequence from a seed, so runs repeat.</summary>
        internal static void InitState(int seed) => s_rng = new System.Random(seed);

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => s_rng.Next(0x1000001) / (float)0x1000000;

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min, max): max is excluded; min when both are equal; (max, min] when min is larger.</summary>
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + s_rng.NextInt64((long)max - min));
            if (min > max) return (int)(min - s_rng.NextInt64((long)min - max));
            return min;
        }

        /// <summary>A point spread evenly over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float radius = Mathf.Sqrt((float)s_rng.NextDouble());
                float angle = (float)s_rng.NextDouble() * 2f * Mathf.PI;
                return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
            }
        }

        /// <summary>A point spread evenly over the sphere of radius 1.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = (float)(s_rng.NextDouble() * 2.0 - 1.0);
                float angle = (float)s_rng.NextDouble() * 2f * Mathf.PI;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }
    }
}
