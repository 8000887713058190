/*
 * Ends the assigned goal through GoalsManager as a manual finish; with no goal assigned it does
 * nothing and yields once.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	internal class FinishManualGoal : BaseStep {
		public GoalBase m_goalToFinish;

		public override IEnumerator Run()
		{
			if (m_goalToFinish != null) {
				Debug.Log ("FINISH THE GOAL");
				GoalsManager.Instance.ManuallyEndGoal(m_goalToFinish);
			}
			yield return null;
		}
	}
}
