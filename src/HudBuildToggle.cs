/*
 * Passes pointer enter and exit events on a build toggle button to the linked HudBuildButtons, and
 * does nothing if that link is unassigned.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Balancity;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

namespace Balancity {
  public class HudBuildToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public HudBuildButtons m_hudBuildButtons;

	public void OnPointerEnter (PointerEventData eventData) {
	  // Only a raycast that hits this object itself counts; hits on its children are ignored.
	  if (eventData.pointerCurrentRaycast.gameObject == gameObject) {
		if(m_hudBuildButtons != null) {
		  m_hudBuildButtons.OnPointerEnterBuildToggleButton();
		}
	  }
	}
	public void OnPointerExit (PointerEventData eventData) {
	  if (eventData.pointerEnter == gameObject) {
		if(m_hudBuildButtons != null) {
		  m_hudBuildButtons.OnPointerExitBuildToggleButton();
		}
	  }
	}
  }

}
