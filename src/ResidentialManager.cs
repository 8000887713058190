/*
 * Each update from the main loop recounts the city's population from the residential blocks and
 * derives an average happiness ratio from their default populations. It also raises the shared
 * maximum height from the sprite tops of populated blocks and spawns falling citizens from
 * populated blocks that move fast while tilted. A block passed to SetPUSelectedBlock is left out
 * of the height check for two seconds. When the total changes, a timed counter eases the displayed
 * population toward the new value, and the build buttons are checked again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    // Tracks the population of the residential blocks and the height of the city
    public class ResidentialManager : MonoSingleton<ResidentialManager>
    {
        // Total ammount of the population in the city
        private int m_totalPopulation = 0;
        
        /// <summary>
        /// Actual population divided by default population over all residential blocks, or 1 when
        /// the default total is zero.
        /// </summary>
        private float m_averageHappinessFactor;

        private BaseBlock m_puSelectedBlock = null;
        public float m_puSelectedBlockTime;

        // Simulated total population, smooth growth with time
        private TimedCounter m_totalPopulationCounter = new TimedCounter();

        // Return total population
        public int TotalPopulationVisual
        {
            get
            {
                // Reads the eased counter at the current time, so this value can lag behind
                // TotalPopulationReal for a while after the population changes.
                return m_totalPopulationCounter.GetRound(Time.time);
            }
        }

        // Get total population
        public int TotalPopulationReal
        {
            get
            {
                return m_totalPopulation;
            }
        }

        public float AverageHappinessFactor
        {
            get
            {
                return m_averageHappinessFactor;
            }
        }

        // Called at the start of the script
        private void Start()
        {
            BlocksSetup bs = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();
            // Get residential maximum level
            int maxLevels = bs.GetBlockTypeSetup(BlockType.Residential).m_levels.Length;
        }

        // Update called by main loop
        public void UpdateResidentialState(LinkedList<BaseBlock> blockList)
        {
            int lastPop = m_totalPopulation;
            // The old total is kept in lastPop so that a change can be detected and eased after
            // the loop.
            m_totalPopulation = 0;

            float newMaxHeight = MonoSingleton<MainLoop>.Instance.MaxHeight;
            FallenCitizenManager fallenCitizenManager = MonoSingleton<FallenCitizenManager>.Instance;
            int defaultTotal = 0;

            foreach (var bbase in blockList)
            {
                // The direct cast needs every block in this list to be Residential; any other
                // block type throws.
                Residential r = (Residential)bbase;
                int bp = r.CalculatePopulation();
                defaultTotal += r.GetDefaultPopulation();

                if (bp > 0)
                {
                    m_totalPopulation += bp;

                    float top = 0;
                    SpriteRenderer sr = r.GetComponent<SpriteRenderer>();
                    if (sr != null)
                        top = sr.bounds.max.y;
                    else
                    {
                        top = r.transform.position.y;
                    }

                    // A block selected within the last two seconds does not count toward the
                    // height, so that block cannot raise the recorded maximum while it is
                    // selected.
                    if (GetPUSelectedBlock() != bbase)
                    {
                        float blockHeight = MainLoop.WorldPosToGameHeight(top);
                        if (blockHeight > newMaxHeight)
                            newMaxHeight = blockHeight;
                    }

                    float speed = r.GetSpeed();
                    // A citizen spawns only if the block is faster than the manager's speed
                    // threshold and more rotated than its angle threshold. It starts with half the
                    // block's velocity.
                    if (speed > fallenCitizenManager.m_blockSpeedThresholdToSpawn && r.IsMoreRotatedThan(fallenCitizenManager.m_blockAngleThresholdToSpawn))
                    {
                        fallenCitizenManager.SpawnCitizenAtPos(r.transform.position, r.GetVelocity() * 0.5f, null);
                    }
                }
            }

            if (defaultTotal == 0)
            {
                m_averageHappinessFactor = 1;
            }
            else
            {
                // For example, 150 actual residents against 200 default gives 0.75. The float cast
                // avoids integer division, which would give 0.
                m_averageHappinessFactor = m_totalPopulation / (float)defaultTotal;
            }

            // The int cast truncates the height, so 12.9 is stored as 12.
            MonoSingleton<MainLoop>.Instance.MaxHeight = (int)newMaxHeight;
            if (MonoSingleton<LevelConfig>.Instance.m_useMaxHeight)
                MonoSingleton<ScenarioBasics>.Instance.CheckHeightAchievements((int)newMaxHeight);

            if (lastPop != m_totalPopulation)
            {
                // The counter eases from the previous total to the new one, starting at the
                // current time.
                m_totalPopulationCounter.Set(lastPop, m_totalPopulation, 1, Time.time);

                Debug.Log("New population is:" + m_totalPopulation + "   average happiness: " + m_averageHappinessFactor);

                MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable();
            }
        }

        // Update visual state of the residential blocks
        public void UpdateVisualState(LinkedList<BaseBlock> blockList)
        {
            foreach (var bbase in blockList)
            {
                Residential r = (Residential)bbase;
                r.UpdateVisualState();
            }
        }

        public void SetPUSelectedBlock(BaseBlock bb)
        {
            m_puSelectedBlock = bb;
            m_puSelectedBlockTime = Time.time;
        }

        public BaseBlock GetPUSelectedBlock()
        {
            // The selection expires two seconds after SetPUSelectedBlock; after that, this returns
            // null even though the field still holds the block.
            if (Time.time - m_puSelectedBlockTime < 2)
                return m_puSelectedBlock;

            return null;
        }
    }
}
