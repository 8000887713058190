/*
 * Goal to destroy a number of chopper targets of one ChopperTarget.Type. The tracker registers
 * with ChopperTarget in OnStart and counts each OnTargetDestroyed call. Its CheckWinningConditions
 * turns that count into progress states and unregisters once the target is met.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalBuildBlock", menuName = "BalancityGoals/GoalKillChopperTarget")]
    public class GoalKillChopperTarget : GoalBase
    {
        public ChopperTarget.Type m_type;
        [Header("Goal Optional Parameters")]
        public string m_localizationKey;
        [Header("Goal Parameters")]
        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalTracker CreateTracker()
        {
            // As with the integer Random.Range elsewhere, the upper bound is excluded unless it
            // equals the lower bound.
            return new GoalTrackerKillChopperTarget(this, Random.Range(m_countMin, m_countMax), m_type, m_localizationKey);
        }

        [System.Serializable]
        public class GoalTrackerKillChopperTarget : GoalTracker, ChopperTarget.IChopperTargetDestroyedCallBack
        {            
            [SerializeField] private int m_targetCount;
            [SerializeField] private int m_count;
            [SerializeField] private int m_previousCount;            
            [SerializeField] private ChopperTarget.Type m_type;
            /// <summary>
            /// Not marked SerializeField, so Unity's serializer leaves it out, and
            /// GetGoalDescription then falls back to the built-in text.
            /// </summary>
            private string m_localizationKey;            

            public GoalTrackerKillChopperTarget(GoalBase goalBase, int count, ChopperTarget.Type type, string overrideDescription) : base(goalBase)
            {
                m_targetCount = count;
                m_count = 0;
                m_previousCount = 0;
                m_localizationKey = overrideDescription;
                m_type = type;
            }

            ~GoalTrackerKillChopperTarget()
            {
                ChopperTarget.UnregisterTargetDestroyedCallBack(this);
            }


            public void OnTargetDestroyed()
            {                
                // Every callback adds one. The tracker does no type check of its own; it exposes
                // its type to ChopperTarget through the interface's GetType.
                m_count++;                
                Debug.Log("Fire put down!" + m_count);
            }

            /// <summary>
            /// An explicit interface implementation, reachable only through the interface, so it
            /// does not clash with object.GetType on the tracker.
            /// </summary>
            ChopperTarget.Type ChopperTarget.IChopperTargetDestroyedCallBack.GetType()
            {
                return m_type;
            }

            public override void OnStart()
            {
                ChopperTarget.RegisterTargetDestroyedCallBack(this);
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                // Reaching the target unregisters the callback, so no further destructions are
                // counted after completion.
                if (m_count >= m_targetCount)
                {
                    ChopperTarget.UnregisterTargetDestroyedCallBack(this);
                    return EGoalProgress.JustCompleted;
                }
                else if (m_count > m_previousCount)
                {
                    // Records the highest count reported, so each rise past it yields
                    // JustProgressed once.
                    m_previousCount = m_count;
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }

            public override string GetProgressDescription()
            {
                return m_count + "/" + m_targetCount;
            }

            public override string GetGoalDescription()
            {
                // The [TARGET] placeholder in the localized term is replaced with the target
                // count.
                if (!string.IsNullOrEmpty(m_localizationKey))
                {
                    string loc = I2.Loc.LocalizationManager.GetTermTranslation(m_localizationKey);
                    return loc.Replace("[TARGET]", m_targetCount.ToString());
                }
                else
                {
                    // A fixed English fallback used when no localization key is set.
                    return "Extinguish " + m_targetCount + " Fires";
                }               
            }
        }
    }
}
