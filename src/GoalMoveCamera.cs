/*
 * Defines a goal that completes once the level's camera step reports itself ready, with a fixed
 * localized description and no progress text.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewMoveCamera", menuName = "BalancityGoals/MoveCamera")]
    public class GoalMoveCamera : GoalBase
    {
        public override GoalBase.GoalTracker CreateTracker()
        {
            return new GoalTrackerMoveCamera(this);
        }

        public class GoalTrackerMoveCamera : GoalTracker
        {

            public GoalTrackerMoveCamera(GoalBase goalBase) : base(goalBase)
            {
            }

            public override void OnStart()
            {
            }
            protected override EGoalProgress CheckWinningConditions()
            {
                float crtHeight = MainLoop.Instance.MaxHeight;
                // Only this readiness flag decides the result, so the goal never reports partial
                // progress.
                if (LevelScript.WaitCameraStep.Ready) // Camera moved enough
                {
                    return EGoalProgress.JustCompleted;
                }
                return EGoalProgress.Playing;
            }

            /// <summary>
            /// An empty string means there is no progress counter to show.
            /// </summary>
            public override string GetProgressDescription()
            {
                return string.Empty;
            }

            public override string GetGoalDescription()
            {
                return I2.Loc.LocalizationManager.GetTermTranslation("goal_zoom_camera");
            }
        }
    }
}
