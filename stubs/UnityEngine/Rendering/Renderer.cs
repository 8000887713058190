// Stand-in for the engine's renderer base (UnityEngine.Renderer): material, sorting and world bounds;
// draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_material;

        [System.NonSerialized]
        private bool m_ownsMaterial;

        /// <summary>This renderer's own material: the first read makes a copy of a shared one (or a new one).</summary>
        public Material material
        {
            get
            {
                if (!m_ownsMaterial)
                {
                    m_material = m_material != null ? new Material(m_material) : new Material();
                    m_ownsMaterial = true;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                m_ownsMaterial = true;
            }
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        /// <summary>World-space box around what the renderer shows.</summary>
        public Bounds bounds => WorldBounds();

        /// <summary>Nothing shown: an empty box at the object's position.</summary>
        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }
}
