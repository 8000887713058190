using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// The HUD holder of the goal panels (the HudGoalDescription objects below it). GoalsManager
    /// gives each goal a free panel and tells it about progress and completion; the open button
    /// shows or hides every panel in use.
    /// </summary>
    public class HudGoalsContainer : MonoBehaviour
    {
        private HudGoalDescription[] m_descriptions;
        /// <summary>
        /// The goal each panel shows, null for a free panel.
        /// </summary>
        private GoalBase.GoalTracker[] m_trackers;
        /// <summary>
        /// Game time until which the panels opened by the open button stay open.
        /// </summary>
        private float m_openUntil = 0.0f;

        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Finds the panels the first time they are needed and clears them.
        /// </summary>
        private void Init()
        {
            if (m_descriptions != null)
            {
                return;
            }

            m_descriptions = GetComponentsInChildren<HudGoalDescription>(true);
            m_trackers = new GoalBase.GoalTracker[m_descriptions.Length];
            foreach (HudGoalDescription description in m_descriptions)
            {
                description.Setup(null, null, this);
            }
        }

        private int IndexOf(GoalBase.GoalTracker tracker)
        {
            Init();
            for (int i = 0; i < m_trackers.Length; i++)
            {
                if (m_trackers[i] == tracker)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Shows the goal on a panel that is free or has finished; without one the goal is not
        /// shown.
        /// </summary>
        public void AddGoal(GoalBase goal, GoalBase.GoalTracker tracker)
        {
            Init();
            for (int i = 0; i < m_descriptions.Length; i++)
            {
                if (m_trackers[i] == null || m_descriptions[i].HasFinished())
                {
                    m_trackers[i] = tracker;
                    m_descriptions[i].Setup(goal, tracker, this);
                    m_descriptions[i].ShowGoalDescription();
                    return;
                }
            }
            Debug.Log("No free goal panel for " + tracker.GoalBaseId);
        }

        /// <summary>
        /// Clears the goal's panel at once, without the achieved sequence or its reward.
        /// </summary>
        public void RemoveGoal(GoalBase.GoalTracker tracker)
        {
            int i = IndexOf(tracker);
            if (i >= 0)
            {
                m_trackers[i] = null;
                m_descriptions[i].Setup(null, null, this);
            }
        }

        public void ShowProgression(GoalBase.GoalTracker tracker)
        {
            int i = IndexOf(tracker);
            if (i >= 0)
            {
                m_descriptions[i].ShowProgression();
            }
        }

        /// <summary>
        /// Plays the achieved sequence on the goal's panel; the panel pays the goal's coins.
        /// </summary>
        public void ShowAchieved(GoalBase.GoalTracker tracker)
        {
            int i = IndexOf(tracker);
            if (i >= 0)
            {
                m_descriptions[i].ShowAchieved();
            }
        }

        /// <summary>
        /// True while the goal has a panel that has not finished.
        /// </summary>
        public bool IsShowing(GoalBase.GoalTracker tracker)
        {
            int i = IndexOf(tracker);
            return i >= 0 && !m_descriptions[i].HasFinished();
        }

        /// <summary>
        /// True while the goal's panel is showing and has not handed out the reward.
        /// </summary>
        public bool IsRewardPending(GoalBase.GoalTracker tracker)
        {
            int i = IndexOf(tracker);
            return i >= 0 && !m_descriptions[i].HasFinished() && !m_descriptions[i].HasDeliveredReward();
        }

        /// <summary>
        /// Refreshes the texts of every panel in use (after a level step changed a goal's target or
        /// text).
        /// </summary>
        public void UpdateDescriptions()
        {
            Init();
            for (int i = 0; i < m_descriptions.Length; i++)
            {
                if (m_trackers[i] != null)
                {
                    m_descriptions[i].UpdateDescription();
                }
            }
        }

        /// <summary>
        /// The open button of any panel: opens every panel in use, or closes them when they are
        /// still open from the last tap.
        /// </summary>
        public void OnTapOpenButton()
        {
            Init();
            bool close = Time.time < m_openUntil;
            m_openUntil = 0.0f;
            for (int i = 0; i < m_descriptions.Length; i++)
            {
                if (m_trackers[i] == null)
                {
                    continue;
                }

                HudGoalDescription description = m_descriptions[i];
                if (close)
                {
                    description.CloseFromContainer();
                }
                else
                {
                    description.OpenFromContainer();
                    m_openUntil = Mathf.Max(m_openUntil, Time.time + description.m_showAllTime + description.m_showAtStartWaitTime);
                }
            }
        }

        /// <summary>
        /// Game over: every panel in use closes; one caught in its achieved sequence pays its
        /// reward first.
        /// </summary>
        public void EndOfGameSession()
        {
            Init();
            for (int i = 0; i < m_descriptions.Length; i++)
            {
                if (m_trackers[i] != null && !m_descriptions[i].HasFinished())
                {
                    m_descriptions[i].EndOfGameSession();
                }
            }
        }
    }
}
