/*
 * A fire target burning on one block. Its spread and destroy deadlines are absolute Time.time
 * values. Save stores them as seconds remaining, and Load adds the current time back, so they
 * survive the clock restarting. Putting the fire out adds to the fire-fighter achievement. Its
 * destruction clears the block's fire reference and unregisters it from FireMgr.
 */
using UnityEngine;


namespace Balancity
{
	public class Fire : ChopperTarget
	{
		/// <summary>
		/// Kept out of Unity serialization; these values persist through SavingData instead.
		/// </summary>
		[System.NonSerialized]
		public float m_spreadTime;
		[System.NonSerialized]
		public float m_destroyTime;
		[System.NonSerialized]
		public BaseBlock m_blockInFire;
		[System.Serializable]
		public class SavingData
		{
			public float m_spreadTime;
			public float m_destroyTime;
			public int m_blockInFireId;
		}

		protected void Start()
		{
			m_type = Type.Fire;
		}


		override protected void OnTargetDestroyed()
		{
			base.OnTargetDestroyed();
			MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement(MonoSingleton<FireMgr>.Instance.m_fireFighterAchievement, 1);
		}

		protected void OnDestroy()
		{
			if(m_blockInFire != null)
			{
				// Clears the block's fire link, so the block no longer refers to this fire.
				m_blockInFire.SetInFire (null);
			}
			if(MonoSingleton<FireMgr>.Instance != null)
			{
				MonoSingleton<FireMgr>.Instance.UnregisterFire (this);

			}
		}

		public void Save(SavingData fireData)
		{
			// The block is stored by its BlockID; the reference to it is not saved.
			fireData.m_blockInFireId = m_blockInFire.BlockID;
			fireData.m_destroyTime = m_destroyTime - Time.time;
			fireData.m_spreadTime = m_spreadTime - Time.time;
		}
		
		public void Load(SavingData fireData)
		{
            // Rebuilds the absolute deadlines from the remaining seconds written by Save.
            m_destroyTime = fireData.m_destroyTime + Time.time;
            m_spreadTime = fireData.m_spreadTime + Time.time;
		}
	}
}
