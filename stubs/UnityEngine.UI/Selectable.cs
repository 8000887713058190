// Stand-in for the engine's UI controls (UnityEngine.UI.Selectable, SpriteState, Button): they keep their
// settings; a button's onClick runs its listeners when invoked.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sits straight on MonoBehaviour; Unity's Selectable sits on UIBehaviour.
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        private bool m_interactable = true;
        private SpriteState m_spriteState;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        public SpriteState spriteState
        {
            get { return m_spriteState; }
            set { m_spriteState = value; }
        }
    }

    public struct SpriteState
    {
        private Sprite m_highlightedSprite;
        private Sprite m_pressedSprite;
        private Sprite m_disabledSprite;

        public Sprite highlightedSprite
        {
            get { return m_highlightedSprite; }
            set { m_highlightedSprite = value; }
        }

        public Sprite pressedSprite
        {
            get { return m_pressedSprite; }
            set { m_pressedSprite = value; }
        }

        public Sprite disabledSprite
        {
            get { return m_disabledSprite; }
            set { m_disabledSprite = value; }
        }
    }

    /// <summary>
    /// Handles no pointer clicks, unlike Unity's Button, which invokes onClick on one.
    /// </summary>
    public class Button : Selectable
    {
        private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
