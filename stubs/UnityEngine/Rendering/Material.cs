// Stand-in for the engine's material (UnityEngine.Material): colour, main texture placement and
// shader values, kept as set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        internal Material()
        {
        }

        /// <summary>A copy of another material's values.</summary>
        internal Material(Material source)
        {
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            m_floats = new Dictionary<string, float>(source.m_floats);
        }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public Vector2 mainTextureOffset { get; set; }

        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }
    }
}
