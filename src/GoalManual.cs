/*
 * Goal completed only by code. Its tracker reports Playing until ManuallyEndGoal sets m_finished,
 * then JustCompleted on the next progress update, and Completed after that through the base class.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalManual", menuName = "BalancityGoals/GoalManual")]
    public class GoalManual : GoalBase
    {
        [Header("Goal Parameters")]
        public string m_localizationDescriptionKey;

        public override GoalTracker CreateTracker()
        {
            return new GoalTrackerManual(this, m_localizationDescriptionKey);
        }
        
        [System.Serializable]
        public class GoalTrackerManual : GoalTracker
        {
            private string m_localizationKey;
            /// <summary>
            /// Private and not marked SerializeField, so Unity's serializer skips it. A restored
            /// tracker's completion rests on the base class's serialized m_lastProgressState.
            /// </summary>
            private bool m_finished;

            public GoalTrackerManual(GoalBase goalBase, string overrideDescription) : base(goalBase)
            {
                m_localizationKey = overrideDescription;
            }

            ~GoalTrackerManual()
            {

            }

            public override void OnStart()
            {

            }

            /// <summary>
            /// Only sets the flag; completion is reported on the next UpdateGoalProgress call, not
            /// here.
            /// </summary>
            public override void ManuallyEndGoal()
            {
                Debug.Log("FINITO!");
                m_finished = true;
            }

            protected override EGoalProgress CheckWinningConditions()
            {

                if(m_finished)
                {
                    return EGoalProgress.JustCompleted;
                }

                return EGoalProgress.Playing;
            }

            /// <summary>
            /// This goal has no numeric progress, so the progress text is empty.
            /// </summary>
            public override string GetProgressDescription()
            {
                return string.Empty;
            }

            public override string GetGoalDescription()
            {
                if (!string.IsNullOrEmpty(m_localizationKey))
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation(m_localizationKey);
                }
                else
                {
                    // A visible placeholder shown when the asset has no description key.
                    return "-- Missing key --";
                }
            }
        }
    }
}
