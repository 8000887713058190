/*
 * Waits until the count of one block type at one level grows by m_blocksCount from its value at
 * start. It can optionally start a manual-counter goal, or reuse an existing one, and feeds that
 * goal the progress each frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitBlockStep : BaseStep
	{
		public BlockType m_waitForBlockType;

		public int m_waitForBlockLevel;

		public int m_blocksCount;

		[Header("Goal Tracker")]
		public GoalManualCounter m_goal;

		public bool m_reuseExistingGoal;

		public bool m_goalUpdateIt = true;

		public string m_overrideDescriptionString = string.Empty;

		public int m_goalOverrideTarget = -1;

		private GoalManualCounter.GoalTrackerManualCounter m_manualTracker;

		public override IEnumerator Run()
		{
			int blockCountAtStart = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);
			int blockCountTarget = blockCountAtStart + m_blocksCount;
			if (m_goal != null)
			{
				if (m_reuseExistingGoal)
				{
					// The result is cast with `as`. A goal whose tracker is not a manual counter
					// leaves m_manualTracker null, so the step still waits but never updates a
					// goal.
					m_manualTracker = GoalsManager.Instance.GetOrStartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
				}
				else
				{
					m_manualTracker = GoalsManager.Instance.StartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
				}
				if (m_manualTracker != null)
				{
					Debug.Log("Manual tracker got!");
					// A negative override, such as the default -1, means the goal target is
					// m_blocksCount. With m_blocksCount 3 the target is 3, and with an override of
					// 5 the target is 5.
					m_manualTracker.SetTargetCount((m_goalOverrideTarget < 0) ? m_blocksCount : m_goalOverrideTarget);
					if (!string.IsNullOrEmpty(m_overrideDescriptionString))
					{
						m_manualTracker.SetDescriptionLockKey(m_overrideDescriptionString);
					}
					HudGoalsContainer hudGoalsContainer = ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer;
					hudGoalsContainer.UpdateDescriptions();
				}
			}
			// The check happens before the first yield, so a target that is already met, for
			// example when m_blocksCount is 0 or less, ends the step at once.
			int blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);
			while (blockCount < blockCountTarget)
			{
				yield return null;
				blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);
				if (m_manualTracker != null && m_goalUpdateIt)
				{
					Debug.Log("UPDATE TRACKER:" + System.Math.Max(0, blockCount - blockCountAtStart));
					// Progress is the growth since the start, clamped at 0 so that demolishing
					// blocks below the starting count shows 0. For example, a start of 4 and a
					// current count of 6 reports 2.
					m_manualTracker.UpdateCount(System.Math.Max(0, blockCount - blockCountAtStart));
				}
			}
		}
	}
}
