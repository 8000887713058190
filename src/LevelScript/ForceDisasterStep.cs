/*
 * Triggers one disaster of the chosen type through its manager, without checking LevelConfig's
 * enabled or frequency settings, then ends after a frame.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class ForceDisasterStep : BaseStep
	{
        private enum DisasterType
        {
            Fire, 
            Riot,
            Robbery,
            Earthquake
        }

        [SerializeField]
        private DisasterType m_type;

		public override IEnumerator Run()
		{
            switch (m_type)
            {
                case DisasterType.Fire:
                    MonoSingleton<FireMgr>.Instance.StartFire();
                    break;

                case DisasterType.Riot:
                    MonoSingleton<RiotManager>.Instance.SpawnNewRiot();
                    break;

                case DisasterType.Robbery:
                    MonoSingleton<RobberyManager>.Instance.SpawnNewRobbery();
                    break;

				case DisasterType.Earthquake:
					// Both settings are written before StartEarthquake so that this forced
					// earthquake starts with them: advisor text hidden and a wait time factor of
					// 0.2.
					MonoSingleton<EarthquakeManager>.Instance.m_hideAdvisorText = true;
					MonoSingleton<EarthquakeManager>.Instance.m_waitTimeOverrideFactor = 0.2f;
                    MonoSingleton<EarthquakeManager>.Instance.StartEarthquake();
                    break;
            }
			yield return null;
		}
    }
}
