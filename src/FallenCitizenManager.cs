/*
 * Tracks every live fallen citizen and spawns, announces and saves them. Spawning uses a given or
 * random prefab, caps the starting velocity of its Rigidbody2D and adds the citizen to m_citizens.
 * Each citizen removes itself through UnregisterFallenCitizen when destroyed. Every physics step
 * the manager sets the HUD alert while any citizen exists and may play a help cry. The cry's
 * chance grows with the count. Save captures each citizen's state and Load respawns them from it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	public class FallenCitizenManager : MonoSingleton<FallenCitizenManager>
	{

		public AudioClip					m_helpMeSound;
		
		/// <summary>
		/// Seconds between chances to play a help cry.
		/// </summary>
		public float						m_helpMeSoundInterval = 1;
		/// <summary>
		/// Chance per citizen per interval. With 0.3, one citizen cries 30% of the time, and four
		/// or more always cry.
		/// </summary>
		public float						m_helpMeSoundChance = 0.3f;
		/// <summary>
		/// The cry's pitch is picked between x and y.
		/// </summary>
		public Vector2						m_helpMeSoundPitchRange;
		
		public float						m_blockSpeedThresholdToSpawn = 6;
		public float						m_blockAngleThresholdToSpawn = 45;
		
		public GameObject[]					m_citizenPrefab;
		public Vector2						m_citizenTorqueRange;
		
		public Achievement					m_citizenSaviorAchievement;
	
		/// <summary>
		/// Live citizens; filled by SpawnCitizen and emptied by UnregisterFallenCitizen or
		/// RemoveAllFallenCitizens.
		/// </summary>
		private List<FallenCitizen>			m_citizens;
		/// <summary>
		/// Absolute Time.time before which no new cry is considered.
		/// </summary>
		private float						m_nextHelpMeCryTime;
		
		/////////////////////////////////////////////////////////////////////////////////////////
		[System.Serializable]
		public class SavingData
		{
			public FallenCitizen.SavingData[] m_citizensArray;
		}
		
		public int GetCitizensCount()
		{
			return m_citizens.Count;
		}
	
		/////////////////////////////////////////////////////////////////////////////////////////
		protected override void SingletonAwake()
		{
			m_citizens = new List<FallenCitizen>();
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void Init()
		{
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void FixedUpdate()
		{
			CheckHelpMeCry();
			// The menu singleton is cast to the HUD menu to reach the alert; the alert shows
			// exactly while citizens exist.
			HudMenuManager hudMenuManager = (HudMenuManager)(MonoSingleton<BaseMenuManager>.Instance);
			hudMenuManager.DisplayHealthAlert(m_citizens.Count>0);
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		private void CheckHelpMeCry()
		{
			if(m_citizens.Count == 0)
			{
				return;
			}
			if(m_nextHelpMeCryTime > Time.time)
			{
				return;
			}
			
			// The next interval is scheduled even when the roll below fails, so cries are tried at
			// most once per interval.
			m_nextHelpMeCryTime = Time.time + m_helpMeSoundInterval;
			
			// The threshold grows with the count. For example, 0.3 times 2 citizens gives 0.6, so
			// a roll above 0.6 skips the cry.
			if(Random.value > m_helpMeSoundChance * m_citizens.Count)
			{
				return;
			}
			
			AudioSource sound = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_helpMeSound, false);
			sound.pitch = Random.Range(m_helpMeSoundPitchRange.x, m_helpMeSoundPitchRange.y);
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void LookAtAFallenCitizen()
		{
			int n = m_citizens.Count;
			if(n > 0)
			{
				// Picks a random index, then walks the list down to it, since foreach gives no
				// direct indexing here.
				n = Random.Range(0, n);
				foreach(FallenCitizen fc in m_citizens)
				{
					if(n == 0)
					{
						float zoom = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;
						MonoSingleton<CameraController>.Instance.LookAt(fc.transform.position, zoom, 0f);
						return;
					}
					--n;
				}
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void SpawnCitizenAtPos(Vector3 pos, Vector2 initialVelocity, GameObject citizenPrefab = null)
		{
			/////////
			FallenCitizen fc = SpawnCitizen(pos, Quaternion.AngleAxis((Random.value > 0.5f ? 60 : -60), Vector3.forward), initialVelocity, citizenPrefab);
			if(fc == null)
			{
				return;
			}
			
			/////////
			if(m_citizens.Count == 1 && MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel)
			{
				// The advisor speaks only for the first citizen present, and only on free-build
				// levels.
				MonoSingleton<Advisor>.Instance.ShowChopperEventText(ChopperTarget.Type.FallenCitizen);
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		private FallenCitizen SpawnCitizen(Vector3 citizenPos, Quaternion citizenRotation, Vector2 initialVelocity, GameObject citizenPrefab = null)
		{
			/////////
			if(citizenPrefab == null)
			{
				// Random.Range with ints excludes the upper bound, so every prefab index can be
				// chosen.
				citizenPrefab = m_citizenPrefab[Random.Range(0, m_citizenPrefab.Length)];
			}

			GameObject citizenGo = Instantiate(citizenPrefab, citizenPos, citizenRotation);
			if(citizenGo == null)
			{
				Debug.LogError("Failed to instantiate citizen!");
				return null;
			}
			
			/////////
			Rigidbody2D rb2d = citizenGo.GetComponentInChildren<Rigidbody2D>();
			if(rb2d == null)
			{
				Debug.LogError("Missing RigidBody component in fallen citizen prefab!");
				return null;
			}
			// Caps the starting speed at 10 while keeping the direction. For example, (12,16),
			// length 20, becomes (6,8).
			if(initialVelocity.magnitude > 10)
			{
				initialVelocity.Normalize();
				initialVelocity *= 10;
			}
			rb2d.velocity = initialVelocity;
			
			FallenCitizen fc = citizenGo.GetComponentInChildren<FallenCitizen>();
			if(fc == null)
			{
				Debug.LogError("Missing FallenCitizen script in prefab!");
				return null;
			}
			
			// Only spawns that passed every check are tracked.
			m_citizens.Add(fc);
			
			return fc;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void SpawnCitizenOnRandomPlatform()
		{
			Platform p = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
			Vector2 pos;
			if(p.GetRandomPositionOverPlatform(out pos, false))
			{
				// Spawns 10 units above the chosen platform point so the citizen falls onto it.
				Vector3 onTopPos = new Vector3(pos.x, pos.y + 10, 0);
				// Random.onUnitSphere is a 3D vector; converting to Vector2 drops z, so the
				// horizontal speed is at most 3.
				SpawnCitizenAtPos(onTopPos, Random.onUnitSphere * 3, null);
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void RemoveAllFallenCitizens()
		{
			Debug.Log("Stop all fallen citizens!");
			foreach(FallenCitizen fc in m_citizens)
			{
				// Destroy is deferred, so the citizens' OnDestroy unregister calls do not change
				// the list during this loop.
				Destroy(fc.gameObject);
			}
			// Clearing here keeps the count at zero immediately, before the deferred destroys run.
			m_citizens.Clear();
			
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////////
		protected override void SingletonDestroy()
		{
			// Removes every tracked citizen when the manager goes away.
			RemoveAllFallenCitizens();
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void UnregisterFallenCitizen(FallenCitizen fallenCitizen)
		{
			m_citizens.Remove(fallenCitizen);
		}
	
		/////////////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////////
		public SavingData Save()
		{
			SavingData sd = new SavingData();
			// One entry per tracked citizen, in list order.
			sd.m_citizensArray = new FallenCitizen.SavingData[m_citizens.Count];
			
			int i = 0;
			foreach(FallenCitizen fc in m_citizens)
			{
				FallenCitizen.SavingData citizenSavingData = new FallenCitizen.SavingData();
				fc.Save(citizenSavingData);
				sd.m_citizensArray[i] = citizenSavingData;
				++i;
			}
			
			return sd;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void Load(SavingData fsd)
		{
			foreach(FallenCitizen.SavingData fallenCitizenSavingData in fsd.m_citizensArray)
			{
				/////////
				Vector3 citizenPos = new Vector3(fallenCitizenSavingData.m_posX, fallenCitizenSavingData.m_posY);
				// Only the z rotation is stored, so the citizen is restored as a 2D rotation.
				Quaternion citizenRotation = Quaternion.Euler(0, 0, fallenCitizenSavingData.m_rotZ);
				Vector3 citizenInitialVelocity = new Vector3(fallenCitizenSavingData.m_velX, fallenCitizenSavingData.m_velY);
				// No prefab is saved, so SpawnCitizen picks a random one; the velocity is capped
				// at 10 as on a normal spawn.
				FallenCitizen fc = SpawnCitizen(citizenPos, citizenRotation, citizenInitialVelocity);
				/////////
				fc.Load(fallenCitizenSavingData);
			}
		}


	}

}
