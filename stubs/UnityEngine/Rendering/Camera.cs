// Stand-in for the engine's camera (UnityEngine.Camera), orthographic only: projects between screen,
// viewport and world from its transform, orthographicSize, aspect and the screen or target size;
// Render draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new List<Camera>();

        private float m_aspect;
        private bool m_aspectSet;

        public Camera()
        {
            s_cameras.Add(this);
        }

        /// <summary>The first enabled camera of an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c.IsDestroyed);
                return s_cameras.Find(c => c.isActiveAndEnabled && c.tag == "MainCamera");
            }
        }

        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize { get; set; } = 5f;

        /// <summary>Width over height: the value set, else the target texture's or the screen's.</summary>
        public float aspect
        {
            get { return m_aspectSet ? m_aspect : (float)PixelWidth / PixelHeight; }
            set { m_aspect = value; m_aspectSet = true; }
        }

        public RenderTexture targetTexture { get; set; }

        public void Render()
        {
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        /// <summary>z of the result is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Dot(d, t.TransformDirection(Vector3.right));
            float y = Dot(d, t.TransformDirection(Vector3.up));
            float z = Dot(d, t.TransformDirection(Vector3.forward));
            return new Vector3(x / (2f * orthographicSize * aspect) + 0.5f, y / (2f * orthographicSize) + 0.5f, z);
        }

        /// <summary>z of the input is the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);
            Transform t = transform;
            return t.position + t.TransformDirection(local);
        }

        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static void Reset()
        {
            s_cameras.Clear();
        }
    }
}
