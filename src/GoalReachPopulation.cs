/*
 * Defines a goal to raise the real population above a target, plus its tracker. CreateTracker
 * records the current population from ResidentialManager as the start and picks a random target
 * between the asset's bounds. Each check reads the live population, completes once it is strictly
 * above the target, and otherwise reports progress in steps of a quarter of the target. The
 * descriptions show the target with grouped thousands.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewPopulationGoal", menuName = "BalancityGoals/ReachPopulation")]
    public class GoalReachPopulation : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetPopulation;
        public float m_maxTargetPopulation;

        public override GoalBase.GoalTracker CreateTracker()
        {
            return new GoalTrackerReachPopulation(this, ResidentialManager.Instance.TotalPopulationReal, UnityEngine.Random.Range(m_minTargetPopulation, m_maxTargetPopulation));
        }

        [System.Serializable]
        public class GoalTrackerReachPopulation : GoalTracker
        {

            public float m_populationStart;
            public float m_populationTarget;
            public float m_populationLastProgress;

            public GoalTrackerReachPopulation(GoalBase goalBase, float start, float target) : base(goalBase)
            {
                m_populationStart = start;
                m_populationTarget = target;
                m_populationStart = start;
            }

            public override void OnStart()
            {
            }
            /// <summary>
            /// The progress mark starts at 0, so with a target of 1000 the first report needs more
            /// than 250 people. After a report at 260, the next one needs more than 510.
            /// </summary>
            protected override EGoalProgress CheckWinningConditions()
            {
                float currentPopulation = ResidentialManager.Instance.TotalPopulationReal;
                // A population exactly equal to the target does not complete the goal; it has to
                // be exceeded.
                if (currentPopulation > m_populationTarget)
                {
                    Debug.Log("COMPLETED!!!");
                    return EGoalProgress.JustCompleted;
                }
                else if ((currentPopulation - m_populationLastProgress) > (m_populationTarget * 0.25f))
                {
                    Debug.Log("PROGRESS!!!:" + (currentPopulation - m_populationLastProgress) + " Bigger than" + (m_populationTarget - m_populationStart));
                    m_populationLastProgress = currentPopulation;
                    return EGoalProgress.JustProgressed;
                }
                return EGoalProgress.Playing;
            }

            /// <summary>
            /// Gives "current/target" with thousands grouped; zero or less is written as "0",
            /// because "#,#" leaves zero empty.
            /// </summary>
            public override string GetProgressDescription()
            {
                float currentPopulation = ResidentialManager.Instance.TotalPopulationReal;
                return (currentPopulation > 0 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", currentPopulation) : "0") +
                    "/" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget);
            }

            public override string GetGoalDescription()
            {
                string desc = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_population");
                // Unlike the height goals, the target here is formatted with grouping before it
                // replaces "[TARGET]".
                return desc.Replace("[TARGET]", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget));
            }
        }
    }
}
