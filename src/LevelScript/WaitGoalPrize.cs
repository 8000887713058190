/*
 * Waits while goals with prizes are pending. If enabled, the advisor is cycled: it is shown after
 * m_timeToShowAdvisor seconds, hidden after m_timeToHideAdvisor seconds, and the cycle repeats.
 * Afterwards the step hides the advisor and waits m_afterWaitTime.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitGoalPrize : BaseStep
	{
		[Header("Advisor")]
		[SerializeField]
		private bool m_useAdvisor;

		[SerializeField]
		private Sprite m_image;

		[SerializeField]
		private string m_advisorText;

		[SerializeField]
		private Advisor.WaitMode m_waitMode;

		[Header("After getting prize")]
		[SerializeField]
		private float m_afterWaitTime = 1f;

		[SerializeField]
		private float m_timeToShowAdvisor = 6f;

		[SerializeField]
		private float m_timeToHideAdvisor = 3f;

		public override IEnumerator Run()
		{
			// Unscaled time keeps the advisor timing running even when Time.timeScale is 0.
			float time = Time.unscaledTime;
			bool showingAdvisor = false;
			while (GoalsManager.Instance.GoalsPendingWithPrizes())
			{
				if (m_useAdvisor)
				{
					if (!showingAdvisor && Time.unscaledTime > time + m_timeToShowAdvisor)
					{
						MonoSingleton<Advisor>.Instance.ShowLevelScriptText(m_advisorText, m_image, m_waitMode, m_timeToHideAdvisor, null);
						showingAdvisor = true;
						// The timer restarts at each toggle. With the defaults of 6 and 3, the
						// advisor appears at 6s, hides at 9s and reappears at 15s.
						time = Time.unscaledTime;
					}
					else if (showingAdvisor && Time.unscaledTime > time + m_timeToHideAdvisor)
					{
						MonoSingleton<Advisor>.Instance.HideAdvisor();
						time = Time.unscaledTime;
						showingAdvisor = false;
					}
				}
				yield return null;
			}
			// HideAdvisor is called even when the advisor was never shown.
			MonoSingleton<Advisor>.Instance.HideAdvisor();
			// Unlike the loop above, WaitForSeconds uses scaled time.
			yield return new WaitForSeconds(m_afterWaitTime);
		}
	}
}
