namespace Balancity
{
	/// <summary>
	/// A chopper's flight state as kept in a saved game. baseID is the BlockID of the station it
	/// belongs to.
	/// </summary>
	[System.Serializable]
	public struct ChopperSaveData
	{
		public int baseID;
		public V3Serializable position;
		public V3Serializable currentVel;
		public V3Serializable targetPos;
		public float currentPitch;
		public Chopper.State state;
		public float idleTimer;
		public float attackTimer;
	}
}
