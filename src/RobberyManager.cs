/*
 * Spawns robberies at random times, stretched by the level's frequency factor. Each FixedUpdate
 * checks spawn conditions, may play a help cry and updates the HUD crime alert. A spawn places the
 * criminal on a random platform and puts a citizen near it. Until Init runs, the timestamp stays
 * zero and nothing spawns. Save and Load keep the timer as seconds remaining and respawn every
 * robbery from its stored positions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    public class RobberyManager : MonoSingleton<RobberyManager>
    {
		/// <summary>
		/// Seconds between help-cry rolls.
		/// </summary>
		public float m_helpMeSoundInterval = 1;

		/// <summary>
		/// Per-robbery cry chance per roll; multiplied by the robbery count.
		/// </summary>
		public float m_helpMeSoundChance = 0.3f;

		/** Range of time to create a new robbery
		 */
		[Tooltip("Range of time to create a new robbery")]
		public Vector2 m_robberyTimerRange;

		public GameObject m_criminalPrefab;

		public GameObject[] m_citizenPrefab;

		public AudioClip m_helpMeSound;
		public Vector2 m_helpMeSoundPitchRange;

		/// <summary>
		/// Upper bound on criminal-to-citizen distance; half of it also sets the citizen offset.
		/// </summary>
		public float m_maxCriminalToCitizenDistance = 1.5f;

		public int m_minPopulationForRobbery = 100;

		/** Time in Time.time to spawn next robbery
		 */ 
		private float m_nextRobberyTimeStamp;

		/// <summary>
		/// Robbery.OnDestroy removes entries through UnregisterRobbery.
		/// </summary>
		private List<Robbery> m_robberies;

		private float m_nextHelpMeCryTime;

		/// <summary>
		/// Only incremented on spawn; saved and restored.
		/// </summary>
		private int m_spawnedRobberiesCount;

		public int GetRobberiesCount()
		{
			return m_robberies.Count;
		}

		protected override void SingletonAwake ()
		{
			m_robberies = new List<Robbery>();
		}

		/** Schedules the next robbery
		 */
		void CalculateNextRobberyTime()
		{
			//! time in current frame, call only once
			float t = Time.time;
            //! robberies delay factor
            float robberyDelayFactor = 1/MonoSingleton<LevelConfig>.Instance.m_robberiesFrequencyFactor;

            //! apply dela to timer and save
            m_nextRobberyTimeStamp = t + Random.Range( m_robberyTimerRange.x, m_robberyTimerRange.y ) * robberyDelayFactor;

			//! just mark in log for debugging
			Debug.Log("Next robbery scheduled at: "+m_nextRobberyTimeStamp );
		}
		/// <summary>
		/// Schedules the first robbery; without this the zero timestamp blocks CheckNewRobbery.
		/// </summary>
		public void Init()
		{
			CalculateNextRobberyTime();
		}

        void FixedUpdate()
        {
			// Test for spawning new robbery
			CheckNewRobbery();

			CheckHelpMeCry();

			HudMenuManager menu = (HudMenuManager) BaseMenuManager.Instance;

			menu.DisplayCrimeAlert( m_robberies.Count > 0 );
        }
		/// <summary>
		/// Chance grows with count: 0.3 with 2 robberies gives 0.6, and with 4 it exceeds 1, so a
		/// cry plays on every roll.
		/// </summary>
		private void CheckHelpMeCry()
		{
			// If no robberies return
			if ( m_robberies.Count == 0 )
			{
				return;
			}
			// Not yet
			if ( m_nextHelpMeCryTime > Time.time )
			{
				return;
			}

			// Schedule next time
			m_nextHelpMeCryTime = Time.time + m_helpMeSoundInterval;
			
			// The more robberies the more chance to scream help me
			if ( Random.value > m_helpMeSoundChance * m_robberies.Count )
			{
				return;
			}
			
			// Play sound
			AudioSource aus = MonoSingleton<AudioManager>.Instance.PlayClip2d( m_helpMeSound, false );

			// Each cry gets its own random pitch within the range.
			aus.pitch = Random.Range( m_helpMeSoundPitchRange.x, m_helpMeSoundPitchRange.y );
		}

		/// <summary>
		/// Counts down a random index while walking the list; with 3 robberies and index 2, the
		/// third is chosen.
		/// </summary>
		public void LookAtARobbery()
		{
			// Count
			int c = m_robberies.Count;
			if ( c > 0 )
			{
				// Choose a random target to look at
				c = Random.Range( 0, c);
				foreach( Robbery f in m_robberies )
				{
					if ( c == 0 )
					{
						float z = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;

						MonoSingleton<CameraController>.Instance.LookAt( f.transform.position, z );
						break;
					}
					c--;
				}
			}
		}
		public void UnregisterRobbery( Robbery robbery )
		{
			m_robberies.Remove( robbery );
		}

		/// <summary>
		/// A due spawn stays pending through low population or disabled robberies. Rescheduling
		/// happens only after a successful placement, so a failed attempt retries on the next tick.
		/// </summary>
		private void CheckNewRobbery()
		{
			// Robberies must be scheduled
			if ( m_nextRobberyTimeStamp == 0 )
			{
				return;
			}
			if ( MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_minPopulationForRobbery )
			{
				// Not enough population
				return;
			}

			// Is next Robbery time yet?
			if ( m_nextRobberyTimeStamp > Time.time )
			{
				return;
			}
			// Is enabled
			if ( MonoSingleton<LevelConfig>.Instance.m_robberiesEnabled == false )
				return;

			SpawnNewRobbery();
		}
		public void SpawnNewRobbery()
        {

			Platform plat = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
			if ( plat == null )
			{
				Debug.LogError( "no platform to spawn robbery!" );
				return;
			}
			Vector2 posCrim;
			if ( plat.GetRandomPositionOverPlatform( out posCrim, true ) == false )
			{
				Debug.Log( "Could not find free random position over platform to spawn criminal" );
				return;
			}
			// Find citizen pos
			float d = m_maxCriminalToCitizenDistance * 0.5f;
			// Offset is diagonal, not random: with 1.5, d = 0.75 and the candidate sits about 1.06
			// away.
			Vector2 rndPosInRange = posCrim + new Vector2( d, d );
			Vector2 posCit;
			if ( plat.GetExactPositionOverPlatform( out posCit, rndPosInRange ) == false )
			{
				Debug.Log( "Could not find valid citizen pos close to criminal pos" );
				return;
			}
			// If distance too big return
			Vector2 diffVec = (posCit - posCrim);
			// Squared distances avoid a square root; 1.5 compares against 2.25.
			float diff = diffVec.sqrMagnitude;
			float maxDist = m_maxCriminalToCitizenDistance * m_maxCriminalToCitizenDistance;
			if ( diff > maxDist )
			{
				Debug.Log( "Could not find citizen pos close to criminal pos" );
				return;
			}

			// Schedule next robbery
			CalculateNextRobberyTime();
			
			Debug.Log( "Spawn new robbery!" );

			SpawnRobberyAtPlatform( plat, posCrim, posCit );

			// Track number of spawned robberies
			m_spawnedRobberiesCount++;

			// Count is 1 only right after the first robbery is added, so the advisor text appears
			// for that one.
			if ( m_robberies.Count == 1 && MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel )
			{
				MonoSingleton<Advisor>.Instance.ShowChopperEventText( ChopperTarget.Type.Robbery );		
			}
		}
		/// <summary>
		/// The citizen is a child of the criminal, so destroying the criminal's GameObject also
		/// removes the citizen. The citizen prefab is picked uniformly, since the integer
		/// Random.Range excludes Length.
		/// </summary>
		private Robbery SpawnRobberyAtPlatform( Platform plat, Vector3 criminalPos, Vector3 citizenPos )
		{
			// Spawn geometry
			GameObject go = GameObject.Instantiate( m_criminalPrefab, criminalPos, plat.transform.rotation );
			if ( go == null )
			{
				Debug.LogError( "Failed to instantiate criminal!" );
				return null;
			}
			// Child to parent platform
			go.transform.parent = plat.transform;
			
			
			// Spawn geometry
			GameObject goCitizen = GameObject.Instantiate( m_citizenPrefab[ Random.Range( 0, m_citizenPrefab.Length) ], citizenPos, plat.transform.rotation );
			if ( goCitizen == null )
			{
				Debug.LogError( "Failed to instantiate citizen!" );
				return null;
			}
			// Child to parent platform
			goCitizen.transform.parent = go.transform;

			// Get Robbery component
			Robbery m = go.GetComponent<Robbery>();
			m.m_citizen = goCitizen;

			m_robberies.Add( m );

			return m;	
		}
		/// <summary>
		/// Destroy is deferred, so the later UnregisterRobbery calls find a list already cleared,
		/// and Remove then does nothing.
		/// </summary>
		public void StopAllRobberies()
		{
			Debug.Log( "Stop all robberies!" );

			foreach( Robbery r in m_robberies )
			{
				GameObject.Destroy( r.gameObject );
			}
			m_robberies.Clear();
		}


		protected override void SingletonDestroy()
		{
			StopAllRobberies();
		}
        public RobberyManager.SavingData Save()
        {
            SavingData sd = new SavingData();

            // Stored as seconds remaining, because Time.time restarts after a reload.
            sd.m_nextRobberyTimeStamp = m_nextRobberyTimeStamp - Time.time;

            sd.m_spawnedRobberiesCount = m_spawnedRobberiesCount;

                
            sd.m_robberiesArray = new Robbery.SavingData[ m_robberies.Count ];
            int i = 0;
            foreach( Robbery r in m_robberies )
            {
                Robbery.SavingData rsd = new Robbery.SavingData();
                r.Save( rsd );
                sd.m_robberiesArray[i] = rsd;
                i++;
            }
            return sd;
        }
        public void Load( RobberyManager.SavingData fsd )
        {
            // Saved 12 loaded at Time.time 3 gives 15.
            m_nextRobberyTimeStamp = Time.time + fsd.m_nextRobberyTimeStamp;

			m_spawnedRobberiesCount = fsd.m_spawnedRobberiesCount;

            foreach( Robbery.SavingData p in fsd.m_robberiesArray )
            {
                Vector3 v = new Vector3( p.m_criminalPosX, p.m_criminalPosY );
                // The platform is found from the criminal's position; the citizen is then parented
                // under the criminal.
                Platform plat = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos( v );

                Vector3 v2 = new Vector3( p.m_citizenPosX, p.m_citizenPosY );

                // Spawn
                Robbery r = SpawnRobberyAtPlatform( plat, v, v2 );

                // End load
                r.Load( p );
            }
        }

		[System.Serializable]
		public class SavingData
		{
			public int m_spawnedRobberiesCount;
			public float m_nextRobberyTimeStamp;
			public Robbery.SavingData[] m_robberiesArray;
		}
    }
}
