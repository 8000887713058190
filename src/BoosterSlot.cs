/*
 * Makes a drop target that links to at most one BoosterIcon, in one of two roles. A collection
 * slot is tied to one booster and shows its image greyed; a selection slot accepts any booster.
 * The setup methods set the lock logos and the unlock button. OnDrop sends the dragged icon to the
 * right slot, and the icon's Slot setter keeps both sides of the link and handles any
 * displacement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Balancity;

namespace Balancity
{
public class BoosterSlot : MonoBehaviour,
                           IDropHandler
{
    public enum EType
    {
        Collection,
        Selection,
    }
    /// <summary>
    /// Stays Selection until SetupForCollection runs.
    /// </summary>
    private EType m_type = EType.Selection;
    public EType Type
    {
        get
        {
            return m_type;
        }
    }

    /// <summary>
    /// This is only this side of the link. Setting Icon directly does not update the icon's own
    /// Slot.
    /// </summary>
    private BoosterIcon m_icon = null;
    
    private BoosterBase m_boosterBase = null;
    public BoosterBase BoosterBase
    {
        get
        {
            return m_boosterBase;
        }
    }

    [SerializeField]
    private GameObject m_slotLockLogo = null;
    [SerializeField]
    private GameObject m_boosterLockLogo = null;
    [SerializeField]
    private GameObject m_unlockButton = null;

    private StartScreen m_startScreen = null;

    /// <summary>
    /// A locked selection slot shows both the slot lock logo and the unlock button; the booster
    /// lock logo is always hidden here.
    /// </summary>
    public void SetupForSelection(StartScreen ss, bool isLocked)
    {
        m_startScreen = ss;
        m_type = EType.Selection;

        m_slotLockLogo.SetActive(isLocked);
        m_boosterLockLogo.SetActive(false);
        m_unlockButton.SetActive(isLocked);
    }

    /// <summary>
    /// Toggles the slot lock logo and the unlock button together and leaves the booster lock logo
    /// alone.
    /// </summary>
    public void DisplayUnlockButton(bool value)
    {
        m_slotLockLogo.SetActive(value);
        m_unlockButton.SetActive(value);
    }

    /// <summary>
    /// With a booster that has an icon, the slot shows that icon tinted grey and the booster lock
    /// logo follows isLocked. Without one, the slot lock logo is shown instead.
    /// </summary>
    public void SetupForCollection(StartScreen ss, BoosterBase bb, bool isLocked)
    {
        m_startScreen = ss;
        m_boosterBase = bb;
        m_type = EType.Collection;

        if (m_boosterBase != null && m_boosterBase.m_icon != null)
        {
            var image = GetComponent<Image>();
            image.sprite = m_boosterBase.m_icon;
            // The three-argument Color keeps alpha at 1, so only the brightness is halved.
            image.color = new Color(0.5F, 0.5F, 0.5F);

            if (isLocked)
            {
                m_boosterLockLogo.SetActive(true);
            }
            else
            {
                m_boosterLockLogo.SetActive(false); 
            }
        }
        else
        {
            m_slotLockLogo.SetActive(true);
            m_boosterLockLogo.SetActive(false);
        }
    }

    /// <summary>
    /// Runs before the dragged icon's OnEndDrag, while BoosterBeingDragged is still set; a drag
    /// the icon refused sets none and drops nothing.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("Drop something to ");

        if (BoosterIcon.BoosterBeingDragged == null)
        {
            return;
        }

        if (m_type == EType.Collection)
        {
            // Only the icon of this slot's own booster may rest here. Any other icon goes to its
            // own booster's collection slot, or keeps its slot if none is found.
            if (m_boosterBase != null && m_boosterBase == BoosterIcon.BoosterBeingDragged.BoosterBase)
            {
                Debug.Log("Same");
                BoosterIcon.BoosterBeingDragged.Slot = this;

            }
            else
            {
                Debug.Log("NOt the corresponding booster base");
                BoosterSlot slot = m_startScreen.FindCollectionSlotFor(BoosterIcon.BoosterBeingDragged.BoosterBase);
                if (slot != null)
                {
                    BoosterIcon.BoosterBeingDragged.Slot = slot;
                }
            }
        }
        else
        {
            // A selection slot takes any icon; if it is occupied, the icon's Slot setter moves the
            // previous one.
            BoosterIcon.BoosterBeingDragged.Slot = this;
        }
    }

    public BoosterIcon Icon
    {
        get
        {
            return m_icon;
        }

        set
        {
            // Assigning the same icon again changes and logs nothing.
            if (m_icon != value)
            {
                if (value != null)
                {
                    Debug.Log("Slot" + gameObject.name + " changed icon to: " + value.gameObject.name);
                }
                else
                {
                    Debug.Log("Slot" + gameObject.name + " set to null icon");
                }

                m_icon = value;
            }
        }
    }
}
}
