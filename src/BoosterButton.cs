/*
 * One booster tile used by BoosterMenuPanel, either in the slot grid or in the collection grid, as
 * set by InSlotsGrid. A tap is routed back to the panel according to the panel's state and the
 * tile's own selection state. The panel then calls Select or Deselect, which show the tile's
 * widgets, adjust canvas sorting and play the pop clips. Copies that the panel clones from another
 * tile carry a DummyParent and can be destroyed after a countdown in Update. The fade helpers turn
 * taps off while a tile is fading out or in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class BoosterButton : MonoBehaviour
    {
        private enum EState
        {
            NotSelected, 
            Selected
        }

        [Header("Booster Panel")]
        public BoosterMenuPanel m_panel;

        [Header("UI Components")]
        public GameObject m_background;
        public GameObject m_highlight;
        public GameObject m_infoButton;
        public GameObject m_infoText;
        public GameObject m_changeButton;
        public GameObject m_changeText;
        public GameObject m_buttons;
        public Canvas m_canvas;
        public Image m_boosterImage;

        [Header("Animations")]
        public Animation m_animation;
        public AnimationClip m_popIn;
        public AnimationClip m_popOut;
        public AnimationClip m_fadeIn;
        public AnimationClip m_fadeOut;

        /// <summary>
        /// Set only on copies the panel clones from another tile, and points at that source tile's
        /// GameObject. Start and OnTap check it to tell a copy from an original.
        /// </summary>
        private GameObject m_dummyParent;
        /// <summary>
        /// Seconds left before this object destroys itself. A value of 0 or less means no
        /// destruction is pending.
        /// </summary>
        private float m_killTimer;
        private BoosterBase m_boosterRef;
        private EState m_state;
        /// <summary>
        /// Gates OnTap. It is cleared while fading and re-enabled by ActivateInSubrutine or
        /// ResetButton.
        /// </summary>
        private bool m_enabledTaps = true;
        private bool m_inSlotsGrid = true;

        public GameObject DummyParent
        {
            get { return m_dummyParent; }
            set { m_dummyParent = value; }
        }

        public void StartKillTimer(float time)
        {
            m_killTimer = time;
        }

        public BoosterBase BoosterRef
        {
            get { return m_boosterRef; }
        }

        private void DisableTaps()
        {
            m_enabledTaps = false;
        }

        public bool InSlotsGrid
        {
            get { return m_inSlotsGrid; }
            set { m_inSlotsGrid = value;  }
        }

        private void Start()
        {
            // Only original tiles hide their selection widgets at start. A copy cloned from a
            // selected tile keeps the highlight and buttons it was cloned with.
            if (m_dummyParent == null)
            {

                if (m_highlight != null)
                    m_highlight.SetActive(false);

                if (m_infoButton != null)
                    m_infoButton.SetActive(false);

                if (m_changeButton != null)
                    m_changeButton.SetActive(false);

            }
        }

        /// <summary>
        /// Returns the tile to an unselected, tappable state with no booster and no pending
        /// destruction. The image sprite is left unchanged.
        /// </summary>
        public void ResetButton()
        {
            m_animation.Stop();

            if (m_highlight != null)
                m_highlight.SetActive(false);

            if (m_infoButton != null)
                m_infoButton.SetActive(false);

            if (m_changeButton != null)
                m_changeButton.SetActive(false);

            m_state = EState.NotSelected;
            m_enabledTaps = true;
            m_boosterRef = null;
            m_killTimer = 0f;
        }

        private void Update()
        {
            // The countdown uses frame time. For example, StartKillTimer(0.5f) at 60 fps destroys
            // the object after about 30 frames, and a timer of 0 never fires.
            if (m_killTimer > 0f)
            {
                m_killTimer -= Time.deltaTime;

                if(m_killTimer <= 0f)
                {
                    DestroyObject(gameObject);
                }
            }
        }

        public void OnTap()
        {
            Debug.Log("Tap on" + gameObject.name);

            if (m_enabledTaps)
            {
                // In browsing, tapping an unselected copy first cancels its pending destruction,
                // so a copy that is fading out can be selected again. An empty tile (no booster)
                // is then ignored. Otherwise the panel is asked to select the tile or, if it is
                // already selected, to release it.
                if (m_panel.State == BoosterMenuPanel.EState.browsing)
                {
                    if (m_state == EState.NotSelected)
                    {
                        if (m_dummyParent != null)
                        {
                            m_killTimer = 0f;
                        }

                        if (m_boosterRef == null)
                            return;

                        if (InSlotsGrid)
                            m_panel.ChangeSelectedSlotButton(this);
                        else
                            m_panel.ChangeSelectedCollectionButton(this);
                    }
                    else
                    {
                        if (InSlotsGrid)
                            m_panel.ReleaseSelectedSlotButton(this);
                        else
                            m_panel.ReleaseSelectedCollectionButton(this);
                    }
                }
                else if(m_inSlotsGrid)
                {
                    Debug.Log("SELECTED!");
                    m_panel.OnPlayerSelectedSlotForBooster(this);
                }
            }
        }

        public void Select()
        {
            ChangeState(EState.Selected);
        }

        public void Deselect()
        {
            ChangeState(EState.NotSelected);
        }

        private void ChangeState(EState newState)
        {
            // The early return keeps a repeated Select from replaying pop-in. Because there are
            // only two states, a call that gets past this check is always a real transition.
            if(m_state == newState)
            {
                return;
            }

            switch (newState)
            {
                case EState.Selected:
                    if (m_state == EState.NotSelected)
                    {
                        OnSelect();
                    }
                    break;
                case EState.NotSelected:
                    if (m_state == EState.Selected)
                    {
                        OnDeselect();
                    }
                    break;
                default:
                    break;
            }

            m_state = newState;
        }

        private void OnSelect()
        {
            if (m_highlight != null)
                m_highlight.SetActive(true);

            if (m_infoButton != null)
                m_infoButton.SetActive(true);

            if (m_changeButton != null)
                m_changeButton.SetActive(true);

            // Only slot tiles override canvas sorting, raising the selected tile to sorting order
            // 8 so it draws above canvases with a lower order.
            if(InSlotsGrid && m_canvas != null)
            {
                m_canvas.overrideSorting = true;
                m_canvas.sortingOrder = 8;
            }
            
            if (m_animation != null)
                m_animation.Play(m_popIn.name);
        }

        private void OnDeselect()
        {
         
            // Only the sorting override and the pop-out clip change here; widget visibility is
            // left as it is.
            if(InSlotsGrid && m_canvas != null)
            {
                m_canvas.overrideSorting = false;
            }

            if(m_animation != null)
                m_animation.Play(m_popOut.name);
            
        }

        public void OnInfo()
        {
          
        }

        public void OnTapChange()
        {
            // On a slot tile the button removes that tile's booster. On a collection tile it
            // starts placing the panel's currently selected collection copy, not necessarily this
            // tile.
            if(m_inSlotsGrid)
                m_panel.OnPlayerSelectedToRemoveFromSlots(this);
            else
                m_panel.OnPlayerSelectedToUseBoosterFromCollection();
        }

        private void SetBoosterRef(BoosterBase bb)
        {
            m_boosterRef = bb;
            // A null booster shows the panel's locked sprite. OnTap ignores such a tile in
            // browsing.
            if (bb !=null)
                m_boosterImage.sprite = bb.m_icon;
            else
                m_boosterImage.sprite = m_panel.m_lockedItemSprite;
        }

        public void SetAsCollectionButton(BoosterBase bb)
        {
            InSlotsGrid = false;
            JALVIRIATools.UIChangeAndTranslateText(m_changeText, "booster_button_set");
            // Collection tiles drop the label's I2 Localize component after the text is set; slot
            // tiles keep theirs.
            I2.Loc.Localize localize = m_changeText.GetComponent<I2.Loc.Localize>();
            if (localize != null)
                Destroy(localize);
            
            SetBoosterRef(bb);
        }

        public void SetAsSlotButton(BoosterBase bb)
        {
            InSlotsGrid = true;
            JALVIRIATools.UIChangeAndTranslateText(m_changeText, "booster_button_remove");
            SetBoosterRef(bb);
        }

        /// <summary>
        /// Taps stay off after the object is deactivated. Only ActivateIn or ResetButton turn them
        /// back on.
        /// </summary>
        public void DeactivateIn(float time) {
            m_enabledTaps = false;
            m_animation.Play(m_fadeOut.name);
            StartCoroutine(DeactivateInSubrutine(time)); }

        public IEnumerator DeactivateInSubrutine(float time)
        {
            yield return new WaitForSeconds(time);
            gameObject.SetActive(false);
        }

        public void ActivateIn(float time) {
            // The object is activated first so the coroutine can start, because Unity cannot start
            // coroutines on an inactive object.
            gameObject.SetActive(true);
            m_enabledTaps = false;
            m_animation.Play(m_fadeIn.name);
            StartCoroutine(ActivateInSubrutine(time));
        }

        public IEnumerator ActivateInSubrutine(float time)
        {
            // Taps are blocked for the length of the fade. For example, collection tiles wait 0.25
            // s after ActivateIn.
            yield return new WaitForSeconds(time);
            m_enabledTaps = true;
        }
    }
}
