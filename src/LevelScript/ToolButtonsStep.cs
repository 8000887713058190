/*
 * Level-script step that reconfigures the HUD build buttons in a single frame. It either returns
 * the buttons to automatic mode, or turns automatic mode off and applies an enable or disable
 * pattern built from the serialized block list. Highlighting is optional, and the destroy tool can
 * also be enabled at the end.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class ToolButtonsStep : BaseStep
	{
		private enum ActionType
		{
			DefaultButtonState,
			AllDisabledExceptList,
			AllEnabledExceptList,
			EnableList,
			DisableList
		}

		[SerializeField]
		private ActionType m_toolButtonsAction;

		[SerializeField]
		private BlockType[] m_toolButtons;

		[SerializeField]
		private bool m_highlightButtons;

		[SerializeField]
		private bool m_enableDestroyButton;

		public override IEnumerator Run()
		{
			switch (m_toolButtonsAction)
			{
			case ActionType.DefaultButtonState:
				HudBuildButtons.Instance.SetButtonsAutoMode(true);
				break;
			case ActionType.EnableList:
			case ActionType.DisableList:
			{
				HudBuildButtons.Instance.SetButtonsAutoMode(false);
				bool enable = m_toolButtonsAction == ActionType.EnableList;
				// Highlighting applies only when enabling, so a DisableList never highlights its
				// buttons.
				bool highlight = enable && m_highlightButtons;
				foreach (BlockType type in m_toolButtons)
				{
					HudBuildButtons.Instance.EnableBlockButton(type, enable, highlight);
				}
				break;
			}
			case ActionType.AllDisabledExceptList:
			case ActionType.AllEnabledExceptList:
			{
				HudBuildButtons.Instance.SetButtonsAutoMode(false);
				bool enableAll = m_toolButtonsAction == ActionType.AllEnabledExceptList;
				// Every button is set first, and the listed buttons are then set to the opposite
				// state. For example, AllDisabledExceptList with [X] disables all buttons, then
				// enables X and highlights it if m_highlightButtons is set. Swapping these two
				// steps would undo the exceptions.
				HudBuildButtons.Instance.EnableAllButtons(enableAll, enableAll && m_highlightButtons);
				bool highlightExceptions = !enableAll && m_highlightButtons;
				foreach (BlockType blockType in m_toolButtons)
				{
					HudBuildButtons.Instance.EnableBlockButton(blockType, !enableAll, highlightExceptions);
				}
				break;
			}
			}
			if (m_enableDestroyButton)
			{
				// This runs after the switch, so it overrides whatever state the switch left on
				// this button.
				HudBuildButtons.Instance.GetToolButton(HudBuildButtons.ToolMode.DestroyBlock, BlockType.Basic).SetEnabled(true, false);
			}
			yield return null;
		}
	}
}
