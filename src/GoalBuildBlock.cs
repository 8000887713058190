/*
 * Goal to build a number of blocks of one type and level. CreateTracker picks a target count and
 * gives it to a GoalTrackerBuildBlock. That tracker's OnStart records MainLoop's current count as
 * a baseline and subscribes to block creation. In automatic mode each progress check measures
 * growth over that baseline; in manual mode, switched on by SetupManualCount, the count comes only
 * from UpdateCount. Reaching the target reports completion and unsubscribes, and
 * GetGoalDescription builds localized singular or plural text.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalBuildBlock", menuName = "BalancityGoals/BuildBlock")]
    public class GoalBuildBlock : GoalBase
    {

        [Header("Goal Parameters")]
        public BlockType m_blockType;
        public int m_level;

        [Header("Goal Optional Parameters")]
        public string m_overrideDescriptionId;
        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalTracker CreateTracker()
        {
            // Unity's integer Random.Range excludes its upper bound, so min 2 and max 5 yield 2 to
            // 4. Equal bounds, as in the defaults of 1, yield exactly that value.
            return new GoalTrackerBuildBlock(this, m_blockType, m_level, Random.Range(m_countMin, m_countMax), m_overrideDescriptionId);
        }
        
        [System.Serializable]
        public class GoalTrackerBuildBlock : GoalTracker, BaseBlock.ICreateBlockCallBack
        {
            [SerializeField] public BlockType m_blockType;
            [SerializeField] private int m_level;
            [SerializeField] private int m_targetCount;
            [SerializeField] private int m_count;
            [SerializeField] private int m_previousCount;
            [SerializeField] private int m_startCount;
            /// <summary>
            /// Private and not marked SerializeField, so Unity's serializer skips these two; only
            /// the constructor and SetupManualCount set them.
            /// </summary>
            private string m_overrideDescriptionId;
            private bool m_manualCount = false;

            public GoalTrackerBuildBlock(GoalBase goalBase, BlockType type, int level, int count, string overrideDescription) : base(goalBase)
            {
                m_level = level;
                m_targetCount= count;
                m_blockType = type;
                m_count = 0;
                m_previousCount = 0;
                m_overrideDescriptionId = overrideDescription;
            }

            ~GoalTrackerBuildBlock()
            {
                BaseBlock.UnregisterCreateBlockCallBack(this);
            }

            public override void OnStart()
            {
                // Must run before progress checks, because CheckWinningConditions subtracts this
                // baseline so that blocks present at start don't count.
                m_startCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_blockType, m_level);
                BaseBlock.RegisterCreateBlockCallBack(this);
            }

            public void OnBlockCreated(BlockType type, int blockLevel, BaseBlock blockCreated)
            {
                // In manual mode only UpdateCount sets the count, so block creation events are
                // ignored.
                if(m_manualCount)
                {
                    return;
                }

                if (type == m_blockType && blockLevel == m_level)
                {
                    // In automatic mode the next CheckWinningConditions overwrites m_count from
                    // MainLoop's totals, so this increment holds only until then.
                    m_count++;

                    if(type == BlockType.SpecialBuilding)
                    {
                        if(LevelConfig.Instance!=null && LevelConfig.Instance.m_isFreeBuildLevel)
                        {
                            GoalsManager.Instance.BlockUpdatesFor(2.0f);
                            Debug.Log("Block Created! (level:"+m_level);
                            // Level 0 sets MaxGoals to 2, and level 1 or higher ends at 3 because
                            // the second test overrides the first. A negative level changes
                            // nothing.
                            if (m_level >= 0)
                            {
                                ProgressionManager.Instance.MaxGoals = 2;
                            }

                            if (m_level >= 1)
                            {
                                ProgressionManager.Instance.MaxGoals = 3;
                            }
                        }
                    }

                }
            }

            /// <summary>
            /// Replaces the target, block type and level and turns on manual counting. m_count
            /// keeps its current value until UpdateCount is called.
            /// </summary>
            public void SetupManualCount(int target, BlockType blockType, int blockLevel)
            {
                Debug.Log("SET MANUAL BUILD !!!!!!!!!!!!!!!!!!!!!!!");
                m_manualCount = true;
                m_targetCount = target;
                m_blockType = blockType;
                m_level = blockLevel;
            }

            public void UpdateCount(int count)
            {
                m_count = count;
            }

            protected override EGoalProgress CheckWinningConditions()
            {

                if(m_manualCount)
                {
                }
                else
                {
                    // Example: a baseline of 3 with 5 blocks now gives m_count 2. If blocks were
                    // removed so only 1 remains, the difference is negative and is clamped to 0.
                    int target = m_startCount + m_targetCount;
                    int count = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_blockType, m_level);
                    m_count = count - m_startCount;

                    if(m_count < 0 )
                    {
                        m_count = 0;
                    }
                }


                // Completion unregisters the creation callback. UpdateGoalProgress stops calling
                // this method after JustCompleted.
                if(m_count>=m_targetCount)
                {
                    BaseBlock.UnregisterCreateBlockCallBack(this);
                    return EGoalProgress.JustCompleted;
                }
                else if(m_count>m_previousCount)
                {
                    // m_previousCount holds the highest count reported so far. A drop followed by
                    // a regain to that same value reports Playing, not JustProgressed.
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
                if(!string.IsNullOrEmpty(m_overrideDescriptionId))
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation(m_overrideDescriptionId);
                }

                string key = string.Empty;

                // Targets of 0 or 1 use singular terms and the singular block name. Larger targets
                // use plural terms, where [COUNT] is replaced too.
                if (m_targetCount < 2)
                {
                    switch (m_blockType)
                    {
                        case BlockType.SpecialBuilding:
                            {
                                key = "goal_buildblock_build_the_singlular";
                                break;
                            }
                        case BlockType.Tree:
                            {
                                key = "goal_buildblock_plant_singlular";
                                break;
                            }
                        default:
                            {
                                key = "goal_buildblock_build_a_singlular";
                                break;
                            }
                    }

                    string loc = I2.Loc.LocalizationManager.GetTermTranslation(key);
                    return loc.Replace("[BLOCKTYPE]", BaseBlock.GetBlockName(m_blockType, m_level, false));
                }
                else
                {
                    // SpecialBuilding has its own singular term but no plural one, so in plural it
                    // falls to the generic build term.
                    switch (m_blockType)
                    {
                        case BlockType.Tree:
                            {
                                key = "goal_buildblock_plant_plural";
                                break;
                            }
                        default:
                            {
                                key = "goal_buildblock_build_plural";
                                break;
                            }
                    }

                    string loc = I2.Loc.LocalizationManager.GetTermTranslation(key);
                    loc = loc.Replace("[COUNT]", m_targetCount.ToString());
                    return loc.Replace("[BLOCKTYPE]", BaseBlock.GetBlockName(m_blockType, m_level, true));
                }
            }
        }
    }
}
