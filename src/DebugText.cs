/*
 * Debug label spawned from the CheatsManager text prefab at a block's world pivot, parented under
 * CheatsManager and tinted with the given color. UpdateInfo moves it back onto the block's current
 * pivot and replaces its text, so callers refresh both on each call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
	public class DebugText : DebugInfo
	{
		Text m_text;
		BaseBlock m_parent;

		public DebugText()
		{

		}
        

		public static DebugText CreateInfo(BaseBlock parent, Color color)
		{
			GameObject go = GameObject.Instantiate(MonoSingleton<CheatsManager>.Instance.m_debugTextPrefab, parent.GetWorldPivot(), Quaternion.identity);
			go.transform.SetParent(MonoSingleton<CheatsManager>.Instance.transform);
			DebugText debugText = go.GetComponent<DebugText>();
			debugText.m_text = go.GetComponent<Text>();
			debugText.m_text.color = color;
			debugText.m_parent = parent;
			return debugText;
		}

		public void UpdateInfo(string textToShow)
		{
			transform.position = m_parent.GetWorldPivot();
			m_text.text = textToShow;
		}
	}
}
