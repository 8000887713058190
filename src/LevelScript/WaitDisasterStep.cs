/*
 * Waits until the selected disaster kind has cleared by polling its manager each frame. It returns
 * almost at once if nothing of that kind is active.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitDisasterStep : BaseStep
	{
		private enum DisasterType
		{
			Fire,
			Riot,
			Robbery,
			Earthquake,
			FallenCitizen
		}

		[SerializeField]
		private DisasterType m_type;

		public override IEnumerator Run()
		{
			switch (m_type)
			{
			case DisasterType.Fire:
				while (MonoSingleton<FireMgr>.Instance.GetFireCount() > 0)
				{
					yield return null;
				}
				break;
			case DisasterType.Riot:
				while (MonoSingleton<RiotManager>.Instance.GetProtesterCount() > 0)
				{
					yield return null;
				}
				break;
			case DisasterType.Robbery:
				while (MonoSingleton<RobberyManager>.Instance.GetRobberiesCount() > 0)
				{
					yield return null;
				}
				break;
			case DisasterType.Earthquake:
				while (MonoSingleton<EarthquakeManager>.Instance.IsEarthquakeActive())
				{
					yield return null;
				}
				break;
			case DisasterType.FallenCitizen:
				while (MonoSingleton<FallenCitizenManager>.Instance.GetCitizensCount() > 0)
				{
					yield return null;
				}
				break;
			}
			// This extra frame runs even when the disaster was already clear, so the step always
			// lasts at least one frame.
			yield return null;
		}
	}
}
