/*
 * Keeps the player's saved progress in one in-memory record, meaning credits, finished levels,
 * achievements, powerups, goals, boosters and counters, and writes it to a local binary file and
 * to a Google Play Games saved game. Gameplay code changes the record through public methods, and
 * those methods call MarkAsChanged or SaveAtFrameEnd. That raises flags which LateUpdate polls to
 * write the local file and, throttled, to start a cloud sync. The cloud sync is a callback chain:
 * open, read, merge the cloud copy into memory with MergeWith, then commit the merged record back.
 * Both files hold a VersionData record followed by the ProgressionData record, written with
 * BinaryFormatter. Powerups granted for the current session are kept in a separate dictionary that
 * is never saved.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using System.Linq;

namespace Balancity
{
    /// <summary>
    /// Scene-independent progression store: SingletonAwake detaches it and marks it
    /// DontDestroyOnLoad, so one instance and its m_data live for the whole run.
    /// </summary>
    public class ProgressionManager : MonoSingleton<ProgressionManager>
    {
        /// <summary>
        /// Outcome of LoadFromLocalStorage; SingletonAwake only reacts to ErrorFileNotFound, by
        /// seeding new-player credits.
        /// </summary>
        public enum LoadLocalStorageResult
        {
            Ok,
            ErrorFileNotFound,
            ErrorLoadingData,
            ErrorCheckingFile,
        }

		[SerializeField]
		private GlobalConfig m_globalConfig;

		// DONT FORGET TO CHECK DEPENDENCIES BEFORE DOUBLE CHECK THIS!!!!!!!!!!!!!!!!!
	    private static int s_mayorVersion = 10;
	    private static int s_minorVersion = 0;
	    
	    // This is the version of the game that introduces the option to claim initial credits
	    private static int s_initialCreditsPatchVersion = 9;
	    
	    // When increased to a new version older store will force to delete all objects
	    private static int s_minSupportedMajorVersion = 9;

        /// <summary>
        /// Starting credits given to saves of major version 9 or lower. For example, a version-9
        /// file loads with startFreeCredits = 250, while a version-10 file keeps its stored value.
        /// </summary>
        public static int OLD_STARTERCREDITS = 250;
		/// <summary>
		/// Seconds of unscaled time between local writes for changes that only go through
		/// MarkAsChanged; SaveAtFrameEnd bypasses this wait.
		/// </summary>
		public const float m_savePeriodTime = 10;
		/// <summary>
		/// Minimum unscaled seconds after the last cloud sync attempt before LateUpdate starts
		/// another.
		/// </summary>
		public const float m_cloudSavePeriodTime = 20;
		/// <summary>
		/// Default unlocked build slot count that ProgressionData.Reset assigns to
		/// unlockedBuildSlots.
		/// </summary>
		public const int m_startUnlockedBoosterSlots = 3;
		public const string FTUESceneName = "FreeBuild";
		public const string FTUELevelUID = "T01";
		public const string OldFTUELevelUID = "0010_FTUE"; // Used for old saves players
		/// <summary>
		/// Set when m_data differs from the local file; cleared only by SaveToLocalStorage and by a
		/// successful local load.
		/// </summary>
		private bool m_changed = false;
		/// <summary>
		/// Unscaled time at or after which LateUpdate may write a pending change to the local file.
		/// </summary>
		private float m_timeForNextSave = 0;
		/// <summary>
		/// The single record holding all persisted progress; it is a struct field, so its methods
		/// mutate it in place.
		/// </summary>
		private ProgressionData m_data;
		/// <summary>
		/// Unscaled time up to which play time has already been added to m_data.playedMiliseconds.
		/// </summary>
		private float m_playedTimeLastUpdateStamp;
        /// <summary>
        /// Stored as an entry in the finished-levels list, so it is saved and merged like a level
        /// UID.
        /// </summary>
        private const string MayorTipsToken = "MayorTip";
		/// <summary>
		/// Set whenever data changes or a sync fails; LateUpdate clears it when it starts a cloud
		/// sync.
		/// </summary>
		private bool m_cloudStoragePendingSync;
		/// <summary>
		/// Step of the asynchronous cloud chain; LateUpdate starts a new sync only from Idle.
		/// </summary>
		private CloudStorageState m_cloudStorageState;
		/// <summary>
		/// Unscaled time of the last finished or skipped cloud attempt, used with
		/// m_cloudSavePeriodTime to space retries.
		/// </summary>
		private float m_cloudStorageLastSyncTime;

		/// <summary>
		/// Returns the live dictionary inside m_data, so edits made through it are not scheduled
		/// for saving by this property.
		/// </summary>
		public Dictionary<string, GoalsAchieved> Goals { get { return m_data.goalsAchieved; } }
		/// <summary>
		/// Only ever raises the stored value. Lower values are ignored, and a raise waits for the
		/// periodic save instead of forcing one this frame.
		/// </summary>
		public int MaxGoals
		{
			get { return m_data.maxGoals; }
			set
			{
				if (value > m_data.maxGoals)
				{
					Debug.Log("Increasing max goals to " + value);
					m_data.maxGoals = value;
					MarkAsChanged();
				}
			}
		}
		/// <summary>
		/// Record height that only increases. For example, stored 12 and new 9 leave 12; new 15
		/// stores 15 and marks the data changed.
		/// </summary>
		public int MaxHeight
		{
			get
			{
				return m_data.maxHeight;
			}

			set
			{
				if (value > m_data.maxHeight)
				{
					Debug.Log("Set new max height:" + value);
					m_data.maxHeight = value;
					MarkAsChanged();
				}
			}

		}
			
		/// <summary>
		/// Snapshot of the session-only powerups. PowerupData is a struct, so later changes to the
		/// snapshot and to the live dictionary do not affect each other.
		/// </summary>
		public Dictionary<int, PowerupData> CreateTemporalPowerupDataClone()
		{
			Dictionary<int, PowerupData> copy = new Dictionary<int, PowerupData>();
			foreach (KeyValuePair<int, PowerupData> pair in m_temporalPowerupData)
			{
				copy.Add(pair.Key, pair.Value);
			}
			return copy;
		}

		/// <summary>
		/// Replaces the session powerups with a copy of the given snapshot; nothing here is marked
		/// for saving, because these values are never persisted.
		/// </summary>
		public void LoadTemporalPowerupDataClone(Dictionary<int, PowerupData> data)
		{
			m_temporalPowerupData = new Dictionary<int, PowerupData>();
			foreach (KeyValuePair<int, PowerupData> pair in data)
			{
				m_temporalPowerupData.Add(pair.Key, pair.Value);
			}
		}
	   
		/// <summary>
		/// Session powerups keyed by the int value of EPowerupType. They live only in memory and
		/// are used before the stored ones.
		/// </summary>
		private Dictionary<int, PowerupData> m_temporalPowerupData = new Dictionary<int, PowerupData>();
		/// <summary>
		/// PowerupData is a value type, so a modified copy has an effect only once it is written
		/// back through this setter.
		/// </summary>
		private void SetTemporalPowerupData(Powerup.EPowerupType type, PowerupData data)
		{
			int key = (int)type;
			m_temporalPowerupData[key] = data;
		}

		/// <summary>
		/// A type read for the first time gets a zeroed entry inserted, so repeated reads return
		/// the same stored value.
		/// </summary>
		private PowerupData GetTemporalPowerupData(Powerup.EPowerupType type)
		{
			int key = (int)type;
			if (m_temporalPowerupData.ContainsKey(key))
			{
				return m_temporalPowerupData[key];
			}
			else
			{
				PowerupData data = new PowerupData();
				data.won = 0;
				data.used = 0;
				data.reaminingLife = 0.0f;
				m_temporalPowerupData[key] = data;
				return data;
			}
		}
	    
		/// <summary>
		/// The upload itself starts from LateUpdate once the throttle and the Idle state allow it.
		/// </summary>
		public void MarkToSyncToCloud()
		{
			// Mark as needing upload, but do not try immediately
			m_cloudStoragePendingSync = true;
		}

		/// <summary>
		/// Returns the played-milliseconds stamp of the last time the goal was achieved, or -1 if
		/// it never was.
		/// </summary>
		public double HasFinishedGoal(string goalId)
		{
			return m_data.HasFinishedGoal(goalId);
		}

		public void AddAchievedGoal(string goalId)
		{
			// Brings played time up to date first, because the goal is stamped with
			// m_data.playedMiliseconds.
			UpdatePlayedTime();
			m_data.AddAchievedGoal(goalId);
			SaveAtFrameEnd();
		}
		
		public void ResetGoals()
		{
			m_data.ResetGoals();
			SaveAtFrameEnd();
		}

		public bool HasFinishedLevel(string levelUID)
		{
			return m_data.HasFinishedLevel(levelUID);
		}

		/// <summary>
		/// Challenge i in MissionsConfiguration.m_challenges unlocks once challenge i-1 is
		/// finished. The loop starts at index 1, so the first entry never passes this check.
		/// </summary>
		public bool HasUnlockedChallenge(string levelUID)
		{
			// Old new players will be able to play challenges
			if (levelUID == OldFTUELevelUID)
			{
				return true;
			}

			GlobalConfig globalConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
			MissionsConfig configMissions = globalConfig.MissionsConfiguration;
            
			for (int i = 1; i < configMissions.m_challenges.Length; ++i)
			{
				if (configMissions.m_challenges[i].m_levelUID == levelUID)
				{
					if (HasFinishedLevel(configMissions.m_challenges[i - 1].m_levelUID))
					{
						return true;
					}
				}
			}

			return false;
		}

		// This is used to Skip FTUE right now, as we are skipping the new FTUE
		// in the freebuild scene. Returns old levels unlocked as well.
		public bool HasCompletedFTUE()
		{
			return HasFinishedLevel(ProgressionManager.FTUELevelUID)
				|| HasFinishedLevel(ProgressionManager.OldFTUELevelUID);
		}

		/// <summary>
		/// Returns false without saving when the UID is already in the list.
		/// </summary>
		public bool AddFinishedLevel(string levelUID)
		{
			if(m_data.AddFinishedLevel(levelUID))
			{
				SaveAtFrameEnd();
				return true;
			}
			return false;		
		}

		/// <summary>
		/// Only raises the count: with 3 unlocked, a request for 2 does nothing and a request for 5
		/// stores 5.
		/// </summary>
		public void UnlockBuildSlots(int count)
		{
			if (m_data.GetUnlockedBuildSlots() < count)
			{
				m_data.UnlockBuildSlots(count);
				SaveAtFrameEnd();
			}
		}
		
		public int GetUnlockedBuildSlots()
		{
			return m_data.GetUnlockedBuildSlots();
		}
		
		/// <summary>
		/// The shown blocks are kept as one comma-separated string and compared by exact match
		/// after splitting.
		/// </summary>
		public bool HasShownFTUEBlockText(string blockTypeName)
		{
			if(string.IsNullOrEmpty(m_data.ftueBlocksShown))
			{
				return false;
			}
			
			string[] blocks = m_data.ftueBlocksShown.Split(',');
			foreach(string block in blocks)
			{
				if(block == blockTypeName)
				{
					return true;
				}
			}				
			return false;
		}

		public void AddShownFTUEBlockText(string blockTypeName)
		{
			if(HasShownFTUEBlockText(blockTypeName))
			{
				return;
			}
			if(string.IsNullOrEmpty(m_data.ftueBlocksShown))
			{
				m_data.ftueBlocksShown = blockTypeName;
			}
			else
			{
				m_data.ftueBlocksShown = m_data.ftueBlocksShown + ',' + blockTypeName;				
			}
			SaveAtFrameEnd();
		}

		/// <summary>
		/// True once the stored steps reach the achievement's m_stepsToGet.
		/// </summary>
		public bool HasUnlockedAchievement(Achievement achievement)
		{
			return m_data.HasUnlockedAchievement(achievement);
		}

		/// <summary>
		/// Advances local progress, pushes the new step count to the achievements service and
		/// saves. An already complete achievement returns -1 from the data layer and is neither
		/// reported nor saved.
		/// </summary>
		public void IncreaseAchievement(Achievement achievement, int steps = 1)
		{
			// backward compatibility
			 if(GetGlobalConfig().GetAchievement(achievement.ID) == null)
			{
				Debug.LogError("achievement is not registered in global config! " + achievement.name);
				return;
			}

			int newCount = m_data.IncreaseAchievement(achievement, steps);
			if (newCount > -1)
			{
				Services.Achievements.Update(achievement, newCount);
				SaveAtFrameEnd();
			}
		}

        /// <summary>
        /// Adding the full m_stepsToGet always reaches the cap, because the count is clamped to it.
        /// </summary>
        public void UnlockAchievement(Achievement achievement)
		{	
			IncreaseAchievement(achievement, achievement.m_stepsToGet);
		}

	    /// <summary>
	    /// Reconciles in both directions, taking the higher step count. Cloud values above local
	    /// ones raise the local record first; the second pass then uploads any local value still
	    /// above the cloud one. IDs that are not in GlobalConfig are logged and skipped in both
	    /// passes.
	    /// </summary>
	    private void SyncAchievements()
		{
			Services.Achievements.LoadAll(delegate (Dictionary<string, int> cloudAchievements)
			{
				foreach (KeyValuePair<string, int> cloudAchievement in cloudAchievements)
				{
					string id = cloudAchievement.Key;
					Achievement achievement = m_globalConfig.GetAchievement(id);
					if (achievement == null)
					{
						// cloud achievement is missing in local configs
						Debug.LogError("cloud achievment not registered in local scriptable objects, id = " + id);
						continue;
					}

					int cloudSteps = cloudAchievement.Value;
					int localSteps = m_data.achievements.ContainsKey(id) ? m_data.achievements[id] : 0;

					if (localSteps < cloudSteps)
					{
						Debug.Log("Sync achievement " + achievement.name + " local was " + localSteps + ", should be " + cloudSteps);
						// Adds only the difference. For example, local 2 and cloud 5 add 3, which
						// IncreaseAchievement then clamps to m_stepsToGet.
						m_data.IncreaseAchievement(achievement, cloudSteps - localSteps);
					}
				}

				foreach (KeyValuePair<string, int> localAchievement in m_data.achievements)
				{
					string id = localAchievement.Key;
					Achievement achievement = m_globalConfig.GetAchievement(id);
					if (achievement == null)
					{
						// local achievement is missing in local configs
						Debug.LogError("achievment not registered in local scriptable objects, id = " + id);
						continue;
					}

					int localSteps = localAchievement.Value;
					int cloudSteps = cloudAchievements.ContainsKey(id) ? cloudAchievements[id] : 0;

					if (cloudSteps < localSteps)
					{
						Debug.Log("Sync achievement " + achievement.name + " cloud was " + cloudSteps + ", should be " + localSteps);
						Services.Achievements.Update(achievement, localSteps);
					}
				}
			});
		}

		public void OnSocialLogin()
		{
			SyncAchievements();
		}

		public GlobalConfig GetGlobalConfig()
		{
			return m_globalConfig;
		}

		/// <summary>
		/// Only called when no local file exists, so returning players keep their stored starting
		/// credits.
		/// </summary>
		private void SetDataForNewProgression()
		{
			m_data.startFreeCredits = m_globalConfig.GetStoreConfig().m_startFreeCredits;
		}
	
        /// <summary>
        /// Resets m_data before loading so its dictionaries exist before MergeWith fills them. The
        /// object is detached from its parent because DontDestroyOnLoad applies only to root
        /// GameObjects.
        /// </summary>
        protected override void SingletonAwake()
        {
			m_data.Reset();
			m_playedTimeLastUpdateStamp = Time.unscaledTime;
			transform.parent = null;
			DontDestroyOnLoad(gameObject);

			LoadLocalStorageResult result = LoadFromLocalStorage();
			switch (result)
			{
				case LoadLocalStorageResult.ErrorFileNotFound:
					// Set default data for a new progression
					SetDataForNewProgression();
					break;
			}
        }

		/// <summary>
		/// Adds unscaled seconds since the last stamp, converted to milliseconds. For example,
		/// stamp 12.5 and now 14.0 add 1500 ms and move the stamp to 14.0. Returns the running
		/// total.
		/// </summary>
		public double UpdatePlayedTime()
		{
			float now = Time.unscaledTime;

			float elapsed = Time.unscaledTime - m_playedTimeLastUpdateStamp;
			if(elapsed > 0)
			{
				elapsed *= 1000;
				m_data.playedMiliseconds += elapsed;
				m_playedTimeLastUpdateStamp = now;
			}
			return m_data.playedMiliseconds;
		}

		/// <summary>
		/// The balance is derived rather than stored: start 250, won 100, used 30 gives 320.
		/// Keeping won and used as separate totals lets MergeWith take the maximum of each.
		/// </summary>
		public int GetCreditsCount()
		{
			return m_data.startFreeCredits + m_data.creditsWon - m_data.creditsUsed;
		}
		public void AddCredits(int amount)
		{
			m_data.creditsWon += amount;
			SaveAtFrameEnd();
		}
		/// <summary>
		/// Refuses and returns false when the balance is too small, so the balance never goes below
		/// zero through this method.
		/// </summary>
		public bool UseCredits(int amount)
		{
			if (amount > GetCreditsCount())
			{
				Debug.Log("Trying to use more credits that I got");
				return false;
			}
			m_data.creditsUsed += amount;
			SaveAtFrameEnd();
			return true;
		}

		public bool CanUseCredits(int amount)
		{
			return amount <= GetCreditsCount();
		}

		/// <summary>
		/// Reading can insert a zeroed entry into m_data.powerups, but that is not marked for
		/// saving.
		/// </summary>
		private PowerupData GetPowerupData(Powerup.EPowerupType type)
		{
			return m_data.GetPowerupData(type);	
		}
		
		private void SetPowerupData(Powerup.EPowerupType type, PowerupData data)
		{
			int key = (int)type;
			m_data.powerups[key] = data;
			SaveAtFrameEnd();
		}

		/// <summary>
		/// While any session powerup of this type remains, its life is reported; otherwise the
		/// stored powerup's life is reported.
		/// </summary>
		public float GetPowerupRemainingLife(Powerup.EPowerupType type)
		{
			PowerupData temporalData = GetTemporalPowerupData(type);
			if (temporalData.won - temporalData.used > 0)
			{
				return temporalData.reaminingLife;
			}

			// use bought powerups 
			return GetPowerupData(type).reaminingLife;
		}

		/// <summary>
		/// Total of stored and session powerups left, floored at 0. For example, stored won 3 used
		/// 1 plus session won 1 used 0 gives 3.
		/// </summary>
		public int GetPowerupCount(Powerup.EPowerupType type)
		{
			PowerupData temporalData = GetTemporalPowerupData(type);

			// use bought powerups 
			PowerupData data = GetPowerupData(type);

			int won = data.won - data.used + temporalData.won - temporalData.used;
			return won > 0 ? won : 0;

		}
		
		/// <summary>
		/// Writes to the same source that GetPowerupRemainingLife reads. A stored value is only
		/// saved when it actually differs, to avoid a save every frame.
		/// </summary>
		public void SetPowerupRemainingLife(Powerup.EPowerupType type, float value)
		{
			PowerupData temporalData = GetTemporalPowerupData(type);
			if (temporalData.won - temporalData.used > 0)
			{
				temporalData.reaminingLife = value;
				SetTemporalPowerupData(type, temporalData);
			}
			else
			{
				temporalData = GetPowerupData(type);
				if (temporalData.reaminingLife != value)
				{
					temporalData.reaminingLife = value;
					SetPowerupData(type, temporalData);
				}
			}
		}

		/// <summary>
		/// Spends a session powerup first. The session branch returns the combined count left, and
		/// the stored branch returns the stored count left. For example, session won 1 used 0 and
		/// stored won 3 used 1 spend the session one and return 2. Returns 0 when none remain.
		/// </summary>
		public int UsePowerup(Powerup.EPowerupType type)
		{
			// Temporal powerups are used before the stored ones
			PowerupData temporalData = GetTemporalPowerupData(type);
			if (temporalData.won - temporalData.used > 0)
			{
				temporalData.used++;
				SetTemporalPowerupData(type, temporalData);
				Debug.Log("Using temporal powerup " + type + " Now have:won" + temporalData.won
					+ "Used:" + temporalData.used);
				return GetPowerupCount(type);
			}

			// All temporal powerups are gone, assume this is take from the stored ones!
			PowerupData data = GetPowerupData(type);

			if (data.won - data.used > 0)
			{
				data.used++;
				SetPowerupData(type, data);
				Debug.Log("Using powerup " + type + " Now have:won" + data.won
				+ "Used:" + data.used);
				return data.won - data.used;
			}

			return 0;
		}

		public int AddTemporalPowerups(Powerup.EPowerupType type, int amount)
		{
			PowerupData data = GetTemporalPowerupData(type);

			data.won += amount;

			SetTemporalPowerupData(type, data);
			Debug.Log("Adding temporal powerups " + type + " Now have, won" + data.won
				+ "used:" + data.used);
			return data.won - data.used;
		}

		/// <summary>
		/// Adds to the stored, persisted total and saves; returns won minus used after the
		/// addition.
		/// </summary>
		public int AddPowerups(Powerup.EPowerupType type, int amount)
		{
			PowerupData data = GetPowerupData(type);
			
			data.won += amount;
			
			SetPowerupData(type, data);
			Debug.Log("Adding powerups " + type + " Now have, won" + data.won + "used:" + data.used);
			return data.won - data.used;
		}

		/// <summary>
		/// Clears session and stored powerups; the data-layer reset also refreshes PowerupMgr, and
		/// nothing here schedules a save.
		/// </summary>
		public void ResetPowerups()
		{
			ResetTemporalPowerups();
			m_data.ResetPowerups();
		}

		public void ResetTemporalPowerups()
		{
			m_temporalPowerupData = new Dictionary<int, PowerupData>();
		}

		/// <summary>
		/// Returns null when nothing is unlocked. Otherwise it returns one entry per
		/// comma-separated ID, in stored order, each filled from BoosterVault.
		/// </summary>
		public BoosterBase[] GetUnlockedBoosters()
		{
			if ( string.IsNullOrEmpty(m_data.unlockedBoosters) ) return null;
			
			string[] boosterIds = m_data.unlockedBoosters.Split(',');
			BoosterBase[] boosters = new BoosterBase[boosterIds.Length];
			int count = 0;
			foreach( string boosterId in boosterIds )
			{
				boosters[count++] = BoosterVault.Instance.GetBoosterById(boosterId);
			}
			
			while( count < boosterIds.Length )
				boosters[count++] = null;
			
			return boosters;
		}

		/// <summary>
		/// Appends the ID to the comma-separated list only if it is not already there, then saves.
		/// </summary>
		public void UnlockBooster(string boosterId)
		{
			// first booster
			if ( string.IsNullOrEmpty(m_data.unlockedBoosters) )
			{
				m_data.unlockedBoosters = string.Copy(boosterId);
				SaveAtFrameEnd();
			}
			// unlocking a new booster for maximum combination purposes...
			else if ( !HasUnlockedBooster(boosterId) )  // we want only unique ones:
			{
				m_data.unlockedBoosters += "," + boosterId;
				SaveAtFrameEnd();
			}
		}
		
		private bool HasUnlockedBooster(string boosterId)
		{
			return (System.Array.IndexOf(m_data.unlockedBoosters.Split(','), boosterId) >= 0);
		}
		
		/// <summary>
		/// Scenario unlocks are stored as "Unlocked" + ID entries in the finished-levels list, so
		/// they persist and merge with levels.
		/// </summary>
		public void UnlockScenario(string scenarioId)
		{
			AddFinishedLevel("Unlocked"+scenarioId);
		}
		
		public bool HasUnlockedScenario(string scenarioId)
		{
			return HasFinishedLevel("Unlocked"+scenarioId);
		}
		
		/// <summary>
		/// UTC ticks, so the ad timer does not depend on time zone or on play time.
		/// </summary>
		private long GetVideoAdTimestamp()
		{
			return DateTime.UtcNow.Ticks;
		}
		
		/// <summary>
		/// Compares elapsed wall-clock minutes with VideoAdInterval. A stamp of 0, as after Reset,
		/// gives a huge elapsed time, so the first ad is always allowed; a stamp 5 minutes old with
		/// an interval of 3 also passes.
		/// </summary>
		public bool CanUseVideoAdAgain()
		{
			long ticksNow = GetVideoAdTimestamp();
			long diffTicks = ticksNow - m_data.lastVideoAdTimestamp;
			double elapsedMinutes = TimeSpan.FromTicks(diffTicks).TotalMinutes;
			Debug.Log("last ticks for video ad: " + m_data.lastVideoAdTimestamp);
			Debug.Log("current ticks for video ad: " + ticksNow);
			Debug.Log("Elapsed minutes for video ad: " + elapsedMinutes);
			return elapsedMinutes >= m_globalConfig.VideoAdInterval;
		}
		
		public void SaveUseVideoAdTimestamp()
		{
			long timestamp = GetVideoAdTimestamp();
			Debug.Log("current ticks for USING video ad: " + timestamp);
			m_data.lastVideoAdTimestamp = timestamp;
			SaveAtFrameEnd();
		}
		
		public int GetGameOverAdsCounter()
		{
			return m_data.gameOverAdsCounter;
		}
		
		public void SetGameOverAdsCounter(int counter)
		{
			m_data.gameOverAdsCounter = counter;
			SaveAtFrameEnd();
		}

		public int GetShowMayorTipsCounter()
		{
			return m_data.showMayorTipsCounter;
		}

		public void SetShowMayorTipsCounter(int counter)
		{
			m_data.showMayorTipsCounter = counter;
			SaveAtFrameEnd();
		}
		
		/// <summary>
		/// Records the token as a finished-level entry, which HasNoAdsToken then looks up.
		/// </summary>
		public void SetTokenMayorTips()
		{
			AddFinishedLevel(MayorTipsToken);
		}
		
		public bool HasNoAdsToken()
		{
			return HasFinishedLevel(MayorTipsToken);
		}

		/// <summary>
		/// Schedules both the local write, at the next m_timeForNextSave, and a later cloud upload.
		/// </summary>
		private void MarkAsChanged()
		{
			m_changed = true;
			MarkToSyncToCloud();
		}

		private string GetLocalStorageFileName()
		{
			return Application.persistentDataPath + "/progression.dat";
		}

		/// <summary>
		/// Updates played time before writing so the file holds the current total. It then pushes
		/// the next periodic save m_savePeriodTime seconds ahead and clears m_changed.
		/// </summary>
		private bool SaveToLocalStorage()
		{
			// Update time played
			UpdatePlayedTime();

			string filename = GetLocalStorageFileName();
			Debug.Log("Saving progression to file:" + filename);
			FileStream stream = File.Open(filename, FileMode.OpenOrCreate);

			WriteProgressionDataToStream(ref m_data, stream);
			stream.Close();

			m_timeForNextSave = Time.unscaledTime + m_savePeriodTime;
			m_changed = false;
			return true;
		}

		/// <summary>
		/// Layout is a VersionData record followed by the ProgressionData record.
		/// LoadDataFromStream reads them back in this order.
		/// </summary>
		private bool WriteProgressionDataToStream(ref ProgressionData data, Stream stream)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			VersionData version;
			version.mayor = s_mayorVersion;
			version.minor = s_minorVersion;
			formatter.Serialize(stream, version);
			formatter.Serialize(stream, data);
			
			return true;
		}
		//------------------------
		// GOOGLE PLAY CLOUD STUFF
		//------------------------
			
		private GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata m_gpCloudMetaData;
		/// <summary>
		/// Latest capture used as the saved game's cover image; it is destroyed and cleared at the
		/// start of each sync.
		/// </summary>
		Texture2D m_screenShot;
		/// <summary>
		/// Stops a second capture coroutine from starting while one is still waiting for the end of
		/// the frame.
		/// </summary>
		bool m_takingScreenShot;
		/// <summary>
		/// Final step of the cloud chain. Success or failure both return to Idle and restart the
		/// retry timer; a failure also re-flags the sync so LateUpdate retries after
		/// m_cloudSavePeriodTime.
		/// </summary>
		public void gpOnCloudFileWrite(SavedGameRequestStatus status, ISavedGameMetadata saveMetaData)
		{
			if (status == SavedGameRequestStatus.Success)
			{
				m_cloudStorageState = CloudStorageState.Idle;
				m_cloudStorageLastSyncTime = Time.unscaledTime;
				Debug.Log("Cloud sync completed");
			}
			else
			{
				m_cloudStorageState = CloudStorageState.Idle;
				m_cloudStorageLastSyncTime = Time.unscaledTime;
				m_cloudStoragePendingSync = true;
				Debug.LogError("Cloud sync failed: " + status);
			}
		}

		/// <summary>
		/// Waits for the end of the frame so ReadPixels reads a fully rendered screen. The height
		/// is width * 700 / 1024, so a 1024-pixel-wide screen gives a 1024x700 capture from the
		/// bottom-left.
		/// </summary>
		IEnumerator gpTakeScreenShot()
		{
			yield return new WaitForEndOfFrame();

			int height = Screen.width * 700 / 1024;
			var screenShot = new Texture2D(Screen.width, height);
			screenShot.ReadPixels(
				new Rect(
					0, 
					0, 
					Screen.width, 
					height
				), 
				0, 
				0);          
			m_screenShot  = screenShot;

			m_takingScreenShot = false;
		}


		/// <summary>
		/// Third step of the cloud chain. The cloud copy is deserialized and merged into m_data,
		/// and then the merged m_data is always committed back. Empty or unreadable cloud data
		/// therefore still gets overwritten by the local progress.
		/// </summary>
		public void gpOnCloudFileRead(SavedGameRequestStatus status, byte[] inputData)
		{
			UpdatePlayedTime();

			if (status == SavedGameRequestStatus.Success)
			{
				Debug.Log("Cloud file read was sucessfull, proceed to read and merge contents, size:" + inputData.Length);
				if (inputData.Length > 0)
				{
					Debug.Log("+Loading data to mem stream");
					MemoryStream memStream = new MemoryStream();
					memStream.Write(inputData, 0, inputData.Length);
					memStream.Seek(0, SeekOrigin.Begin);
					ProgressionData cloudData = new ProgressionData();
					cloudData.Reset();
					Debug.Log("+Desiarilize mem stream");
					bool cloudDataLoaded = false;
					try
					{
						// Deserialization errors are caught here so the commit below still runs
						// with the local data.
						cloudDataLoaded = LoadDataFromStream(ref cloudData, memStream);
					}
					catch (Exception e)
					{
						Debug.LogError("Could not load cloud progression data:" + e.Message);
					}
					if (cloudDataLoaded)
					{
						Debug.Log("+Merging");
						if (m_data.MergeWith(cloudData))
						{
							// Merged cloud data makes m_data differ from the local file, so it is
							// flagged for the next local save.
							m_changed = true;
							//update powerup effects
							if (MonoSingleton<PowerupMgr>.Instance)
							{
								MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
							}
						}
					}
					Debug.Log("Merge of cloud data complete");
				}
				else
				{
					Debug.Log("Loaded file from cloud is empty, need to read or merge");
				}
	
				m_cloudStorageState = CloudStorageState.Writing;
				MemoryStream outDataStream = new MemoryStream();
				// Serialized after the merge, so the upload carries the union of local and cloud
				// progress.
				WriteProgressionDataToStream(ref m_data, outDataStream);


				ISavedGameClient sgc =	GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
				var update  = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
				update = update.WithUpdatedPlayedTime(TimeSpan.FromMilliseconds(m_data.playedMiliseconds))
				            .WithUpdatedDescription("Overall progression saved at " + DateTime.Now);
				 // The cover is only attached if the screenshot coroutine finished before this
				 // callback ran.
				 if (m_screenShot != null) 
				 {
					Debug.Log("+++ Using screenshot!");
				    byte[] pngData = m_screenShot.EncodeToPNG();
			        update = update.WithUpdatedPngCoverImage(pngData);
				 }
				
				var updatedMetadata = update.Build();

				sgc.CommitUpdate(m_gpCloudMetaData, updatedMetadata, outDataStream.ToArray(), gpOnCloudFileWrite );
				m_cloudStorageState = CloudStorageState.Writing;
				Debug.Log("Cloud Loading was complete, now proceed to commit update");
			}
			else
			{
				m_cloudStorageState = CloudStorageState.Idle;
				m_cloudStoragePendingSync = true;
				Debug.LogError("Cloud loading failed, reseting:" + status);
			}
		}

		/// <summary>
		/// Second step of the cloud chain: keeps the metadata, since CommitUpdate later needs it,
		/// and requests the file contents.
		/// </summary>
		public void gpOnCloudFileOpen(SavedGameRequestStatus status, ISavedGameMetadata metaData)
		{
			if (status == SavedGameRequestStatus.Success)
			{
				m_cloudStorageState = CloudStorageState.Reading;
				m_gpCloudMetaData = metaData;
				ISavedGameClient sgc =	GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
				sgc.ReadBinaryData(m_gpCloudMetaData, gpOnCloudFileRead );
				Debug.Log("Cloud file was sucessfully open, proceed to read it");
			}
			else
			{
				m_cloudStorageState = CloudStorageState.Idle;
				m_cloudStoragePendingSync = true;
				Debug.LogError("Cloud open failed " + status);
			}
		}

		/// <summary>
		/// First step of the cloud chain. It starts a screenshot for the cover image and opens the
		/// "player_progression" saved game. Without a saved-game client, it records the attempt
		/// time and re-flags the sync, so the retry waits the full cloud period.
		/// </summary>
		public void SyncWithCloudFile()
		{
			ISavedGameClient sgc =	GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
			if (sgc != null)
			{
				if (!m_takingScreenShot)
				{
					m_takingScreenShot = true;
					Destroy(m_screenShot);
					m_screenShot = null;
					StartCoroutine(gpTakeScreenShot());
				}
				sgc.OpenWithAutomaticConflictResolution("player_progression", DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseOriginal, gpOnCloudFileOpen);
				m_cloudStorageState 	= CloudStorageState.OpeningFile;
				Debug.Log("Sucessfully started to open cloud storage file");
			}
			else
			{
				Debug.Log("Sync could not get a saveclient, try later");
				m_cloudStorageLastSyncTime = Time.unscaledTime;
				m_cloudStoragePendingSync = true;
			}
		}
			
		/// <summary>
		/// Returns false without touching output for saves whose major version is below the
		/// minimum. Malformed streams throw from Deserialize, and both callers catch that.
		/// </summary>
		private bool LoadDataFromStream(ref ProgressionData output, Stream inputStream)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			VersionData version = (VersionData)formatter.Deserialize(inputStream); 

			// Old saves that are not compatible with this version are ignored
			if (version.mayor < s_minSupportedMajorVersion)
			{
				return false;
			}

			// If loaded save version is for older patch version, than 
			// add Data.starterCredits 
			output = (ProgressionData)formatter.Deserialize(inputStream);
			if(version.mayor <= s_initialCreditsPatchVersion)
			{
				output.startFreeCredits = OLD_STARTERCREDITS;
			}
			
			if(m_data.powerups == null)
			{
				m_data.powerups = new Dictionary<int, PowerupData>();
			}
			
			return true;
		}

		/// <summary>
		/// A file is merged into the reset m_data instead of replacing it. Any exception becomes
		/// ErrorCheckingFile after closing the stream. Every branch except the too-old and
		/// exception cases flags a cloud sync.
		/// </summary>
		private LoadLocalStorageResult LoadFromLocalStorage()
		{
			string filename = GetLocalStorageFileName();
			FileStream stream = null;
			try
			{
				
				if (File.Exists(filename))
				{
					Debug.Log("Loading Progression:" + filename);
					
					ProgressionData progressionDataFromFile = new ProgressionData();
					progressionDataFromFile.Reset();

					stream = File.Open(filename, FileMode.Open);
					if (!LoadDataFromStream(ref progressionDataFromFile, stream))
					{
						stream.Close();
						return LoadLocalStorageResult.ErrorLoadingData;
					}
					else
					{
						stream.Close();
					}
					
					// Merging into the freshly reset record yields the file's values, because
					// every merge rule keeps the larger or non-empty side.
					m_data.MergeWith(progressionDataFromFile);

					Debug.Log("Loaded from local storage:" + m_data.maxHeight + "Gold:" + (m_data.creditsWon-m_data.creditsUsed));
					m_changed = false;
					m_playedTimeLastUpdateStamp = Time.unscaledTime;
					m_cloudStoragePendingSync = true;
					return LoadLocalStorageResult.Ok;
				}
				else
				{
					Debug.Log("Progression file does not exist:" + filename);
					m_cloudStoragePendingSync = true;
					return LoadLocalStorageResult.ErrorFileNotFound;
				}
			}			
			catch (Exception e)
			{
				if (stream != null) stream.Close();
				Debug.LogError("Could not load progression data:" + e.Message);
				return LoadLocalStorageResult.ErrorCheckingFile;
			}
		}

		//------------------------
		// MONOBEHAVIOUR STUFF
		//------------------------
		private  void LateUpdate() 
		{
			// A forced save (SaveAtFrameEnd) writes this frame; MarkAsChanged alone waits for
			// m_timeForNextSave. For example, a save at t=100 sets 110, so a height change at
			// t=103 is written at the first LateUpdate at or after 110.
			if (m_changed && Time.unscaledTime >= m_timeForNextSave)
			{
				Debug.Log("Start storing in local storage");
				SaveToLocalStorage();				
			} 
			// A cloud sync starts only when one is pending, the cloud period has passed since the
			// last attempt, the game services allow cloud storage, and no other sync is in
			// progress.
			if (m_cloudStoragePendingSync && Time.unscaledTime >= m_cloudStorageLastSyncTime + m_cloudSavePeriodTime && Services.GameServices.CanDoCloudStorage() &&(m_cloudStorageState == CloudStorageState.Idle))
			{
				Debug.Log("Start sync with cloud storage");

				// We need to sync with file!
				m_cloudStoragePendingSync = false;
				SyncWithCloudFile();
			}
		}

		/// <summary>
		/// Setting the next save time to now makes the LateUpdate at the end of this frame write
		/// the file.
		/// </summary>
		private void SaveAtFrameEnd()
		{
			MarkAsChanged();
			m_timeForNextSave = Time.unscaledTime; // As soon as possible
		}
		

		#region ProgressionDataClasses

		/// <summary>
		/// Idle, then OpeningFile, Reading and Writing, following the callbacks of one cloud sync.
		/// </summary>
		private enum CloudStorageState
		{
			Idle,
			OpeningFile,
			Reading,
			Writing
		}
		
		// struct that contains version data
		[Serializable]
		private struct VersionData
		{
			public int mayor;	// Incompatible with older versions
			public int minor;	// fixes incompatible versions
		}

		[Serializable]
		private struct AchievementProgress
		{
			public string id;
			public int count;
		}

		/// <summary>
		/// The persisted record written by BinaryFormatter; changing its fields changes the file
		/// format that LoadDataFromStream reads.
		/// </summary>
		[Serializable]
		private struct ProgressionData
		{
			public int creditsWon;
			public int creditsUsed;
			public int maxHeight;
			/// <summary>
			/// Comma-separated UIDs; it also holds "Unlocked"-prefixed scenario entries and the
			/// mayor tips token.
			/// </summary>
			public string finishedLevels;
			public string ftueBlocksShown;
			/// <summary>
			/// Stored powerups, keyed by the int value of EPowerupType.
			/// </summary>
			public Dictionary<int, PowerupData> powerups;
		    /// <summary>
		    /// Achievement ID to completed steps, capped at the achievement's m_stepsToGet.
		    /// </summary>
		    public Dictionary<string, int> achievements;
			/// <summary>
			/// Total play time; MergeWith treats the side with more play time as the newer one for
			/// fields that cannot be combined.
			/// </summary>
			public double playedMiliseconds;
			/// <summary>
			/// UTC ticks of the last watched video ad; 0 means none.
			/// </summary>
			public long lastVideoAdTimestamp;
			public string unlockedBoosters;
			public Dictionary<string, GoalsAchieved> goalsAchieved;
			public int maxGoals;
			public int unlockedBuildSlots;
			public int gameOverAdsCounter;
			//times played after gameover that show user a popup to playmayor queue.
			public int showMayorTipsCounter;
			/// <summary>
			/// Credits granted at start, added to the balance in GetCreditsCount.
			/// </summary>
			public int startFreeCredits;
		    
			/// <summary>
			/// Sets the defaults of a brand-new player: one max goal, the starting build slots, and
			/// empty collections instead of nulls.
			/// </summary>
			public void Reset()
			{
				creditsWon = 0;
				creditsUsed = 0;
				maxHeight = 0;
				finishedLevels = null;
				ftueBlocksShown = null;
				powerups = new Dictionary<int, PowerupData>();
				achievements = new Dictionary<string, int>();
				playedMiliseconds = 0;
				lastVideoAdTimestamp = 0;
				goalsAchieved = new Dictionary<string, GoalsAchieved>();
				maxGoals = 1;
				unlockedBuildSlots = ProgressionManager.m_startUnlockedBoosterSlots;
				gameOverAdsCounter = 0;
				showMayorTipsCounter = 0;
				startFreeCredits = 0;
			}

			public void UnlockBuildSlots(int count)
			{
				unlockedBuildSlots = System.Math.Max(unlockedBuildSlots, count);
			}

			public int GetUnlockedBuildSlots()
			{
				return unlockedBuildSlots;
			}

			public double HasFinishedGoal(string goalID)
			{
				if (goalsAchieved.ContainsKey(goalID))
				{
					return goalsAchieved[goalID].lastTimeUnlocked;
				}
				return -1.0;
			}

			/// <summary>
			/// Both branches store the current played milliseconds, so achieving a goal again
			/// overwrites the earlier stamp.
			/// </summary>
			public void AddAchievedGoal(string goalID)
			{
				if (goalsAchieved.ContainsKey(goalID))
				{
					GoalsAchieved goal;
					goal.lastTimeUnlocked = playedMiliseconds;
					goalsAchieved[goalID] = goal;
				}
				else
				{
					GoalsAchieved goal;
					goal.lastTimeUnlocked = playedMiliseconds;
					goalsAchieved.Add(goalID, goal);
				}
			}
			
			public void ResetGoals()
			{
				goalsAchieved.Clear();
			}

			public bool HasFinishedLevel(string levelUID)
			{
				if (string.IsNullOrEmpty(finishedLevels))
				{
					return false;
				}

				string[] levels = finishedLevels.Split(',');
				foreach (string level in levels)
				{
					if (level == levelUID)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Appends only unseen UIDs, so the list stays free of duplicates; returns whether it
			/// grew.
			/// </summary>
			public bool AddFinishedLevel(string levelUID)
			{
				if(HasFinishedLevel(levelUID))
				{
					return false;
				}
				if (string.IsNullOrEmpty(finishedLevels))
				{
					finishedLevels = levelUID;
				}
				else
				{
					finishedLevels = finishedLevels + ',' + levelUID;
				}
				return true;
			}

			public bool HasUnlockedAchievement(Achievement achievement)
			{
				string id = achievement.ID;
				if (!achievements.ContainsKey(id))
				{
					return false;
				}

                int count = achievements[id];
                if (count < achievement.m_stepsToGet)
                {
                    return false;
                }

                return true;
			}

			// return new steps count if values changed, -1 otherwise
			public int IncreaseAchievement(Achievement achievement, int steps)
			{
                if (HasUnlockedAchievement(achievement))
                {
                    return -1;
                }

				string id = achievement.ID;
                int count = 0;
				if (achievements.ContainsKey(id))
				{
					count = achievements[id];
				}
                // Clamped at the target: with m_stepsToGet 5, stored 3 and 4 new steps, the count
                // becomes 5 rather than 7.
                count += steps;
                if (count >= achievement.m_stepsToGet)
                {
                    count = achievement.m_stepsToGet;
                }
			    
				achievements[id] = count;

			    return count;
			}

		    public void UnlockAchievement(Achievement achievement)
		    {
		        IncreaseAchievement(achievement, achievement.m_stepsToGet);
		    }
			
			/// <summary>
			/// Also refreshes PowerupMgr so active powerup effects match the emptied data.
			/// </summary>
			public void ResetPowerups()
			{
				powerups = new Dictionary<int, PowerupData>();
				MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
			}
			
			/// <summary>
			/// A missing type gets a zeroed entry inserted and returned.
			/// </summary>
			public PowerupData GetPowerupData(Powerup.EPowerupType type)
			{
				int key = (int)type;
				if (powerups.ContainsKey(key))
				{
					return powerups[key];
				}
				else
				{
					PowerupData data = new PowerupData();
					data.won = 0;
					data.used = 0;
					data.reaminingLife = 0.0f;
					powerups[key] = data;
					return data;
				}
			}

			/// <summary>
			/// Combines two saves without losing progress. Counters and unlocks take the larger
			/// value or the union, and fields that cannot be combined are taken from the side with
			/// more played milliseconds. Returns whether anything in this record changed.
			/// </summary>
			public bool MergeWith(ProgressionData other)
			{
				bool changed = false;

				// Won and used are merged separately. For example, local won 100 used 40 and other
				// won 80 used 60 give won 100 used 60.
				if (other.creditsWon > creditsWon)
				{
					changed = true;
					creditsWon = other.creditsWon;
				}
				if (other.creditsUsed > creditsUsed)
				{
					changed = true;
					creditsUsed = other.creditsUsed;
				}
				if (other.maxHeight > maxHeight)
				{
					changed = true;
					maxHeight = other.maxHeight;
				}
				Debug.Log("++Merge finished levels");
				if (string.IsNullOrEmpty(finishedLevels) && string.IsNullOrEmpty(other.finishedLevels))
				{
					Debug.Log("+++Both null or empty, no action");
				}
				else if (string.IsNullOrEmpty(finishedLevels) && !string.IsNullOrEmpty(other.finishedLevels))
				{
					Debug.Log("+++Copy from other");			
					finishedLevels = other.finishedLevels.ToString();
					changed = true;
				}
				else if (!string.IsNullOrEmpty(other.finishedLevels))
				{
					Debug.Log("+++Merge with other");
					string[] otherLevels = other.finishedLevels.Split(',');
					// Each UID goes through AddFinishedLevel, so entries already present are
					// skipped.
					foreach (string otherLevel in otherLevels)
					{
						if (AddFinishedLevel(otherLevel))
						{
							changed = true;
						}
					}
				}
				else
				{
					Debug.Log("+++other was null, nothing to do!");
				}
			    
				Debug.Log("++Merge achievements");
				if (achievements == null)
					achievements = new Dictionary<string, int>();
				if (other.achievements != null)
				{
					foreach (KeyValuePair<string, int> achievement in other.achievements)
					{
						if (achievements.ContainsKey(achievement.Key))
						{
							if (achievements[achievement.Key] < achievement.Value)
							{
								achievements[achievement.Key] = achievement.Value;
								changed = true;
							}
						}
						else
						{
							achievements[achievement.Key] = achievement.Value;
							changed = true;
						}
					}
				}
				else
				{
					Debug.Log("null other achievements");
				}

				if (other.powerups != null && other.powerups.Count > 0)
				{
					Debug.Log("++Merging powerups");
					if (powerups == null)
						powerups = new Dictionary<int, PowerupData>();
					foreach (KeyValuePair<int, PowerupData> otherPowerup in other.powerups)
					{
						Debug.Log("+++ pwrp" + otherPowerup.Key + " won:" + otherPowerup.Value.won + " used:" + otherPowerup.Value.used);
						if (powerups.ContainsKey(otherPowerup.Key))
						{
							Debug.Log("++++ merge");
							PowerupData data = powerups[otherPowerup.Key];
							if (data.won < otherPowerup.Value.won)
							{
								data.won = otherPowerup.Value.won;
								changed = true;
							}
							// Uses the local play time before the update at the end of this
							// method, so the comparison still reflects which save is newer.
							if (playedMiliseconds < other.playedMiliseconds)
							{
								data.reaminingLife = otherPowerup.Value.reaminingLife;
								changed = true;
							}
							powerups[otherPowerup.Key] = data;
						}
						else 
						{
							// Types only present in the other save are copied whole, including its
							// used count.
							powerups[otherPowerup.Key] = otherPowerup.Value;
							changed = true;
						}
					}
				}
				else
				{
					Debug.Log("++No need to merge powerups");
				}

				if (goalsAchieved == null)
				{
					goalsAchieved = new Dictionary<string, GoalsAchieved>();
				}
				if (other.goalsAchieved != null && other.goalsAchieved.Count > 0)
				{
					foreach (KeyValuePair<string, GoalsAchieved> otherGoal in other.goalsAchieved)
					{
						if (goalsAchieved.ContainsKey(otherGoal.Key))
						{
							GoalsAchieved resultGoal =  goalsAchieved[otherGoal.Key];

							// For goals present in both, the stamp from the save with more play
							// time wins.
							if (playedMiliseconds < other.playedMiliseconds)
							{
								resultGoal = otherGoal.Value;
							} 

							goalsAchieved[otherGoal.Key] = resultGoal;
						}
						else
						{
							goalsAchieved.Add(otherGoal.Key, otherGoal.Value);
							changed = true;
						}
					}
				}

				// Union of the comma-separated booster IDs, keeping local order and appending new
				// ones.
				if (!string.IsNullOrEmpty(other.unlockedBoosters))
				{
					foreach (string otherBooster in other.unlockedBoosters.Split(','))
					{
						if (string.IsNullOrEmpty(unlockedBoosters) || Array.IndexOf(unlockedBoosters.Split(','), otherBooster) < 0)
						{
							unlockedBoosters = string.IsNullOrEmpty(unlockedBoosters) ? otherBooster : unlockedBoosters + "," + otherBooster;
							changed = true;
						}
					}
				}

				if (maxGoals < other.maxGoals)
				{
					maxGoals = other.maxGoals;
					changed = true;
				}

				if (unlockedBuildSlots < other.unlockedBuildSlots)
				{
					unlockedBuildSlots = other.unlockedBuildSlots;
					changed = true;
				}

				Debug.Log("Merging the rest");
				// Done last so the recency comparisons above see this record's original play time.
				if (playedMiliseconds < other.playedMiliseconds)
				{
					if (!string.IsNullOrEmpty(other.ftueBlocksShown))
					{
						ftueBlocksShown = other.ftueBlocksShown.ToString();
					}

					playedMiliseconds = other.playedMiliseconds;
					changed = true;
				}
				
				if(startFreeCredits < other.startFreeCredits)
				{
				    startFreeCredits = other.startFreeCredits;
					changed = true;
				}
				
				Debug.Log("Progression other was merged, change:" + changed);
				return changed;
			}
		}

		[Serializable]
		public struct GoalsAchieved
		{
			/// <summary>
			/// Played milliseconds at the moment the goal was last achieved.
			/// </summary>
			public double lastTimeUnlocked;
		}

		/// <summary>
		/// Won and used are running totals; the count available is won minus used.
		/// </summary>
		[Serializable]
		public struct PowerupData
		{
			public int won;
			public int used;
			public float reaminingLife;
		}
		
		#endregion
	}
}
