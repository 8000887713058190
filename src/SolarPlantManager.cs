/*
 * Tracks blocks that catch fire again after a fire goes out. Each registered block gets an
 * OverHeatBlock that waits while the block burns. Once the fire is out it counts heatingTime
 * seconds, showing smoke and a white-to-yellow tint, then restarts the fire through FireMgr.
 * UpdateBurningBlocks has to be called each frame to advance them, and it drops entries whose
 * block was destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{

    public class SolarPlantManager : MonoSingleton<SolarPlantManager>
    {
        private class OverHeatBlock
        {
            private enum State
            {
                Heating,
                Burning
            };

            private BaseBlock m_block;
            private State m_state;
            private float m_heatStartTime;
            private float m_heatingTime;
            private GameObject m_smokeParticle;

            /// <summary>
            /// Starts in Burning, so the heating countdown begins only after the block's current
            /// fire has gone out.
            /// </summary>
            public OverHeatBlock(BaseBlock block, float heatingTime)
            {
                m_block = block;
                m_heatStartTime = Time.time;
                m_heatingTime = heatingTime;
                m_state = State.Burning;
            }

            public BaseBlock GetBlock()
            {
                return m_block;
            }

            public bool Update()
            {
                // Unity's == is also true for a destroyed block, so a false return tells the
                // manager to drop this entry.
                if (m_block == null)
                {
                    return false;
                }

                switch (m_state)
                {
                    case State.Heating:
                        UpdateHeating();
                        break;
                    case State.Burning:
                        UpdateBurning();
                        break;
                }
                return true;
            }

            private void UpdateBurning()
            {
                if (m_block.IsInFire() == false)
                {
                    // The timer restarts each time the fire goes out, so every heating phase lasts
                    // the full heatingTime.
                    m_heatStartTime = Time.time;
                    m_state = State.Heating;
                }
            }

            private void UpdateHeating()
            {
                // Fraction of heating done: with heatingTime 10 and 5 s elapsed it is 0.5, so the
                // tint is halfway to yellow.
                float heatingProgress = (Time.time - m_heatStartTime) / m_heatingTime;
                if (heatingProgress >= 1.0f)//fire outbreak!
                {
                    // Smoke and tint are cleared before the new fire starts; the block then waits
                    // in Burning for that fire to end, so the cycle repeats.
                    StopHeating();
                    m_state = State.Burning;
                    MonoSingleton<FireMgr>.Instance.StartFireAtBlock(m_block);
                    return;
                }

                //set smoke particle position
                if (m_smokeParticle == null)
                {
                    GlobalConfig config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
                    m_smokeParticle = GameObject.Instantiate(config.GetUIReferences().m_solarPlantHeatingFx);
                }
                m_smokeParticle.transform.position = m_block.GetWorldPivot();

                //set color
                m_block.SetColor(Color.Lerp(Color.white, Color.yellow, heatingProgress));
            }

            public void StopHeating()
            {
                //set color
                if (m_block != null)
                {
                    m_block.RestoreColor();
                }

                if (m_smokeParticle != null)
                {
                    GameObject.Destroy(m_smokeParticle);
                    m_smokeParticle = null;
                }
            }
        };

        private LinkedList<OverHeatBlock> m_burningBlocks = new LinkedList<OverHeatBlock>();

        public void UpdateBurningBlocks()
        {
            OverHeatBlock removeBlock = null;

            // Invalid entries are removed after the loop because the list can't change while
            // foreach enumerates it; each call removes one entry, the last invalid one found.
            foreach (OverHeatBlock block in m_burningBlocks)
            {
                bool validBlock = block.Update();
                if (validBlock == false)
                {
                    removeBlock = block;
                }
            }

            if (removeBlock != null)
            {
                UnregisterBurningBlock(removeBlock);
            }
        }

        public void RegisterBurningBlock(BaseBlock block, float heatingTime)
        {
            m_burningBlocks.AddLast(new OverHeatBlock(block, heatingTime));
        }

        private void UnregisterBurningBlock(OverHeatBlock block)
        {
            block.StopHeating();
            m_burningBlocks.Remove(block);
        }

        /// <summary>
        /// Linear search by block; when the same block is registered twice, the last matching entry
        /// is removed.
        /// </summary>
        public void UnregisterBurningBlock(BaseBlock block)
        {
            OverHeatBlock found = null;
            foreach (OverHeatBlock overHeatBlock in m_burningBlocks)
            {
                if (overHeatBlock.GetBlock() == block)
                {
                    found = overHeatBlock;
                }
            }

            if (found != null)
            {
                UnregisterBurningBlock(found);
            }
        }
    };
}
