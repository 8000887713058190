// Stand-in for the engine's UI graphics (UnityEngine.UI.Graphic, Text, Image): they keep colour, text,
// sprite and fill settings; nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>
    /// Sits straight on MonoBehaviour; Unity's Graphic sits on UIBehaviour and implements
    /// ICanvasElement.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_color = Color.white;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }

    public class Text : Graphic
    {
        private string m_text = "";

        /// <summary>The shown string; null is stored as empty, as in the engine.</summary>
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class Image : Graphic
    {
        private Sprite m_sprite;
        private Type m_type = Type.Simple;
        private FillMethod m_fillMethod = FillMethod.Radial360;
        private float m_fillAmount = 1f;
        private int m_fillOrigin;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        public Type type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_fillMethod; }
            set { m_fillMethod = value; }
        }

        /// <summary>Filled part from 0 to 1 (clamped).</summary>
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }

        public int fillOrigin
        {
            get { return m_fillOrigin; }
            set { m_fillOrigin = value; }
        }

        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled,
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360,
        }

        public enum OriginVertical
        {
            Bottom,
            Top,
        }
    }
}
