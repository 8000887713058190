/*
 * Defines a goal that needs both a maximum height and a real population target, plus its tracker.
 * CreateTracker records the current height and population as start values and picks each target at
 * random between its asset bounds. Each check reads MainLoop's maximum height and
 * ResidentialManager's real population. It completes when both reach their targets, and otherwise
 * reports progress when either one has moved forward by a quarter of its target. The two progress
 * marks are kept apart, so each metric advances at its own pace.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenuAttribute(fileName = "ScriptableData/Goals/NewHeightGoal", menuName = "BalancityGoals/ReachHeightPeople")]
    public class GoalReachHeightPeople : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetHeight;
        public float m_maxTargetHeight;

        public float m_minTargetPopulation;
        public float m_maxTargetPopulation;



        /// <summary>
        /// The float overload of Random.Range includes both bounds, so each target can land
        /// anywhere from min to max.
        /// </summary>
        public override GoalBase.GoalTracker CreateTracker()
        {
            return new GoalTrackerReachHeightPeople(this, MainLoop.Instance.MaxHeight, UnityEngine.Random.Range(m_minTargetHeight, m_maxTargetHeight),
                                                    ResidentialManager.Instance.TotalPopulationReal, 
                                                    UnityEngine.Random.Range(m_minTargetPopulation, m_maxTargetPopulation));
        }

        [System.Serializable]
        public class GoalTrackerReachHeightPeople : GoalTracker
        {
            public float m_heightStart;
            public float m_heightTarget;
            public float m_heightLastProgress;

            public float m_populationStart;
            public float m_populationTarget;
            public float m_populationLastProgress;

            public GoalTrackerReachHeightPeople(GoalBase goalBase, float start, float target, float peopleStart, float peopleTarget) : base(goalBase)
            {
                m_heightStart = start;
                m_heightTarget = target;
                m_heightStart = start;

                m_populationStart = peopleStart;
                m_populationTarget = peopleTarget;
                m_populationStart = peopleStart;
            }

            public override void OnStart()
            {
            }
            protected override EGoalProgress CheckWinningConditions()
            {
                float currentHeight = MainLoop.Instance.MaxHeight;
                float currentPop = ResidentialManager.Instance.TotalPopulationReal;
                // Both checks here use >=, so reaching each target exactly is enough, unlike the
                // single-metric goals, which need to go strictly above it.
                if (currentHeight >= m_heightTarget && currentPop >= m_populationTarget)
                {
                    Debug.Log("COMPLETED!!!");
                    return EGoalProgress.JustCompleted;
                }
                // Both metric checks always run before returning, so one call can move both marks.
                // With a height target of 100 and a population target of 400, going from marks 0/0
                // to 30 m and 50 people moves only the height mark to 30 and still reports
                // JustProgressed.
                bool progress = false;
                if ((currentHeight - m_heightLastProgress) > (m_heightTarget * 0.25f))
                {
                    m_heightLastProgress = currentHeight;
                    progress = true;
                }

                // Population is checked against its own mark and its own 25% threshold, regardless
                // of whether height progressed.
                if ((currentPop - m_populationLastProgress) > (m_populationTarget * 0.25f))
                {
                    m_populationLastProgress = currentPop;
                    progress = true;
                }

                if (progress)
                    return EGoalProgress.JustProgressed;

                return EGoalProgress.Playing;
            }

            /// <summary>
            /// Gives "height m/target m population/target", each grouped with "#,#". A zero current
            /// value is written as "0", since that format would otherwise leave it empty.
            /// </summary>
            public override string GetProgressDescription()
            {
                float currentPop = ResidentialManager.Instance.TotalPopulationReal;
                return (MainLoop.Instance.MaxHeight > 0 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", MainLoop.Instance.MaxHeight) : "0") + "m" +
                    "/" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", m_heightTarget) + "m " + (currentPop > 0 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", currentPop) : "0") + "/" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget);
            }

            /// <summary>
            /// Fills two separate placeholders in one localized term with the raw float text of
            /// each target.
            /// </summary>
            public override string GetGoalDescription()
            {
                string desc = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_height_popu");
                desc = desc.Replace("[TARGETHEIGHT]", m_heightTarget.ToString());
                desc = desc.Replace("[TARGETPOPULATION]", m_populationTarget.ToString());
                return desc;
            }
        }
    }
}
