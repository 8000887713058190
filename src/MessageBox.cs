/*
 * Holds a serialized message-box definition: a message term plus buttons, each with a click event
 * and a text term. OpenMessageBox instantiates a panel prefab through the menu manager, passes it
 * that definition and opens it, and CloseMessageBox closes the same panel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Balancity
{
	public class MessageBox : MonoBehaviour
	{
		[Serializable]
		public class Button
		{
			public UnityEngine.UI.Button.ButtonClickedEvent m_onClick;
			public string m_textTerm;
		}

		[Serializable]
		public class Definition
		{
			public string m_messageTerm;

			public Button[] m_buttons;

			[Tooltip("Index of the button which will be triggered if Back button is pressed, -1 defaults to none")]
			public int m_cancelButtonIdx = -1;
		}

		[SerializeField]
		Definition m_buttons;


		[SerializeField]
		GameObject m_panelPrefab;

		MessageBoxPanel m_panel;

		public MessageBoxPanel Panel
		{
			get
			{
				return m_panel;
			}
		}

		public void OpenMessageBox()
		{
			// If the prefab's panel is not a MessageBoxPanel, the cast gives null, nothing opens
			// and Panel returns null.
			m_panel = BaseMenuManager.Instance.InstantiatePanelPrefab(m_panelPrefab) as MessageBoxPanel;
			if (m_panel)
			{
				m_panel.UpdateInfo(m_buttons);
				BaseMenuManager.Instance.OpenPanel(m_panel);
			}
		}

		public void CloseMessageBox()
		{
			BaseMenuManager.Instance.ClosePanel(m_panel);
		}
	}
}
