/*
 * Polls each frame until MainLoop.MaxHeight is at least m_height and TotalPopulationReal is at
 * least m_population.
 */
using System.Collections;

namespace Balancity.LevelScript
{
	public class WaitHeightAndPopulationStep : BaseStep
	{
		public int m_height;

		public int m_population;

		public override IEnumerator Run()
		{
			while (MonoSingleton<MainLoop>.Instance.MaxHeight < m_height || MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_population)
			{
				yield return null;
			}
		}
	}
}
