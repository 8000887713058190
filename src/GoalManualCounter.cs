/*
 * Holds a designer-made goal whose count is supplied from outside rather than read from the game,
 * together with the tracker that judges it. CreateTracker picks a random target from the asset's
 * range and hands it, with the optional description key, to a new tracker. Other code then pushes
 * the absolute count through UpdateCount, and may change the target or description key through the
 * two setters. CheckWinningConditions compares the stored count with the target and with the last
 * count it reported as progress. The tracker's descriptions show either "count/target" or a
 * localized text with the target filled in.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalManualCounter", menuName = "BalancityGoals/ManualCounter")]
    public class GoalManualCounter : GoalBase
    {
        [Header("Goal Optional Parameters")]
        public string m_overrideDescriptionId;

        [Header("Goal Parameters")]
        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalBase.GoalTracker CreateTracker()
        {
            // The integer overload of Random.Range leaves out its upper bound, so min 2 and max 5
            // give a target of 2, 3 or 4; with both at the default 1 the target is 1.
            return new GoalTrackerManualCounter(this, UnityEngine.Random.Range(m_countMin, m_countMax), m_overrideDescriptionId);
        }

        [System.Serializable]
        public class GoalTrackerManualCounter : GoalTracker
        {
            [SerializeField]
            private int m_targetCount;
            [SerializeField]
            private int m_count;
            [SerializeField]
            private int m_previousCount;
            [SerializeField]
            private int m_startCount;

            private string m_overrideDescriptionId;

            /// <summary>
            /// The count and the last reported count both start at zero, so the first positive
            /// UpdateCount is reported as progress.
            /// </summary>
            public GoalTrackerManualCounter(GoalBase goalBase, int count, string overrideDescription) : base(goalBase)
            {
                m_targetCount = count;
                m_count = 0;
                m_previousCount = 0;
                m_overrideDescriptionId = overrideDescription;
            }

            ~GoalTrackerManualCounter()
            {
            }

            public override void OnStart()
            {
            }

            public void SetTargetCount(int target)
            {
                m_targetCount = target;
            }

            public void SetDescriptionLockKey(string id)
            {
                m_overrideDescriptionId = id;
            }

            /// <summary>
            /// Replaces the count with an absolute value rather than adding to it.
            /// </summary>
            public void UpdateCount(int count)
            {
                m_count = count;
            }
            /// <summary>
            /// Completion wins over progress, and the mark for "previous" moves only when progress
            /// is reported. With target 3: UpdateCount(1) gives JustProgressed and previous becomes
            /// 1, a second check at 1 gives Playing, and UpdateCount(3) gives JustCompleted. A
            /// count that falls is never reported, and a target of 0 completes on the first check.
            /// </summary>
            protected override EGoalProgress CheckWinningConditions()
            {
                if( m_count >= m_targetCount )
                {
                    return EGoalProgress.JustCompleted;
                }
                else if (m_count > m_previousCount)
                {
                    m_previousCount = m_count;
                    return EGoalProgress.JustProgressed;
                }
                return EGoalProgress.Playing;
            }

            public override string GetProgressDescription()
            {
                return m_count + "/" + m_targetCount;
            }

            /// <summary>
            /// With an override key, the localized term's "[COUNT]" placeholder is replaced by the
            /// target. Without one, the goal text is the same "count/target" string as the progress
            /// text.
            /// </summary>
            public override string GetGoalDescription()
            {
                if( !string.IsNullOrEmpty(m_overrideDescriptionId))
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation(m_overrideDescriptionId).Replace("[COUNT]", m_targetCount.ToString());

                }
                else
                {
                    return GetProgressDescription();
                }
            }
        }
    }
}
