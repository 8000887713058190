using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    // Check for blocks that can be merged and try to merge the if conditions are met
    internal class MergeBlocks
    {
        /// <summary>
        /// Only the first collider found at a point is examined.
        /// </summary>
        private static Collider2D[] s_results = new Collider2D[1];

        // How many times to check overlaps per frame for new block
        private const int MaxOverlapTests = 10;

        // Check blocks from this iterator - that will change each frame for better ballance of the processing
        private int m_chckIndx = 0;
        /// <summary>
        /// Counts point tests in this call. Once it passes MaxOverlapTests the scan ends and
        /// resumes next frame from m_chckIndx.
        /// </summary>
        private int m_overlapTests = 0;

        // List which keeps the tested neighbours (non-alloc)
        private static BaseBlock[] s_neighbours = null;

        // Main function it will check for blocks whic can merge and it will merge them
        public void CheckBlocksThatCanMerge(LinkedList<BaseBlock> blockList)
        {
            // The index wraps when the list has shrunk or the end has been reached.
            if (m_chckIndx >= blockList.Count)
                m_chckIndx = 0;

            m_overlapTests = 0;
            
            int pos = m_chckIndx;
            foreach (var bb in blockList)
            {
                if (pos > 0)
                {
                    pos--;
                    continue;
                }
                
                if (bb.CanMerge())
                {
                    // At most one merge happens per call, because a merge destroys blocks that are
                    // in this list.
                    if (MergeBlockWithNeighbours(bb))
                        return;
                }

                // The index advances only past blocks that did not merge.
                m_chckIndx++;
                if (m_overlapTests > MaxOverlapTests)
                {
                    return;
                }
            }
        }

        private bool MergeBlockWithNeighbours(BaseBlock bb)
        {
            BlocksSetup bs = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();
            var setup = bs.GetBlockSetupLevels(bb.GetBlockType(), bb.BlockLevel);
            if (setup == null)
            {
                Debug.Log("no setup for block!" + bb.GetBlockType() + " level:" +bb.BlockLevel);
                return false;
            }

            int checks = setup.m_nextStateChecks.Length;
            if (checks <= 0)
                return false;
            
            // The buffer only grows and is shared by all instances.
            if (s_neighbours == null || checks > s_neighbours.Length)
                s_neighbours = new BaseBlock[checks];

            // Every slot is cleared, not just the first checks ones, because the destroy loop
            // walks the whole array and must not hit blocks left from an earlier call.
            for (int i = 0; i < s_neighbours.Length; i++)
                s_neighbours[i] = null;

            Vector2 p = new Vector2();
            // Check coordinates are offsets from the centre of this block's collider bounds.
            Bounds cb = bb.GetCollider().bounds;
            float bbx = cb.center.x;
            float bby = cb.center.y;
            
            for (int i = 0; i < checks; i++)
            {
                BaseBlock oneNeighbour = null;
                foreach (Vector2 cc in setup.m_nextStateChecks[i].m_checkCoord)
                {
                    p.Set(bbx + cc.x, bby + cc.y);
                    m_overlapTests++;
                    // Any empty point or non-block collider cancels the whole merge.
                    if (Physics2D.OverlapPointNonAlloc(p, s_results) == 0)
                        return false;

                    BaseBlock foundB = s_results[0].GetComponent<BaseBlock>();
                    if (foundB == null)
                        return false;

                    if (oneNeighbour == null)
                    {
                        if (!foundB.CanMerge())
                            return false;

                        // Only blocks of the same prefab can merge
                        if (foundB.BlockPrefab != bb.BlockPrefab)
                            return false;

                        oneNeighbour = foundB;
                    }
                    else if (oneNeighbour != foundB)
                    {
                        // All points of one check must hit the same neighbour

                        return false;
                    }
                }

                if (oneNeighbour == null)
                {
                    return false;
                }

                for (int j = 0; j < i; j++)
                {
                    // Each check must find a different neighbour, or one block would count twice.
                    if (s_neighbours[j] == oneNeighbour)
                    {
                        // Both checks overlaps with this neighbour!!! Not valid

                        return false;
                    }
                }

                s_neighbours[i] = oneNeighbour;
            }
            
            Debug.Log("Create next level block");
            // The new block has the next level and sits at the collider centre plus the setup
            // offset. The old blocks are destroyed only after it exists.
            Vector3 np = new Vector3(bbx + setup.m_nextStateOffset.x, bby + setup.m_nextStateOffset.y, 0);
            BaseBlock newBlock = BaseBlock.CreateBlock(bb.GetBlockType(), np,
                Quaternion.identity, bb.BlockLevel + 1 , MonoSingleton<MainLoop>.Instance.GetNewBlockID());
            if (newBlock == null)
            {
                Debug.LogError("Null new block!?");
                return false;
            }

            newBlock.m_spawnScale = Vector3.one;

            Object.Destroy(bb.gameObject);

            foreach (var b in s_neighbours)
            {
                if (b != null)
                {
                    Object.Destroy(b.gameObject);
                }
            }
            return true;
        }
    }
}
