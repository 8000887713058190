/*
 * Polls each frame until MainLoop.MaxHeight reaches m_height.
 */
using System.Collections;

namespace Balancity.LevelScript
{
	public class WaitHeightStep : BaseStep
	{
		public int m_height;

		public override IEnumerator Run()
		{
			while (MonoSingleton<MainLoop>.Instance.MaxHeight < m_height)
			{
				yield return null;
			}
		}
	}
}
