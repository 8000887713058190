/*
 * Tracks the city's approval rating as a float that drifts, on a fixed timer, toward a target
 * built from average residential happiness minus penalties for active protesters, fires, robberies
 * and unsaved fallen citizens. After each change the rating is mapped to an ApprovalLevel through
 * the global config, and a change of level is passed to the riot manager. Start must run before
 * the first check, because it caches the config and managers and seeds the rating from the base
 * value.
 */
using UnityEngine;
using System;


namespace Balancity {
[System.Serializable]
public class ApprovalRatingSavingData
{
	public float m_approvalRating;
};

public class ApprovalRatingManager : MonoSingleton<ApprovalRatingManager> 
{
	[System.Serializable]
	public class ApprovalLevel
	{
		public Sprite m_sprite;
		public int m_ratingThreshold;
		public float m_riotsFrequencyFactor;
	};

	private float m_nextCheckTime = 0.0f;
	/// <summary>
	/// Kept as a float so that capped steps can be fractional; GetRating and the level lookup see
	/// the rounded value.
	/// </summary>
	private float m_approvalRating = 0.0f;
	private ApprovalLevel m_approvalLevel = null;
	
	private GlobalConfig m_globalConfig = null;
	private RiotManager m_riotManager = null;
	private ResidentialManager m_residentialManager = null;
	
	public ApprovalLevel GetLevel() 
	{
		return m_approvalLevel;
	}

	public Sprite GetSprite() 
	{
		return m_approvalLevel.m_sprite;
	}
	
	public int GetRating()
	{
		return Mathf.RoundToInt(m_approvalRating);
	}
	
	void Start() 
	{
		m_globalConfig = ProgressionManager.Instance.GetGlobalConfig();
		m_riotManager = MonoSingleton<RiotManager>.Instance;
		m_residentialManager = MonoSingleton<ResidentialManager>.Instance;
		
		ScheduleNextCheck();
		m_approvalRating = m_globalConfig.BaseApprovalRating;
		UpdateLevel();
	}

	private void UpdateLevel()
	{
		// On the first call from Start lastLevel is null, so the riot manager is told about a
		// change from null unless the lookup also gives null.
		ApprovalLevel lastLevel = m_approvalLevel;
		m_approvalLevel = m_globalConfig.GetApprovalLevel(GetRating());
		
		if (m_approvalLevel != lastLevel)
			if (MonoSingleton<RiotManager>.Instance)
				m_riotManager.OnApprovalStateChanged(lastLevel, m_approvalLevel);
	}

	private void ScheduleNextCheck()
	{
		m_nextCheckTime =  Time.time + m_globalConfig.ApprovalCheckTime;
	}

	private void FixedUpdate() 
	{
		if(m_nextCheckTime <= Time.time)
		{
			// Rescheduling before the check measures the interval from this tick; because
			// FixedUpdate runs on the physics step, a check can fire up to one step late.
			ScheduleNextCheck();		
			PeriodicCheck();
		}
	}

	private void PeriodicCheck()
	{
		float baseApprovalRating = m_residentialManager.AverageHappinessFactor * m_globalConfig.BaseApprovalRating;
		if (baseApprovalRating > 100)
		{
			baseApprovalRating = 100;
		}
		float auxApprovalRating = MonoSingleton<RiotManager>.Instance.GetProtesterCount() * m_globalConfig.ActiveRiotApprovalPenalty;
			auxApprovalRating += MonoSingleton<FireMgr>.Instance.GetFireCount() * m_globalConfig.ActiveFireApprovalPenalty;
			auxApprovalRating += MonoSingleton<RobberyManager>.Instance.GetRobberiesCount() * m_globalConfig.ActiveRobberyApprovalPenalty;
			auxApprovalRating += MonoSingleton<FallenCitizenManager>.Instance.GetCitizensCount() * m_globalConfig.UnsavedCitizenApprovalPenalty;

		// The current rating moves toward this target by at most MaxRatingChangePerCheck. Example:
		// current 60, target 40, limit 5 gives 55; target 62 gives 62.
		float approvalRating = Mathf.RoundToInt(baseApprovalRating - auxApprovalRating);
		if(approvalRating < m_approvalRating)
		{
			// Only the downward step is floored at zero; an upward step never passes the target,
			// whose base part is capped at 100.
			m_approvalRating -= Mathf.Min(m_approvalRating - approvalRating, m_globalConfig.MaxRatingChangePerCheck);
			if(m_approvalRating < 0)
			{
				m_approvalRating = 0;
			}
		}
		else
		{
			m_approvalRating += Mathf.Min(approvalRating - m_approvalRating, m_globalConfig.MaxRatingChangePerCheck);
		}

		UpdateLevel();
	}

	public ApprovalRatingSavingData Save()
	{
		ApprovalRatingSavingData fsd = new ApprovalRatingSavingData();
		fsd.m_approvalRating = m_approvalRating;
		return fsd;
	}
	
	/// <summary>
	/// Only the rating is restored, and the check timer keeps the schedule set in Start;
	/// UpdateLevel notifies the riot manager if the loaded rating falls in another level.
	/// </summary>
	public void Load(ApprovalRatingSavingData fsd)
	{
		m_approvalRating = fsd.m_approvalRating;
		UpdateLevel();
	}
}
}
