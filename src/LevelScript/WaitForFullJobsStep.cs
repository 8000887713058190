/*
 * Polls every frame until MainLoop's AllResidencesHaveWork returns true.
 */
using System.Collections;

namespace Balancity.LevelScript
{
	public class WaitForFullJobsStep : BaseStep
	{
		public override IEnumerator Run()
		{
			while (!MonoSingleton<MainLoop>.Instance.AllResidencesHaveWork())
			{
				yield return null;
			}
		}
	}
}
