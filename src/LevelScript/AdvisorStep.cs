/*
 * Shows each advisor text in turn with the same image and wait mode, and waits until the advisor
 * calls OnAdvisorTextDismissed before showing the next. After the last text, the advisor is hidden
 * if m_hideAdvisor is set; ToString supplies the level script's run log line.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class AdvisorStep : BaseStep
	{
		[SerializeField]
		string[] m_advisorTexts;
		[SerializeField]
		Advisor.WaitMode m_waitMode;
		[SerializeField]
		float m_customWaitTime;
		private bool m_advisorTextDismissed = false;

		[SerializeField]
		Sprite m_image;

		[SerializeField] bool m_hideAdvisor = true;
		public override IEnumerator Run()
		{
			foreach (string text in m_advisorTexts)
			{
				MonoSingleton<Advisor>.Instance.ShowLevelScriptText(text, m_image, m_waitMode, m_customWaitTime, OnAdvisorTextDismissed);

				m_advisorTextDismissed = false;
				while (m_advisorTextDismissed == false)
				{
					yield return null;
				}
			}
			if (m_hideAdvisor)
				MonoSingleton<Advisor>.Instance.HideAdvisor();
		}

		public void OnAdvisorTextDismissed()
		{
			m_advisorTextDismissed = true;
		}

		public override string ToString()
		{
			return string.Format("[Advisor] {0} texts", m_advisorTexts.Length);
		}
    }
}
