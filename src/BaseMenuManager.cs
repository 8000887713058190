using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Keeps the stack of open menu panels; the last opened is CurrentPanel. Subclasses register as
    /// MonoSingleton&lt;BaseMenuManager&gt; and react through the hooks: OnOpenPanel after each panel
    /// has entered, OnCloseAllPanels once the last one has closed.
    /// </summary>
    public class BaseMenuManager : MonoSingleton<BaseMenuManager>
    {
        /// <summary>
        /// Opened in Start; may be left empty.
        /// </summary>
        [SerializeField] private BaseMenuPanel m_firstPanel = null;

        private List<BaseMenuPanel> m_openPanels = new List<BaseMenuPanel>();

        /// <summary>
        /// Panels made by InstantiatePanelPrefab; they are destroyed when they close, while panels
        /// of the scene are only deactivated.
        /// </summary>
        private List<BaseMenuPanel> m_instantiatedPanels = new List<BaseMenuPanel>();

        public BaseMenuPanel CurrentPanel
        {
            get
            {
                return m_openPanels.Count > 0 ? m_openPanels[m_openPanels.Count - 1] : null;
            }
        }

        protected void Start()
        {
            OnStart();

            if (m_firstPanel != null)
            {
                OpenPanel(m_firstPanel);
            }
        }

        protected void Update()
        {
            OnBaseMenuUpdate();

            // The device back key acts on the top panel only.
            if (Input.GetKeyDown(KeyCode.Escape) && CurrentPanel != null)
            {
                CurrentPanel.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// The panel is on top of the stack at once; OnOpenPanel runs after its enter transition.
        /// </summary>
        public void OpenPanel(BaseMenuPanel panel)
        {
            m_openPanels.Add(panel);
            panel.gameObject.SetActive(true);
            panel.OnEnterPanel();
            StartCoroutine(OpenPanelCoroutine(panel));
        }

        private IEnumerator OpenPanelCoroutine(BaseMenuPanel panel)
        {
            yield return panel.EnterTransitionCoroutine();
            OnOpenPanel(panel);
        }

        /// <summary>
        /// The panel stays in the stack until its exit transition has played.
        /// </summary>
        public void ClosePanel(BaseMenuPanel panel)
        {
            StartCoroutine(ClosePanelCoroutine(panel));
        }

        private IEnumerator ClosePanelCoroutine(BaseMenuPanel panel)
        {
            yield return panel.ExitTransitionCoroutine();
            panel.OnExitPanel();
            m_openPanels.Remove(panel);

            if (m_instantiatedPanels.Remove(panel))
            {
                Destroy(panel.gameObject);
            }

            if (m_openPanels.Count == 0)
            {
                OnCloseAllPanels();
            }
        }

        public void CloseAllPanels()
        {
            foreach (BaseMenuPanel panel in m_openPanels.ToArray())
            {
                ClosePanel(panel);
            }
        }

        /// <summary>
        /// Replaces the current panel: it closes while the new one opens.
        /// </summary>
        public void TransitionToPanel(BaseMenuPanel panel)
        {
            if (CurrentPanel != null)
            {
                ClosePanel(CurrentPanel);
            }
            OpenPanel(panel);
        }

        /// <summary>
        /// Creates the panel under this manager, inactive and not opened, so the caller can set it
        /// up before OpenPanel. Returns null when the prefab has no BaseMenuPanel.
        /// </summary>
        public BaseMenuPanel InstantiatePanelPrefab(GameObject prefab)
        {
            GameObject go = Instantiate(prefab, transform);
            go.SetActive(false);

            BaseMenuPanel panel = go.GetComponent<BaseMenuPanel>();
            if (panel != null)
            {
                m_instantiatedPanels.Add(panel);
            }
            return panel;
        }

        public void OpenPanelPrefab(GameObject prefab)
        {
            BaseMenuPanel panel = InstantiatePanelPrefab(prefab);
            if (panel != null)
            {
                OpenPanel(panel);
            }
        }

        protected virtual void OnStart() { }

        protected virtual void OnBaseMenuUpdate() { }

        protected virtual void OnOpenPanel(BaseMenuPanel panel) { }

        protected virtual void OnCloseAllPanels() { }
    }
}
