using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Balancity
{
    /// <summary>
    /// One button of the build toolbar: a tool mode with the block type and level it builds. Its
    /// click (bound to Select) picks the tool; pointer enter and exit go to HudBuildButtons so that
    /// dragging off the button starts building at once.
    /// </summary>
    public class HudToolButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private HudBuildButtons.ToolMode m_toolMode = HudBuildButtons.ToolMode.BuildBlock;
        [SerializeField] private BlockType m_blockType = BlockType.Basic;
        [SerializeField] private int m_blockLevel = 0;

        [SerializeField] private Button m_button = null;
        [SerializeField] private Image m_image = null;
        [SerializeField] private Sprite m_sprite = null;

        /// <summary>
        /// Shown on this button while selected, and on the build toggle while a block tool is
        /// selected.
        /// </summary>
        [SerializeField] private Sprite m_selectedSprite = null;

        private GameObject m_toolPrefab;
        private bool m_enabled = true;
        private bool m_selected = false;

        /// <summary>
        /// The "new" highlight added by SetEnabled with forceHighlight; it goes once the button is
        /// selected or disabled.
        /// </summary>
        private GameObject m_newHighlight = null;

        /// <summary>
        /// Level-0 prefab of the block type, set by HudBuildButtons; null when the level has no
        /// such block.
        /// </summary>
        public GameObject ToolPrefab
        {
            get { return m_toolPrefab; }
            set { m_toolPrefab = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
        }

        public bool Selected
        {
            get { return m_selected; }
        }

        public HudBuildButtons.ToolMode GetToolMode()
        {
            return m_toolMode;
        }

        public BlockType GetBlockType()
        {
            return m_blockType;
        }

        public Sprite GetSelectedSprite()
        {
            return m_selectedSprite;
        }

        /// <summary>
        /// A disabled button selects nothing.
        /// </summary>
        public void Select()
        {
            if (!m_enabled)
            {
                return;
            }

            RemoveNewHighlight();
            HudBuildButtons buildButtons = MonoSingleton<HudBuildButtons>.Instance;
            buildButtons.SelectTool(m_toolMode, m_blockType, m_blockLevel);
            buildButtons.SetSelectedButton(this);
        }

        public void SetSelected(bool selected)
        {
            m_selected = selected;
            m_image.sprite = selected ? m_selectedSprite : m_sprite;
        }

        /// <summary>
        /// Disabling the selected button leaves no tool selected.
        /// </summary>
        public void SetEnabled(bool enabled, bool forceHighlight)
        {
            m_enabled = enabled;
            m_button.interactable = enabled;

            if (!enabled)
            {
                RemoveNewHighlight();
                if (m_selected)
                {
                    MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None);
                }
            }
            else if (forceHighlight && m_newHighlight == null)
            {
                m_newHighlight = MonoSingleton<HudBuildButtons>.Instance.AddNewButtonHighlight(transform);
            }
        }

        private void RemoveNewHighlight()
        {
            if (m_newHighlight != null)
            {
                MonoSingleton<HudBuildButtons>.Instance.RemoveNewButtonHighlight(transform);
                Destroy(m_newHighlight);
                m_newHighlight = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_enabled)
            {
                MonoSingleton<HudBuildButtons>.Instance.OnPointerEnterToolButton(m_blockType, m_blockLevel, this);
            }
        }

        /// <summary>
        /// Forwarded even when disabled, so a button disabled under the pointer is still left.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            MonoSingleton<HudBuildButtons>.Instance.OnPointerExitToolButton(m_blockType);
        }
    }
}
