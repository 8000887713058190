/*
 * A protester target that, while RiotManager ticks it, starts fires near its own position at
 * random intervals. When destroyed it spawns a fallen protester and unregisters itself. Its fire
 * timer is saved as seconds remaining and rebased on Time.time when loaded.
 */
using UnityEngine;

namespace Balancity
{
	public class Riot : ChopperTarget {
		public GameObject m_fallenProtester;

		public Vector2 m_setFireTimeRange;

		public float m_setFireRadius = 3f;

		/** Random time in the future when the riot will set a new fire 
			*/
		private float m_timeToSetFire;

		/// <summary>
		/// Zero means no timer has been set yet; a value restored by Load is kept.
		/// </summary>
		protected void Start()
		{
			m_type = Type.Riot;
			// A riot loaded before its Start keeps the restored fire timer.
			if ( m_timeToSetFire == 0 )
				ScheduleSetFire();
		}
		protected override void OnTargetDestroyed()
		{
			base.OnTargetDestroyed();
			
			// Each destroyed riot adds one step to the repressor achievement.
			MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement( MonoSingleton<RiotManager>.Instance.m_repressorAchievement, 1 );
		}
		protected void OnDestroy()
		{
			// Each manager call is skipped while that manager's instance is null.
			if ( MonoSingleton<FallenCitizenManager>.Instance != null )
			{
				MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenAtPos( transform.position, Vector2.zero, m_fallenProtester );	
			}
			if ( MonoSingleton<RiotManager>.Instance != null )
			{

				MonoSingleton<RiotManager>.Instance.UnregisterRiot( this );	
			}
		}
		public void UpdateRiot()
		{
			// Called from RiotManager.FixedUpdate; once the time is due, one fire attempt is made
			// and the next one is scheduled.
			if ( m_timeToSetFire <= Time.time )
			{
				MonoSingleton<FireMgr>.Instance.StartFireAtPos( transform.position, m_setFireRadius );
				ScheduleSetFire();
			}
		}
		private void ScheduleSetFire()
		{
			// With a range of (5, 10) at Time.time 100, the next fire falls between 105 and 110.
			m_timeToSetFire = Time.time + Random.Range( m_setFireTimeRange.x, m_setFireTimeRange.y );
		}
		public void Save(Riot.SavingData riotData)
		{
			Vector3 pos = this.transform.position;
			riotData.m_posX = pos.x;
			riotData.m_posY = pos.y;
			// Save time to set fire relative to current time
			riotData.m_timeToSetFire = m_timeToSetFire - Time.time;
		}
		public void Load( Riot.SavingData riotData )
		{
			// A saved value of 4 loaded at Time.time 50 yields 54.
			m_timeToSetFire = Time.time + riotData.m_timeToSetFire;
		}

		[System.Serializable]
		public class SavingData
		{
			public float m_posX;
			public float m_posY;
			public float m_timeToSetFire;
		}
	}
}
