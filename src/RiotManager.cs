using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Singleton that spawns riots according to approval level and city population, drives them and
    /// saves them.
    /// </summary>
    public class RiotManager : MonoSingleton<RiotManager>
    {
		public Achievement	m_repressorAchievement;

		[SerializeField]
		private AudioClip m_riotLoopSound;

		/** Range of time to create a new riot, will be modified by riot frequency factors
		 */
		[SerializeField, Tooltip("Range of time to create a new riot, will be modified by riot frequency factors")]
		private Vector2 m_riotTimerRange;

		[SerializeField]
		private GameObject m_protesterPrefab;

		[SerializeField]
		private GameObject m_protesterFallenPrefab;

		/// <summary>
		/// Below this population no riot spawns even when one is due.
		/// </summary>
		[SerializeField]
		private int m_minPopulationForRiots = 100;

		/** Time in Time.time to spawn next riot
		 */ 
		private float m_nextRiotTimeStamp;

		private List<Riot> m_riots;

		private AudioSource m_riotSFX;

		private int m_spawnedRiotsCount;

		private ApprovalRatingManager m_appRatingManager;

		public int GetProtesterCount()
		{
			return m_riots.Count;
		}

		protected override void SingletonAwake ()
		{
			m_riots = new List<Riot>();
		}
		
		void Start()
		{
			m_appRatingManager = MonoSingleton<ApprovalRatingManager>.Instance;
		}

		/** Schedules the next riot
		 */
		void CalculateNextRiotTime()
		{
			CalculateNextRiotTime( m_appRatingManager.GetLevel() );
		}
		/// <summary>
		/// The delay is the random range divided by the product of approval and level factors; for
		/// example factors 0.5 and 2 leave (20, 40) unchanged.
		/// </summary>
		void CalculateNextRiotTime( ApprovalRatingManager.ApprovalLevel approvalLevel )
		{
			//! time in current frame, call only once
			float t = Time.time;

            //! full riots frequency factor
			float riotsFreqFactor = approvalLevel.m_riotsFrequencyFactor * MonoSingleton<LevelConfig>.Instance.m_riotsFrequencyFactor;

			// riots disabled
			if (riotsFreqFactor == 0)
            {
				Debug.Log( "No next riot scheduled!" );
				// Zero marks riots as unscheduled; CheckNewRiot skips while it stays zero.
				m_nextRiotTimeStamp = 0;
				// A factor of zero also removes every riot already running.
				StopAllRiots();
				return;
			}

            //! riots delay factor
            float riotsDelayFactor = 1.0f / riotsFreqFactor;

            //! apply dela to timer and save
			m_nextRiotTimeStamp = t + Random.Range( m_riotTimerRange.x, m_riotTimerRange.y ) * riotsDelayFactor;

            //! just mark in log for debugging
            Debug.Log("Next riot scheduled at: " + m_nextRiotTimeStamp);
        }
		/// <summary>
		/// Has to run after Start, which caches the approval manager used for scheduling.
		/// </summary>
		public void Init()
		{
			CalculateNextRiotTime();
		}

        void FixedUpdate()
        {
			// Test for spawning new riot
			CheckNewRiot();

			// Update all current riots
			foreach ( Riot r in m_riots )
			{
				// A riot unregisters itself only when its object is destroyed, so the list is not
				// modified while this loop runs.
				r.UpdateRiot();
			}

			if ( m_riots.Count == 0 )
			{
				StopRiotSound();
			}else
			{
				StartRiotSound();
			}

			HudMenuManager menu = (HudMenuManager) BaseMenuManager.Instance;

			menu.DisplayRiotAlert( m_riots.Count > 0 );
        }
		public void LookAtARiot()
		{
			// Count
			int c = m_riots.Count;
			if ( c > 0 )
			{
				// Choose a random target to look at
				c = Random.Range( 0, c);
				foreach( Riot r in m_riots )
				{
					if ( c == 0 )
					{
						float z =MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;								

						MonoSingleton<CameraController>.Instance.LookAt( r.transform.position, z );
						break;
					}
					c--;
				}
			}
		}
		private void CheckNewRiot()
		{
			// Riots must be scheduled
			if ( m_nextRiotTimeStamp == 0 )
			{
				return;
			}
			// When a riot is due, it waits here until the population is large enough and then
			// spawns at once.
			if ( MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_minPopulationForRiots )
			{
				// Not enough population
				return;
			}

			// Is next riot time yet?
			if ( m_nextRiotTimeStamp > Time.time )
			{
				return;
			}

			// Is enabled
			if ( MonoSingleton<LevelConfig>.Instance.m_riotsEnabled == false )
				return;

			SpawnNewRiot();
		}

		/// <summary>
		/// When no platform position is found nothing is rescheduled, so a spawn is tried again
		/// next step.
		/// </summary>
		public void SpawnNewRiot()
        {
			Platform plat = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
			if ( plat == null )
			{
                Debug.LogError("no platform to spawn riot!");
                return;
			}

			// Randomize a position over platform
			Vector2 pos;
			if ( !plat.GetRandomPositionOverPlatform( out pos, true ))
			{
				Debug.Log( "Could not find random pos on platform for spawning riot" );
				return;
			}


			Debug.Log( "Spawn new riot!" );

			// Track for stats
			m_spawnedRiotsCount++;

			// Schedule next
			CalculateNextRiotTime();

			// Spawn riot
			SpawnRiotAtPlatform( plat, pos );

			// The advisor text is shown only for the first active riot, on free build levels.
			if ( m_riots.Count == 1 && MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel )
			{
				MonoSingleton<Advisor>.Instance.ShowChopperEventText( ChopperTarget.Type.Riot );		
			}
		}
		private Riot SpawnRiotAtPlatform( Platform plat, Vector3 pos )
		{
			// Spawn geometry
			GameObject go = GameObject.Instantiate( m_protesterPrefab, pos, plat.transform.rotation );
			if ( go == null )
			{
				Debug.LogError( "Failed to instantiate protester!" );
				return null;
			}

			// Get Riot component
			Riot m = go.GetComponent<Riot>();
			if ( m == null )
			{
				Debug.LogError( "Missing Riot component in protester!" );
				return null;
			}

			// Child to parent platform
			go.transform.parent = plat.transform;

			m_riots.Add( m );

			return m;
		}
		/// <summary>
		/// Destroy is deferred, so the list is cleared here instead of relying on the riots'
		/// OnDestroy.
		/// </summary>
		public void StopAllRiots()
		{
			Debug.Log( "Stop all riots!" );

			foreach( Riot r in m_riots )
			{
				GameObject.Destroy( r.gameObject );
			}
			m_riots.Clear();
		}

		public void UnregisterRiot( Riot riot )
		{
			m_riots.Remove( riot );
		}


		/// <summary>
		/// The schedule is rebuilt only when riots turn on or off; a change between two nonzero
		/// factors keeps the pending time.
		/// </summary>
		public void OnApprovalStateChanged( ApprovalRatingManager.ApprovalLevel oldLevel, ApprovalRatingManager.ApprovalLevel newLevel )
        {
			

			// In case riots was disabled before
			if ( oldLevel == null || oldLevel.m_riotsFrequencyFactor == 0 || newLevel.m_riotsFrequencyFactor == 0 )
			{
				
          CalculateNextRiotTime( newLevel );
      }
        }

        protected override void SingletonDestroy()
		{
			StopAllRiots();
			StopRiotSound();
		}
		void StartRiotSound()
		{
			// Check if we already started
			if ( m_riotSFX == null )
			{
				// Play through audio manager
				 m_riotSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d( m_riotLoopSound, true );
			}
		}
		void StopRiotSound()
		{
			// Check if is playing
			if ( m_riotSFX != null )
			{
				// Destroy game object (will autorecycle audio clip if plays 2d)
				Destroy( m_riotSFX.gameObject );
				m_riotSFX = null;
			}
			
		}
		public RiotManager.SavingData Save()
		{
			SavingData sd = new SavingData();

			// Stored as seconds remaining; a disabled schedule of zero is kept as zero.
			sd.m_nextRiotTimeStamp = m_nextRiotTimeStamp == 0 ? 0 : m_nextRiotTimeStamp - Time.time;

			sd.m_protestersArray = new Riot.SavingData[ m_riots.Count ];
			int i = 0;
			foreach( Riot r in m_riots )
			{
				Riot.SavingData rsd = new Riot.SavingData();
				r.Save( rsd );
				sd.m_protestersArray[i] = rsd;
				i++;
			}
			return sd;
		}
		public void Load( RiotManager.SavingData fsd )
		{
			m_nextRiotTimeStamp = fsd.m_nextRiotTimeStamp == 0 ? 0 : Time.time + fsd.m_nextRiotTimeStamp;

			foreach( Riot.SavingData p in fsd.m_protestersArray )
			{
				// Only x and y are saved, so protesters come back with z = 0.
				Vector3 v = new Vector3( p.m_posX, p.m_posY );
				Platform plat = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos( v );

				// Spawn
				Riot t = SpawnRiotAtPlatform( plat, v );

				// End load
				t.Load( p );
			}
		}

		[System.Serializable]
		public class SavingData
		{
			public float m_nextRiotTimeStamp;
			public Riot.SavingData[] m_protestersArray;
		}
    }
}
