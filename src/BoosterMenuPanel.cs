/*
 * Menu panel where the player chooses which boosters fill eight slots. Entering builds the slot
 * tiles from PlayerProfile's selected list. It then fills the collection grid over several frames:
 * boosters not already in a slot come first, followed by locked placeholders up to CollectionSize
 * tiles minus those selected. While browsing, at most one slot tile and one collection tile are
 * selected, and selecting in one grid releases the other. Collection selections are shown on a
 * cloned copy. Pressing "set" enters the selecting state, and the chosen booster's copy moves into
 * the exchange area. Tapping a slot moves it onto that slot, and the finish callback writes the
 * profile and rebuilds the collection. Update drives both moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class BoosterMenuPanel : BaseMenuPanel
    {
   
        public enum EState
        {
            browsing,
            selecting
        }

        /// <summary>
        /// Passed to MoveGameObject.Start as the finish callback. Call does nothing for the move
        /// into the exchange area and completes the exchange for the move onto a slot. The single
        /// instance m_emc is shared, so each Start overwrites m_case.
        /// </summary>
        private class ExchangeMoveCallback : MoveGameObject.OnFinishCallback
        {
            public enum ECase
            {
                PlayerSelectedFromCollection,
                PlayerSelectedSlot
            }

            public ECase m_case;
            public BoosterMenuPanel m_panel;

            public override void Call()
            {
                switch (m_case)
                {
                    case ECase.PlayerSelectedFromCollection: break;
                    case ECase.PlayerSelectedSlot:
                        m_panel.OnFinishExchange();
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// The collection always shows this many tiles, counting both free boosters and locked
        /// placeholders, minus the boosters already in slots. It also fixes the content height at
        /// 21 / 3 = 7 rows.
        /// </summary>
        private static int CollectionSize = 21;

        [Header("Catalogue Components")]
        public GridLayoutGroup m_catalogueGrid;
        public ScrollRect m_catalogueScrollRect;
        public GameObject m_boostWidgetTemplate;
        public GameObject m_catalogueContent;
        /// <summary>
        /// Height of one row of the collection grid, used to size the scroll content.
        /// </summary>
        public float m_catalogueItemSize = 125f;

        [Header("Selection Components")]
        public GridLayoutGroup m_selectionGrid;
        public GameObject m_selectionWidgetTemplate;

        [Header("Other Components")]
        public GameObject m_instruction;
        public GameObject m_exchange;

        [Header("Default Items")]
        public Sprite m_lockedItemSprite;

        private EState m_state;

        /// <summary>
        /// These are the current selections while browsing. The collection selection is always a
        /// copy that carries a DummyParent.
        /// </summary>
        private BoosterButton m_selectedSlotButton;
        private BoosterButton m_selectedCollectionButton;

        /// <summary>
        /// Copies that exist under m_exchange during the selecting state.
        /// m_selectedSlotButtonForExchange is the real slot tile that receives the booster.
        /// </summary>
        private BoosterButton m_exchangeSlotButton;
        private BoosterButton m_exchangeCollectionButton;
        private BoosterButton m_selectedSlotButtonForExchange;

        private MoveGameObject m_moveExchangeCollectionButton = new MoveGameObject();
        private MoveGameObject m_moveExchangeSlotButton = new MoveGameObject();

        private ExchangeMoveCallback m_emc = new ExchangeMoveCallback();

        public EState State { get { return m_state; } }
        
        public override void OnEnterPanel()
        {
            Debug.Log("Opening Boost Menu Panel");

            base.OnEnterPanel();

            // Eight slot tiles are added on every enter; OnExitPanel destroys them again so the
            // count does not grow.
            for (int i = 0; i < 8; i++)
            {
                Instantiate(m_selectionWidgetTemplate, m_selectionGrid.gameObject.transform);
            }

            List<BoosterBase> selected = PlayerProfile.GetSelectedBoostersList();

            BoosterButton[] selectionButtons = m_selectionGrid.GetComponentsInChildren<BoosterButton>();

            int count = 0;
            // Tiles are filled in child order. For example, with 3 selected boosters, tiles 0 to 2
            // get them in list order and tiles 3 to 7 are shown as locked.
            foreach( BoosterButton bb in selectionButtons)
            {
                if(selected != null && count < selected.Count)
                {
                    bb.SetAsSlotButton(selected[count]);
                }
                else
                {
                    bb.SetAsSlotButton(null);
                }
                count++;

            }


            RefreshCollection();
        }

        private void RefreshCollection()
        {
            // Every tile under the content is destroyed, including selection copies.
            BoosterButton[] bbs = m_catalogueContent.GetComponentsInChildren<BoosterButton>();

            foreach (BoosterButton bb in bbs)
            {
                DestroyObject(bb.gameObject);
            }
            // Stops an earlier fill that may still be running so two fills don't add tiles at the
            // same time.
            StopAllCoroutines();
            StartCoroutine(RefreshCollectionRoutine());
        }
        public IEnumerator RefreshCollectionRoutine() {

            RectTransform rt = m_catalogueContent.GetComponent<RectTransform>();

            if (rt != null)
            {
                // The height does not depend on how many tiles are actually created. With 21 and
                // 125, it comes to 7 × 125 = 875.
                int rows = CollectionSize / 3;

                float maxSize = rows * m_catalogueItemSize;

                Vector2 sizeDelta = rt.sizeDelta;
                sizeDelta.y = maxSize;
                rt.sizeDelta = sizeDelta;
            }

            // count is the number of tiles created; selected is the number of boosters skipped
            // because they are already in slots.
            int count = 0;
            int selected = 0;
            string selectedBoosters = PlayerProfile.SelectedBoosters;

            Debug.Log("SelectedBooster is:" + selectedBoosters);
            foreach (BoosterBase booster in BoosterVault.Instance.m_boosts)
            {
                if (booster != null)
                {
                    // Matched against the stored ids, so boosters already in slots are skipped and
                    // counted as selected.
                    if (System.Array.IndexOf(selectedBoosters.Split(','), booster.m_boosterId) < 0)
                    {
                        Debug.Log("Feed booster" + booster.name);
                        GameObject go = Instantiate(m_selectionWidgetTemplate, m_catalogueGrid.gameObject.transform);
                        BoosterButton bb = go.GetComponent<BoosterButton>();
                        bb.SetAsCollectionButton(booster);
                        bb.ActivateIn(0.25f);
                        count++;
                        // Only the first 11 tiles are spaced 0.05 s apart; later tiles appear in
                        // the same frame as the 11th.
                        if (count < 12)
                            yield return new WaitForSeconds(0.05f);
                    }
                    else
                    {
                        selected++;
                    }
                }

                // Stops once the cap is reached. For example, with 5 boosters in slots the cap is
                // 21 − 5 = 16 tiles, so later boosters are not shown.
                if (count >= (CollectionSize - selected))
                {
                    break;
                }
            }
            
            // Fills the rest with locked placeholders. For example, 10 free boosters and 5
            // selected give 16 − 10 = 6 locked tiles.
            while (count < (CollectionSize - selected))
            {
                GameObject go = Instantiate(m_selectionWidgetTemplate, m_catalogueGrid.gameObject.transform);
                BoosterButton bb = go.GetComponent<BoosterButton>();
                bb.SetAsCollectionButton(null);
                bb.ActivateIn(0.25f);
                count++;
                if(count < 12)
                    yield return new WaitForSeconds(0.025f);
            }


        }

        public override void OnExitPanel()
        {
            Debug.Log("Exiting Boost Menu Panel");
            // The state is reset and both moves are cancelled before the objects they move are
            // destroyed.
            m_state = EState.browsing;
            m_instruction.SetActive(false);
           
            m_moveExchangeCollectionButton.Cancel();
            m_moveExchangeSlotButton.Cancel();

            if (m_selectedSlotButton != null)
            {
                m_selectedSlotButton.ResetButton();
                m_selectedSlotButton = null;
            }

            BoosterButton[] bbs = m_selectionGrid.GetComponentsInChildren<BoosterButton>();
            foreach (BoosterButton bb in bbs)
            {
                // The template is skipped so it survives for the next enter.
                if (bb.gameObject != m_selectionWidgetTemplate)
                {
                    DestroyObject(bb.gameObject);
                }
            }

            bbs = m_catalogueContent.GetComponentsInChildren<BoosterButton>();
            foreach (BoosterButton bb in bbs)
            {
                DestroyObject(bb.gameObject);
            }

            if (m_selectedCollectionButton != null)
            {
                Destroy(m_selectedCollectionButton.gameObject);
                m_selectedCollectionButton = null;
            }

            // Exchange copies live under m_exchange, outside both grids, so they are destroyed
            // separately.
            if (m_exchangeSlotButton != null)
            {
                Destroy(m_exchangeSlotButton.gameObject);
                m_exchangeSlotButton = null;
            }

            if (m_exchangeCollectionButton != null)
            {
                Destroy(m_exchangeCollectionButton.gameObject);
                m_exchangeCollectionButton = null;
            }

            base.OnExitPanel();
        }

        private void Update()
        {
            // Both moves are advanced from here using the frame's delta time.
            m_moveExchangeCollectionButton.Update(Time.deltaTime);
            m_moveExchangeSlotButton.Update(Time.deltaTime);
        }

        public void ChangeSelectedSlotButton(BoosterButton newButton)
        {
            // Selecting the same slot again does nothing. A new slot releases the previous slot
            // and any collection selection.
            if (m_selectedSlotButton != newButton)
            {
                if(m_selectedSlotButton != null)
                {
                    ReleaseSelectedSlotButton(m_selectedSlotButton);
                }

                Debug.Log("Select new button");
                m_selectedSlotButton = newButton;
                m_selectedSlotButton.Select();

                if (m_selectedCollectionButton != null)
                {
                    ReleaseSelectedCollectionButton(m_selectedCollectionButton);
                }
            }
        }

        public void ReleaseSelectedSlotButton(BoosterButton oldButton)
        {
            // A call for a tile other than the current selection is ignored.
            if(m_selectedSlotButton == oldButton)
            {
                if (m_selectedSlotButton != null)
                {
                    m_selectedSlotButton.Deselect();
                    m_selectedSlotButton = null;
                }
            }
        }

        public void ChangeSelectedCollectionButton(BoosterButton newButton)
        {
            Debug.Log("Panel Change Collection selected");
            if (m_selectedCollectionButton != newButton)
            {
                // Tapping an original whose copy is already selected does nothing.
                if(m_selectedCollectionButton == null || (m_selectedCollectionButton.DummyParent != newButton.gameObject))
                {
                    if (m_selectedCollectionButton != null)
                    {
                        ReleaseSelectedCollectionButton(m_selectedCollectionButton);
                    }

                    // Tapping an original clones it at the same world position under the content,
                    // links the copy back through DummyParent and selects the copy. Tapping a
                    // copy, for example one still counting down to destruction, reuses it.
                    if (newButton.DummyParent == null)
                    {
                        Debug.Log("Creating dummy");
                        GameObject go = Instantiate(newButton.gameObject, m_catalogueContent.transform, true);
                        go.name = "DummyButton";
                        m_selectedCollectionButton = go.GetComponent<BoosterButton>();
                        m_selectedCollectionButton.DummyParent = newButton.gameObject;
                        m_selectedCollectionButton.SetAsCollectionButton(newButton.BoosterRef);
                    }
                    else
                    {
                        m_selectedCollectionButton = newButton;
                    }


                    m_selectedCollectionButton.Select();

                    if (m_selectedSlotButton != null)
                    {
                        ReleaseSelectedSlotButton(m_selectedSlotButton);
                    }
                }
            }
        }

        public void ReleaseSelectedCollectionButton(BoosterButton oldButton)
        {
            if (m_selectedCollectionButton == oldButton)
            {
                // Only copies are released. The copy pops out and is destroyed after 0.5 s, and a
                // tap within that time cancels the countdown and selects it again.
                if (m_selectedCollectionButton != null && oldButton.DummyParent != null)
                {
                    Debug.Log("Deselect dummy");
                    m_selectedCollectionButton.Deselect();
                    m_selectedCollectionButton.StartKillTimer(0.5f);
                    m_selectedCollectionButton = null;
                }
            }
        }

        public void OnPlayerSelectedToRemoveFromSlots(BoosterButton bb)
        {
            // Only a slot with a booster can reach this, since OnTap never selects an empty tile.
            // The booster returns to the collection when it is rebuilt.
            PlayerProfile.RemoveSelectedBoosterId(bb.BoosterRef.m_boosterId);
            bb.SetAsSlotButton(null);

            ReleaseSelectedSlotButton(bb);

            RefreshCollection();
        }


        public void OnPlayerSelectedToUseBoosterFromCollection()
        {
            // This needs a current collection copy. The original tile fades out along with the
            // rest of the collection, which the state change keeps from responding to taps.
            m_state = EState.selecting;
            m_instruction.SetActive(true);

            BoosterButton[] catalogue = m_catalogueContent.GetComponentsInChildren<BoosterButton>();

            foreach (BoosterButton bb in catalogue)
            {
                if (bb != m_selectedCollectionButton)
                {
                    bb.DeactivateIn(0.25f);
                }
            }


            BoosterButton[] slots = m_selectionGrid.GetComponentsInChildren<BoosterButton>();

            foreach (BoosterButton bb in slots)
            {
                // Each slot tile's button group is hidden while a slot is being chosen;
                // CancelSelection shows them again.
                bb.m_buttons.SetActive(false);
            }


            GameObject go = Instantiate(m_selectedCollectionButton.gameObject, m_exchange.transform, true);
            go.name = "ExchangeCollection";
            m_exchangeCollectionButton = go.GetComponent<BoosterButton>();
            m_exchangeCollectionButton.SetAsCollectionButton(m_selectedCollectionButton.BoosterRef);

            m_emc.m_case = ExchangeMoveCallback.ECase.PlayerSelectedFromCollection;
            m_emc.m_panel = this;
            // The copy is cloned at the current copy's world position and moved to the centre of
            // the exchange area in 0.25 s. Arriving there does nothing.
            m_moveExchangeCollectionButton.Start(go.transform.position, m_exchange.transform.position, 0.25f, go, m_emc);
            Destroy(m_selectedCollectionButton.gameObject);
            m_selectedCollectionButton = null;
        }

        public void OnPlayerSelectedSlotForBooster(BoosterButton selection)
        {
            m_selectedSlotButtonForExchange = selection;
            m_emc.m_case = ExchangeMoveCallback.ECase.PlayerSelectedSlot;
            m_emc.m_panel = this;
            // The shared move is restarted to take the exchange copy onto the chosen slot. The
            // case set above makes its finish call OnFinishExchange.
            m_moveExchangeCollectionButton.Start(m_exchangeCollectionButton.transform.position, selection.gameObject.transform.position, 0.25f, m_exchangeCollectionButton.gameObject, m_emc);

            GameObject go = Instantiate(selection.gameObject, m_exchange.transform, true);
            go.name = "DummySlotButton";
            m_exchangeSlotButton = go.GetComponent<BoosterButton>();
            m_exchangeSlotButton.DummyParent = selection.gameObject;
            m_exchangeSlotButton.SetAsCollectionButton(selection.BoosterRef);
            // The slot's current tile is copied and moved toward the exchange area over 0.5 s with
            // no callback. OnFinishExchange cancels this move and destroys the copy.
            m_moveExchangeSlotButton.Start(go.transform.position, m_exchange.transform.position, 0.5f, go, null);
        }

        public void OnFinishExchange() 
        {
            // The incoming id is added; the outgoing id is removed only if the slot held a
            // booster, so filling an empty slot only adds.
            PlayerProfile.AddSelectedBoosterId(m_exchangeCollectionButton.BoosterRef.m_boosterId);
            if (m_exchangeSlotButton.BoosterRef != null)
            {
                PlayerProfile.RemoveSelectedBoosterId(m_exchangeSlotButton.BoosterRef.m_boosterId);
            }

            m_instruction.SetActive(false);


            Destroy(m_exchangeSlotButton.gameObject);
            m_moveExchangeSlotButton.Cancel();

            m_selectedSlotButtonForExchange.SetAsSlotButton(m_exchangeCollectionButton.BoosterRef);

            Destroy(m_exchangeCollectionButton.gameObject);
            m_exchangeCollectionButton = null;

            // Rebuilding removes the incoming booster from the collection and brings back the
            // outgoing one.
            RefreshCollection();

            m_state = EState.browsing;
            
        }

        /// <summary>
        /// Drops the picked booster's copy and, as a finished exchange does, fills the collection
        /// again; the saved selection is unchanged.
        /// </summary>
        public void CancelSelection()
        {
            m_instruction.SetActive(false);

            // The move is cancelled before its object is destroyed.
            m_moveExchangeCollectionButton.Cancel();
            Destroy(m_exchangeCollectionButton.gameObject);
            m_exchangeCollectionButton = null;

            RefreshCollection();

            m_state = EState.browsing;

            // Shows again the slot buttons that OnPlayerSelectedToUseBoosterFromCollection hid.
            BoosterButton[] slots = m_selectionGrid.GetComponentsInChildren<BoosterButton>();

            foreach (BoosterButton bb in slots)
            {
                bb.m_buttons.SetActive(true);
            }
        }
    }
}
