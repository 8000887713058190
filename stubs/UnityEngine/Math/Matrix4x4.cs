// Stand-in for the engine's 4x4 transform matrix (UnityEngine.Matrix4x4), for the stand-in's own transform maths.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Row-major 4x4 matrix acting on column vectors: m[row, column].</summary>
    [Serializable]
    internal struct Matrix4x4
    {
        [InlineArray(16)]
        private struct Cells
        {
            private float first;
        }

        private Cells m;

        private float this[int row, int column]
        {
            get => m[row * 4 + column];
            set => m[row * 4 + column] = value;
        }

        public static Matrix4x4 identity
        {
            get
            {
                var r = new Matrix4x4();
                for (int i = 0; i < 4; i++) r[i, i] = 1f;
                return r;
            }
        }

        /// <summary>Translation * rotation * scale.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3[] axes = { q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z) };
            Matrix4x4 r = identity;
            for (int c = 0; c < 3; c++)
            {
                r[0, c] = axes[c].x;
                r[1, c] = axes[c].y;
                r[2, c] = axes[c].z;
            }
            r[0, 3] = pos.x;
            r[1, 3] = pos.y;
            r[2, 3] = pos.z;
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            return r;
        }

        /// <summary>The inverse (Gauss-Jordan, in double); a singular matrix gives all zeros, as in the engine.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                var a = new double[4, 8];
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
                    a[i, 4 + i] = 1.0;
                }
                for (int col = 0; col < 4; col++)
                {
                    int pivot = col;
                    for (int i = col + 1; i < 4; i++)
                        if (Math.Abs(a[i, col]) > Math.Abs(a[pivot, col])) pivot = i;
                    if (Math.Abs(a[pivot, col]) < 1e-12) return new Matrix4x4();
                    for (int j = 0; j < 8; j++) (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                    double p = a[col, col];
                    for (int j = 0; j < 8; j++) a[col, j] /= p;
                    for (int i = 0; i < 4; i++)
                    {
                        if (i == col || a[i, col] == 0.0) continue;
                        double f = a[i, col];
                        for (int j = 0; j < 8; j++) a[i, j] -= f * a[col, j];
                    }
                }
                var r = new Matrix4x4();
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, 4 + j];
                return r;
            }
        }

        /// <summary>Transforms a point, dividing by the projected w.</summary>
        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector3 v = MultiplyPoint3x4(p);
            float w = this[3, 0] * p.x + this[3, 1] * p.y + this[3, 2] * p.z + this[3, 3];
            return v / w;
        }

        /// <summary>Transforms a point by the affine part (rotation, scale, translation).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);

        /// <summary>Transforms a direction (no translation).</summary>
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            this[0, 0] * v.x + this[0, 1] * v.y + this[0, 2] * v.z,
            this[1, 0] * v.x + this[1, 1] * v.y + this[1, 2] * v.z,
            this[2, 0] * v.x + this[2, 1] * v.y + this[2, 2] * v.z);
    }
}
