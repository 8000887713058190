using UnityEngine;

namespace Balancity
{
	// A road block that is like normal residential but has cars instead of people
	public class Highway: BaseBlock
	{
		[Header("Highway")]
		// Possible car prefabs to pick from and instantiate
		public GameObject[] m_carPrefabs;

		// Speed of the cars in the highway
		public float m_carSpeed = 3;

		// How many car objets does the highway contain (instantiated)
		public int m_carCount = 2;

		// Waypoints which the cars will follow. Should be in positions higher than the 0,0 of this block
		public Vector2[] m_movementWaypoints;

		GameObject[] m_cars;

		// Get the block type of a highway
		public override BlockType GetBlockType() 
		{
			return BlockType.Highway;
		}
		
		protected void Start() 
		{
			// Dummy blocks return before base.Start, so they spawn no cars and register nothing.
			if (m_isDummy) 
			{
				return;
			}
			
			base.Start ();

			m_cars = new GameObject[m_carCount];

			for(int i = 0; i < m_carCount; ++i)
			{
				GameObject carPrefab = m_carPrefabs[Random.Range(0, m_carPrefabs.Length)];
				m_cars[i] = Instantiate(carPrefab, transform.position, transform.rotation);

				// Speed varies by ±20%, so a base of 3 gives 2.4 to 3.6. Start positions 0, 0.3,
				// 0.6… spread the cars along the first segment, and they stop when the road tilts
				// past 45 degrees.
				MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(m_cars[i], m_carSpeed * Random.Range(0.8f, 1.2f), m_movementWaypoints, transform, 0.3f * i, 45);
			}
		}
		
		protected void OnDestroy()
		{
			if (m_isDummy) 
			{
				return;
			}

			foreach(GameObject carInstance in m_cars)
			{
				// Cars are unregistered only while the manager instance still exists, then
				// destroyed together with this highway.
				if(carInstance != null && MonoSingleton<GroundTransportationManager>.Instance != null)
				{
					MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle(carInstance);
					Destroy(carInstance);
				}
			}

			base.OnDestroy ();
		}
	}
}
