/*
 * Runs one draggable booster icon on the start screen, which either rests on a BoosterSlot or
 * tweens to a target. Setup binds it to a screen, a slot and a booster. Update then pins the icon
 * to its slot while Idle, or animates it after MoveTo. A drag is accepted only while the screen is
 * in OpenCollection, and the accepted icon is published through the static BoosterBeingDragged. A
 * slot's OnDrop reads that property and assigns itself through the Slot setter, which also moves
 * any icon it displaces. Clicking or dragging switches to the booster's selected sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Balancity;

namespace Balancity
{
public class BoosterIcon : MonoBehaviour,
                           IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    enum EState
    {
        Idle,
        Dragging,
        Exchanging,
        Moving,
    }

    /// <summary>
    /// Set only by an accepted OnBeginDrag and cleared in OnEndDrag, so at most one icon counts as
    /// dragged at a time.
    /// </summary>
    private static BoosterIcon s_boosterBeingDragged = null;
    public static BoosterIcon BoosterBeingDragged
    {
        get
        {
            return s_boosterBeingDragged;
        }
    }

    private Vector3 m_dragStartPosition;

    private BoosterSlot m_currentSlot = null;
    private EState m_state = EState.Idle;

    private BoosterBase m_boosterBase = null;
    private StartScreen m_startScreen = null;

    // Configuration
    private Vector3 m_moveStartPos;
    private Vector3 m_moveTargetPos;

    Vector3 m_moveStartScale;
    Vector3 m_moveTargetScale;

    float m_moveStartOpacity;
    float m_moveEndOpacity;

    float m_moveDelayTime;

    CurveInterpolator m_moveInterpolator = new CurveInterpolator();


    private EState State
    {
        get
        {
            return m_state;
        }

        set
        {
            m_state = value;
        }
    }

    /// <summary>
    /// Records the current position, scale and image alpha as start values. After waiting delay
    /// seconds, Update blends each one toward its target by the interpolator's Value over t.
    /// Entering Moving stops Update from snapping the icon back to its slot.
    /// </summary>
    public void MoveTo( Vector3 pos, float scale, float opacity, float delay, float t )
    {
        m_moveStartPos = transform.position;
        m_moveTargetPos = pos;

        m_moveInterpolator.Set(0.0f, 1.0f, t, null);

        m_moveStartScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        m_moveTargetScale = new Vector3(scale, scale, scale);

        var image = GetComponent<Image>();
        m_moveStartOpacity = image.color.a;
        m_moveEndOpacity = opacity;

        m_moveDelayTime = delay;

        State = EState.Moving;

        SetAsSelected(false);
    }

    public BoosterBase BoosterBase
    {
        get
        {
            return m_boosterBase;
        }
    }

    /// <summary>
    /// Clearing m_currentSlot first makes the Slot setter treat the slot as new and register this
    /// icon with it. It also skips the old-slot branch, so no slot is emptied and no icon is
    /// displaced.
    /// </summary>
    public void Setup(StartScreen ss, BoosterSlot slot, BoosterBase bb)
    {
        m_boosterBase = bb;
        m_startScreen = ss;
        m_currentSlot = null;

        State = EState.Idle;

        Slot = slot;

        transform.position = slot.transform.position;

        var image = GetComponent<Image>();
        if (image && m_boosterBase.m_icon != null)
        {
            image.sprite = m_boosterBase.m_icon;
        }
    }

    public BoosterSlot Slot
    {
        get
        {
            return m_currentSlot;
        }

        // A move from slot A to an occupied slot B empties A, detaches B's icon and gives B this
        // icon. If A is a collection slot, the displaced icon goes to its own booster's collection
        // slot; otherwise it takes A, so two selection icons swap. Setting null only unlinks the
        // icon.
        set
        {
            if (value != m_currentSlot)
            {
                Debug.Log("Icon " + gameObject.name + " Changed to slot:" + value);

                if (m_currentSlot != null)
                {
                    m_currentSlot.Icon = null;

                    if (value != null && value.Icon != null)
                    {
                        BoosterIcon otherIcon = value.Icon;

                        // Detaching empties B and leaves the other icon with no slot, so its next
                        // assignment skips the old-slot branch and cannot start a second
                        // displacement.
                        otherIcon.Slot = null;


                        if (m_currentSlot.Type == BoosterSlot.EType.Collection)
                        {
                            otherIcon.Slot = m_startScreen.FindCollectionSlotFor(otherIcon.BoosterBase);
                        }
                        else
                        {
                            otherIcon.Slot = m_currentSlot;
                        }
                    }
                }

                if (value != null)
                {
                    value.Icon = this;
                }

                m_currentSlot = value;
            }
        }
    }

    /// <summary>
    /// Outside OpenCollection nothing is recorded, and OnDrag and OnEndDrag then return at once.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_startScreen.State == StartScreen.EState.OpenCollection)
        {
            Debug.Log("Start moving" + gameObject.name);

            s_boosterBeingDragged = this;
            m_dragStartPosition = transform.position;

            State = EState.Dragging;

            // With raycasts off for the icons' canvas group, the pointer reaches the slot
            // underneath, which is what lets that slot receive OnDrop.
            transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
            transform.SetAsLastSibling();

            SetAsSelected(true);
            StartScreen.SelectedObject = null;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // A drag that OnBeginDrag refused leaves the icon where it is.
        if (s_boosterBeingDragged != this)
        {
            return;
        }

        // Follows touch 0 from GameInput instead of the event's pointer position.
        var touchState = MonoSingleton<GameInput>.Instance.GetTouchState(0);
        transform.position = touchState.UIPos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("End moving" + gameObject.name);

        if (s_boosterBeingDragged == this)
        {
            s_boosterBeingDragged = null;
        }
        else
        {
            return;
        }

        // The icon jumps back to its start position. If a slot's OnDrop changed Slot just before,
        // the Idle branch of Update moves it to the new slot on the next frame.
        transform.position = m_dragStartPosition;
        State = EState.Idle;

        transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = true;
        SetAsSelected(false);
    }

    void Update()
    {
        if (State == EState.Idle)
        {
            // Idle requires a slot; the icon follows it every frame.
            transform.position = m_currentSlot.transform.position;
        }
        else if (State == EState.Moving)
        {
            if (m_moveInterpolator.Valid == true)
            {
                if (m_moveDelayTime > 0)
                {
                    // The delay counts down in unscaled time, so the move also plays while the
                    // game's time scale is zero.
                    m_moveDelayTime -= Time.unscaledDeltaTime;
                }
                else
                {
                    m_moveInterpolator.Update(Time.unscaledDeltaTime);

                    // Example: start x 0, target x 100 and Value 0.25 give x 25. Scale and alpha
                    // blend the same way.
                    transform.position = m_moveStartPos + (m_moveInterpolator.Value * (m_moveTargetPos - m_moveStartPos));
                    transform.localScale = m_moveStartScale + (m_moveInterpolator.Value * (m_moveTargetScale - m_moveStartScale));

                    var image = GetComponent<Image>();
                    var newCol = image.color;
                    newCol.a = m_moveStartOpacity + (m_moveInterpolator.Value * (m_moveEndOpacity - m_moveStartOpacity));

                    image.color = newCol;
                }
            }
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Marks this object as the screen's selection; UnSelect only restores the normal sprite.
        StartScreen.SelectedObject = gameObject;

        SetAsSelected(true);
    }

    public void UnSelect()
    {
        SetAsSelected(false);
    }

    /// <summary>
    /// Shows the selected sprite for true and the normal sprite for false. A missing sprite or
    /// booster leaves the image unchanged.
    /// </summary>
    private void SetAsSelected(bool value)
    {
        if (m_boosterBase != null)
        {
            var image = GetComponent<Image>();
            if (image)
            {
                if (value == true)
                {
                    if (m_boosterBase.m_selectedIcon != null)
                    {
                        image.sprite = m_boosterBase.m_selectedIcon;
                    }
                }
                else
                {
                    if (m_boosterBase.m_icon != null)
                    {
                        image.sprite = m_boosterBase.m_icon;
                    }
                }
            }
        }
    }
}
}
