/*
 * A crime target paired with a citizen object. It removes itself from RobberyManager when
 * destroyed. Save records the 2D positions of both the criminal and the citizen so the manager can
 * respawn them.
 */
using UnityEngine;

namespace Balancity
{
	public class Robbery : ChopperTarget {
		
		/// <summary>
		/// Assigned by RobberyManager at spawn; excluded from Unity serialization.
		/// </summary>
		[System.NonSerialized]
		public GameObject 	m_citizen;

		protected void Start()
		{
			m_type = Type.Robbery;
		}
		protected void OnDestroy()
		{
			if ( MonoSingleton<RobberyManager>.Instance != null )
			{
				MonoSingleton<RobberyManager>.Instance.UnregisterRobbery( this );	
			}
		}
		public void Save(Robbery.SavingData robberyData)
		{
			Vector3 posCriminal = this.transform.position;
			Vector3 posCitizen = this.m_citizen.transform.position;
			robberyData.m_criminalPosX = posCriminal.x;
			robberyData.m_criminalPosY = posCriminal.y;
			robberyData.m_citizenPosX = posCitizen.x;
			robberyData.m_citizenPosY = posCitizen.y;
		}
		public void Load( Robbery.SavingData robberyData )
		{
		}

		[System.Serializable]
		public class SavingData
		{
			public float m_criminalPosX;
			public float m_criminalPosY;
			public float m_citizenPosX;
			public float m_citizenPosY;
		}
	}
}
