/*
 * Goal assets and their runtime trackers. A GoalBase asset holds selection rules (required goals,
 * supported cities, auto-start), rewards and flags, and CreateTracker builds a GoalTracker from
 * it. The tracker keeps only the goal's id and resolves the asset again through GoalsVault. Each
 * UpdateGoalProgress call asks the subclass's CheckWinningConditions for a new state until
 * completion. CheckSelectionReqs decides whether a goal may start, and
 * CompliesWithExtraSelectionReqs lets subclasses add checks.
 */
using CodeTitans.JSon;
using System;
using UnityEngine;

namespace Balancity
{
    public abstract class GoalBase : ScriptableObject
    {
        public enum EGoalProgress
        {
            JustStarted = 0,
            Playing,
            JustProgressed,
            JustCompleted,
            Completed
        }

        [Serializable]
        public abstract class GoalTracker
        {
            [SerializeField] private string m_goalBaseId;
            [SerializeField] private EGoalProgress m_lastProgressState;


            protected abstract EGoalProgress CheckWinningConditions();
            public abstract string GetProgressDescription();
            public abstract string GetGoalDescription();
            public abstract void OnStart();

            /// <summary>
            /// Takes m_goalId at construction, so a goal whose id is still empty gives a tracker
            /// that cannot be resolved back to it by id.
            /// </summary>
            protected GoalTracker(GoalBase goalBase)
            {
                m_goalBaseId = goalBase.m_goalId;
                m_lastProgressState = EGoalProgress.JustStarted;
            }

            public string GoalBaseId
            {
                get
                {
                    return m_goalBaseId;
                }
            }

            public GoalBase GoalBase
            {
                get
                {
                    // Resolved by id on every access; only the id string is stored, not a
                    // reference to the asset.
                    return GoalsVault.Instance.GetGoalById(m_goalBaseId);
                }
            }

            public EGoalProgress LastProgressState
            {
                get
                {
                    return m_lastProgressState;
                }
            }

            public bool HasCompleted
            {
                get
                {
                    return m_lastProgressState == EGoalProgress.Completed || m_lastProgressState == EGoalProgress.JustCompleted;
                }
            }

            /// <summary>
            /// After completion has been reported, later calls turn JustCompleted into Completed
            /// without calling CheckWinningConditions again. As a result each tracker returns
            /// JustCompleted at most once.
            /// </summary>
            public EGoalProgress UpdateGoalProgress()
            {
                if (m_lastProgressState == EGoalProgress.Completed || m_lastProgressState == EGoalProgress.JustCompleted)
                {
                    m_lastProgressState = EGoalProgress.Completed;
                    return EGoalProgress.Completed;
                }

                m_lastProgressState = CheckWinningConditions();
                return m_lastProgressState;
            }

            public virtual void ManuallyEndGoal()
            {

            }
        }

        [Header("Goal Basics")]
        public string m_goalId;
        public Sprite m_icon;
                

        [Header("Goal Selection")]
        public GoalBase[] m_requiredGoals;
        public string m_supportedCities;
        public int m_priority;


        [Header("Goal Rewards")]
        public int m_rewardCoins;
        public BoosterBase m_rewardBooster;
        public GameObject m_tapActorPrefab;

        public abstract GoalTracker CreateTracker();


        public bool m_autoStart = true;
        public bool m_keepAfterSession = true;
        public float m_coolDown = -1.0f;
        public bool m_autoPickup = true;

        public void ValidateGoalId()
        {
            if (m_goalId == null || m_goalId.Length < 1)
            {
                m_goalId = GoalsVault.Instance.GetNewGoalsId(this);
            }
        }

        public bool HasRewards
        {
            get
            {
                return m_rewardCoins > 0 || m_rewardBooster != null;
            }
        }

        protected virtual bool CompliesWithExtraSelectionReqs()
        {
            return true;
        }

        /// <summary>
        /// A goal with m_autoStart off never passes, whatever its other requirements.
        /// </summary>
        public bool CheckSelectionReqs()
        {
            if(m_autoStart==false)
            {
                return false;
            }

            if (m_requiredGoals != null)
            {
                for (int i = 0; i < m_requiredGoals.Length; i++)
                {
                    // HasFinishedGoal returning a negative number counts as not finished, and
                    // every required goal must pass.
                    if (MonoSingleton<ProgressionManager>.Instance.HasFinishedGoal(m_requiredGoals[i].m_goalId) < 0)
                    {
                        return false;
                    }
                }
            }

            // This is a substring test. With "CityA,CityB" a scenario named CityB passes, and an
            // empty or null list allows every scenario.
            if (string.IsNullOrEmpty(m_supportedCities) == false && !m_supportedCities.Contains(MonoSingleton<LevelConfig>.Instance.ScenarioName))
            {
                return false;
            }

            return CompliesWithExtraSelectionReqs();
        }
    }
}
