/*
 * Advances the main loop's milestone counter and extends the camera's vertical limit to the first
 * milestone's max height plus 5, so 30 becomes 35.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	internal class RaiseHeightStep : BaseStep
	{
		public override IEnumerator Run()
		{
			MonoSingleton<MainLoop>.Instance.m_currentMilestone++;
			Camera.main.GetComponent<CameraController>().ExtendVerticalLimit(
				        MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones [0].m_maxHeight + 5.0f);
			yield return null;
		}
	}
}
