/*
 * Records m_scenarioUID as a finished level in ProgressionManager, ignoring whether it was newly
 * added, then ends after a frame.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class MarkLevelAsFinishedStep : BaseStep
	{
		[SerializeField] string m_scenarioUID;

		public override IEnumerator Run()
		{
			MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(m_scenarioUID);
			yield return null;
		}
    }
}
