/*
 * Defines a goal to raise the game's maximum height above a target, plus its tracker.
 * CreateTracker records the current maximum height as the start and picks a random target between
 * the asset's two bounds. Each check reads the live maximum height from MainLoop, reports
 * completion once it passes the target, and otherwise reports progress in steps of a quarter of
 * the target. The target is an absolute height, not an amount above the start.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenuAttribute(fileName = "ScriptableData/Goals/NewHeightGoal", menuName = "BalancityGoals/ReachHeight")]
    public class GoalReachHeight : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetHeight;
        public float m_maxTargetHeight;



        public override GoalBase.GoalTracker CreateTracker()
        {
            return new GoalTrackerReachHeight(this, MainLoop.Instance.MaxHeight, UnityEngine.Random.Range(m_minTargetHeight, m_maxTargetHeight));
        }

        [System.Serializable]
        public class GoalTrackerReachHeight : GoalTracker
        {
            public float m_heightStart;
            public float m_heightTarget;
            /// <summary>
            /// Height at which progress was last reported; it starts at 0, not at the start height.
            /// </summary>
            public float m_heightLastProgress;

            public GoalTrackerReachHeight(GoalBase goalBase, float start, float target) : base(goalBase)
            {
                m_heightStart = start;
                m_heightTarget = target;
                m_heightStart = start;
            }

            public override void OnStart()
            {
            }
            /// <summary>
            /// Completion needs the height to be strictly above the target. Otherwise progress
            /// needs a gain of more than 25% of the target since the last report. With target 200:
            /// a height of 51 reports progress and sets the mark to 51, then 90 only gains 39 and
            /// stays Playing, then 102 gains 51 and reports progress again.
            /// </summary>
            protected override EGoalProgress CheckWinningConditions()
            {
                float currentHeight = MainLoop.Instance.MaxHeight;
                if (currentHeight > m_heightTarget)
                {
                    Debug.Log("COMPLETED!!!");
                    return EGoalProgress.JustCompleted;
                }
                else if ((currentHeight - m_heightLastProgress) > (m_heightTarget * 0.25f))
                {
                    Debug.Log("PROGRESS!!!:" + (currentHeight - m_heightLastProgress) + " Bigger than" + (m_heightTarget - m_heightStart) );
                    m_heightLastProgress = currentHeight;
                    return EGoalProgress.JustProgressed;
                }
                return EGoalProgress.Playing;
            }

            /// <summary>
            /// "#,#" groups thousands under the invariant culture, so 1234.6 shows as "1,235". It
            /// gives an empty string for zero, which is why non-positive heights are written as
            /// "0".
            /// </summary>
            public override string GetProgressDescription()
            {
                return (MainLoop.Instance.MaxHeight > 0 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", MainLoop.Instance.MaxHeight) : "0") + "m" +
                    "/" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", m_heightTarget) + "m";
            }

            public override string GetGoalDescription()
            {
                 string desc = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_height");
                // The target goes in through plain float ToString, not the grouped format used in
                // the progress text.
                return desc.Replace("[TARGET]", m_heightTarget.ToString());
            }
        }
    }
}
