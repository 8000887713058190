/*
 * Trigger-zone step. OnTriggerStay2D counts distinct settled blocks of the chosen type inside the
 * collider, and Run optionally sets up a manual-counter goal whose target is m_amount. Run then
 * waits until m_isTriggered is set. Counting does not depend on Run being active, but the goal is
 * updated only after Run has created the tracker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitForTrigger : BaseStep
	{
		private bool m_isTriggered;

		public BlockType m_blockType;

		[Header("Goal Build Tracker")]
		public GoalManualCounter m_goal;

		public bool m_reuseExistingGoal;

		public int m_amount = 1;

		public bool m_goalUpdateIt = true;

		public string m_overrideDescriptionString = string.Empty;

		private GoalManualCounter.GoalTrackerManualCounter m_manualTracker;

		/// <summary>
		/// Holds the instance IDs of counted objects. Entries are never removed, so a block that
		/// leaves and re-enters is counted once, and leaving the zone never lowers the count.
		/// </summary>
		private List<int> m_registeredBlocks = new List<int>();

		private void OnTriggerStay2D(Collider2D other)
		{
			BaseBlock baseBlock = other.gameObject.GetComponent<BaseBlock>();
			// BlockType.Null accepts any type. A block counts only when it is not moving and its x
			// scale has reached its desired scale.
			if (baseBlock != null && (m_blockType == BlockType.Null || m_blockType == baseBlock.GetBlockType()) && !baseBlock.IsMoving() && !(baseBlock.m_transform.localScale.x < baseBlock.m_desiredScale.x) && !m_registeredBlocks.Contains(other.gameObject.GetInstanceID()))
			{
				m_registeredBlocks.Add(other.gameObject.GetInstanceID());
				if (m_manualTracker != null && m_goalUpdateIt)
				{
					// The tracker receives the total distinct count, so the third block registered
					// reports 3.
					m_manualTracker.UpdateCount(m_registeredBlocks.Count);
				}
				// This is checked only when a block registers, so even an m_amount of 0 needs one
				// block inside the zone.
				if (m_registeredBlocks.Count >= m_amount)
				{
					m_isTriggered = true;
				}
			}
		}

		public override IEnumerator Run()
		{
			if (m_goal != null)
			{
				if (m_reuseExistingGoal)
				{
					m_manualTracker = (GoalsManager.Instance.GetOrStartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter);
				}
				else
				{
					m_manualTracker = (GoalsManager.Instance.StartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter);
				}
				if (m_manualTracker != null)
				{
					m_manualTracker.SetTargetCount(m_amount);
					if (!string.IsNullOrEmpty(m_overrideDescriptionString))
					{
						m_manualTracker.SetDescriptionLockKey(m_overrideDescriptionString);
					}
					HudGoalsContainer hudGoalsContainer = ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer;
					hudGoalsContainer.UpdateDescriptions();
				}
			}
			while (!m_isTriggered)
			{
				yield return null;
			}
		}
	}
}
