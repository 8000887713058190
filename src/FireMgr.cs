using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
	/// <summary>
	/// Singleton that starts random fires, spreads them to nearby blocks, burns blocks down and
	/// saves or restores the active fires.
	/// </summary>
	public class FireMgr : MonoSingleton<FireMgr>
	{
		[Header("Achievements")]
		public Achievement	m_fireFighterAchievement;
		public Achievement	m_neroAchievement;

		public float m_fireSpreadingRadius = 3f;
		public float m_fireStationSafeRadius = 7f;

		public AudioClip m_fireLoopSound;

		public GameObject m_fireVFX;

		/// <summary>
		/// Seconds between random fires as (min, max), divided by the level fire frequency factor.
		/// </summary>
		public Vector2 m_fireTimerRange;
		public Vector2 m_fireSpreadingTimerRange;

		public int	m_neroAchievementFires = 50;


		float m_nextFireTimeStamp;
		List<Fire>  m_fires;

		List<Fire> firesToSpread = new List<Fire>();

		AudioSource m_fireSFX;

		bool m_init;

		protected override void SingletonAwake ()
		{
			m_fires = new List<Fire>();
		}
		public int GetFireCount()
		{
			return m_fires.Count;
		}
		void CalculateNextFireTime()
		{
			Vector2 v = m_fireTimerRange;
			// A frequency factor of 2 halves the delay: a range of (10, 20) becomes 5 to 10
			// seconds after now.
			m_nextFireTimeStamp = Time.time + Random.Range( v.x, v.y ) * ( 1f / MonoSingleton<LevelConfig>.Instance.m_firesFrequencyFactor );
		}
		public void Init()
		{
			m_init = true;
			CalculateNextFireTime();
		}
		
		/// <summary>
		/// Does nothing until Init has scheduled the first fire.
		/// </summary>
		void FixedUpdate()
		{
			// If we haven't been started
			if ( m_init == false )
				return;

			// Current time
			float t = Time.time;

			// If another random fire can start...
			if ( m_nextFireTimeStamp <= t && MonoSingleton<LevelConfig>.Instance.m_firesEnabled )
			{
				// Reschedule before starting the fire so a failed StartFire still waits a full
				// interval.
				CalculateNextFireTime();

				StartFire();
			}
			// Loop fires
			foreach( Fire f in m_fires )
			{
				// Fix fires scale to null rotation and scale
				f.transform.rotation = Quaternion.identity;
				// Fires are parented to blocks, so the parent's rotation and scale are cancelled
				// every step.
				f.transform.localScale = Vector3.one;

				// Is time to spread 
				if ( f.m_spreadTime <= t )
				{
					// Randomize time to spread
					f.m_spreadTime = t + Random.Range( m_fireSpreadingTimerRange.x, m_fireSpreadingTimerRange.y );

					// Put in list to spread next frame
					firesToSpread.Add( f );
				}
				// Is time to destroy block
				if ( f.m_destroyTime <= t )
				{
					// The fire is not removed here; it has to unregister itself when its block
					// goes, or DestroyBlock runs again next step.
					f.m_blockInFire.DestroyBlock();
				}
			}
			// Loop fires that trigger spreading
			foreach( Fire f in firesToSpread )
			{
				// Start new fire in nearby random block
				StartFireAtPos( f.transform.position, m_fireSpreadingRadius );
			}
			// Spreading is collected first because StartFireAtPos adds to m_fires, which cannot
			// change while it is being enumerated.
			firesToSpread.Clear();

			if ( m_fires.Count == 0 )
			{
				StopFireSound();
			}else
			{
				StartFireSound();
			}
			// Checked every step while the count stays at or above the threshold, so unlocking has
			// to tolerate repeats.
			if ( m_fires.Count >= m_neroAchievementFires )
			{
				MonoSingleton<ProgressionManager>.Instance.UnlockAchievement( m_neroAchievement );
			}

			HudMenuManager menu = (HudMenuManager) BaseMenuManager.Instance;

			menu.DisplayFireAlert( m_fires.Count > 0 );
		}
		public void UnregisterFire( Fire fire )
		{
			m_fires.Remove( fire );
		}
		/// <summary>
		/// Points the camera at a random fire; nothing happens when there are none.
		/// </summary>
		public void LookAtAFire()
		{
			// Count
			int c = m_fires.Count;
			if ( c > 0 )
			{
				// Choose a random target to look at
				c = Random.Range( 0, c);
				// Walks the list counting down to the chosen index; for example c = 2 stops at the
				// third fire.
				foreach( Fire f in m_fires )
				{
					if ( c == 0 )
					{
						float z =MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;

						MonoSingleton<CameraController>.Instance.LookAt( f.transform.position, z );
						break;
					}
					c--;
				}
			}
		}
		public void StartFire()
		{
			Debug.Log( "Start Fire!" );

			// Find a block to start fire in
			BaseBlock b = MonoSingleton<MainLoop>.Instance.FindABlockForFire( new Vector3(), 0 );
			if ( b )
			{
				StartFireAtBlock( b );
			}
		}
		public void StartFireAtPos( Vector3 pos, float radius )
		{
			// Find a block to start fire in
			BaseBlock b = MonoSingleton<MainLoop>.Instance.FindABlockForFire( pos, radius );
			if ( b != null )
			{
				StartFireAtBlock( b );
			}
		}
		/// <summary>
		/// Returns null and registers nothing when the prefab cannot be spawned or has no Fire
		/// component.
		/// </summary>
		public Fire StartFireAtBlock( BaseBlock bb )
		{
			// Create fire object
			GameObject go = GameObject.Instantiate( m_fireVFX, bb.GetWorldPivot(), Quaternion.identity );
			if ( go == null )
			{
				Debug.LogError( "Could not instantiate fire obj!" );
				return null;
			}
			// Get fire component
			Fire fire = go.GetComponent<Fire>();
			if ( fire == null )
			{
				Debug.LogError( "Missing Fire component in spawned fire!" );
				return null;
			}
			// Set parameters
			fire.m_blockInFire = bb;
			go.transform.parent = bb.transform;
			// Each fire gets its own random spread delay, so fires started together do not spread
			// in lockstep.
			fire.m_spreadTime = Time.time + Random.Range( m_fireSpreadingTimerRange.x, m_fireSpreadingTimerRange.y );
			fire.m_destroyTime = Time.time + bb.m_fireBurnTime;
			bb.SetInFire( fire );

			// Register
			m_fires.Add( fire );

			// The advisor text is shown only when this is the first fire burning, on free build
			// levels.
			if ( m_fires.Count == 1 && MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel  )
			{
				MonoSingleton<Advisor>.Instance.ShowChopperEventText( ChopperTarget.Type.Fire );
			}
			return fire;
		}
		protected override void SingletonDestroy()
		{
			StopFireSound();
		}
		void StartFireSound()
		{
			// Check if we already started
			if ( m_fireSFX == null )
			{
				// Play through audio manager
				m_fireSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d( m_fireLoopSound, true );
			}
		}
		void StopFireSound()
		{
			// Check if is playing
			if ( m_fireSFX != null )
			{
				// Destroy game object (will autorecycle audio clip if plays 2d)
				Destroy( m_fireSFX.gameObject );
				m_fireSFX = null;
			}
			
		}
		/// <summary>
		/// The next fire time is stored relative to now, like the riot and robbery managers, so it
		/// survives a reload where Time.time restarts.
		/// </summary>
		public FireMgr.SavingData Save()
		{
			SavingData sd = new SavingData();

			sd.m_nextFireTimeStamp = m_nextFireTimeStamp - Time.time;

			sd.m_firesArray = new Fire.SavingData[ m_fires.Count ];
			int i = 0;
			foreach( Fire f in m_fires )
			{
				Fire.SavingData fsd = new Fire.SavingData();
				f.Save( fsd );
				sd.m_firesArray[i] = fsd;
				i++;
			}
			return sd;
		}
		public void Load( FireMgr.SavingData fsd )
		{
			m_nextFireTimeStamp = Time.time + fsd.m_nextFireTimeStamp;

			// Each fire is rebuilt through StartFireAtBlock and then overwritten by the saved
			// state, so a block id that no longer resolves makes the rebuild fail.
			foreach( Fire.SavingData f in fsd.m_firesArray )
			{
				BaseBlock bb = MonoSingleton<MainLoop>.Instance.GetBlockByID( f.m_blockInFireId );
				// Start fire in block 
				Fire fire = StartFireAtBlock( bb );

				// End load
				fire.Load( f );
			}
		}

		[System.Serializable]
		public class SavingData
		{
			public float m_nextFireTimeStamp;
			public Fire.SavingData[] m_firesArray;
		}
	}
}
