/*
 * StartGoal starts the configured goal. When m_checkUnique is set, it skips a goal that
 * GoalsManager reports as already in progress, and it does nothing when no goal is assigned.
 */
using UnityEngine;

namespace Balancity
{
	internal class UnlockGoal : MonoBehaviour
	{
		public GoalBase m_goalToUnlock;

		public float m_delay;

		public bool m_checkUnique;

		public void StartGoal()
		{
			Debug.Log("Running start goal");
			if (m_goalToUnlock != null)
			{
				if (m_checkUnique && GoalsManager.Instance.IsDoingGoal(m_goalToUnlock))
				{
					return;
				}
				Debug.Log("EXECUTE!");
				GoalsManager.Instance.StartGoal(m_goalToUnlock);
			}
		}
	}
}
