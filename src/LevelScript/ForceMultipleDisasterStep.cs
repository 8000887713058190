/*
 * Spawns a batch of disasters for every type in m_types within one frame, using a single count
 * drawn once and shared by all types.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class ForceMultipleDisasterStep : BaseStep
	{
		private enum DisasterType
		{
			Fire, 
			Riot,
			Robbery,
			FallenCitizen
		}

        [SerializeField]
        private DisasterType[] m_types;

        public int m_minAmount;
        public int m_maxAmount;

		public override IEnumerator Run()
		{
		    // Unity's integer Random.Range excludes the max: min 1 and max 3 draw 1 or 2, and
		    // equal values return that value.
		    int count = Random.Range(m_minAmount, m_maxAmount);

		    for (int i = 0; i < m_types.Length; i++)
		    {
		        for (int j = 0; j <= count; j++)
		        {
		            switch (m_types[i])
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

		                // This case places a citizen on a random platform through
		                // FallenCitizenManager instead of one of the disaster managers.
		                case DisasterType.FallenCitizen:
		                    MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenOnRandomPlatform();
		                    break;
		            }
		        }
		    }

		    yield return null;
		}
		}
 }
