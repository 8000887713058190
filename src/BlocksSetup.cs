/*
 * Looks up per-type, per-level block data (prefabs and next-state check points) set in the
 * inspector, and falls back along a chain of parent setups when a type isn't listed locally. Every
 * getter scans m_blockSetup for the first entry whose type matches. Once a type is found locally,
 * that answer is final, even when the level is out of range, so a parent is only asked about types
 * this setup doesn't list. A separate runtime dictionary holds prefab overrides per type and
 * level; the other getters never read it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class BlocksSetup : MonoBehaviour
    {
        [System.Serializable]
        public class NextStateCheckPoints
        {
            public Vector2[]            m_checkCoord;
        }

        [System.Serializable]
        public class BlockSetupLevels
        {
            public GameObject           m_prefab;

            [Header("Next State")]
            public Vector2              m_nextStateOffset;
            public NextStateCheckPoints[]  m_nextStateChecks;
        }

        [System.Serializable]
        public class BlockTypeSetup
        {
            public BlockType            m_type;
            public BlockSetupLevels[]   m_levels;
        }

        /// <summary>
        /// Fallback setup asked about block types missing from m_blockSetup; it can chain to
        /// another setup in turn.
        /// </summary>
        [SerializeField] BlocksSetup    m_parentSetup;
        [SerializeField] BlockTypeSetup[]  m_blockSetup;

    	#region Getters
        /// <summary>
        /// Returns the first local entry for the type, else the parent's answer, else null when no
        /// setup in the chain lists it.
        /// </summary>
        public BlockTypeSetup GetBlockTypeSetup(BlockType bt)
        {
            foreach (BlockTypeSetup blockSetup in m_blockSetup)
            {
                if (blockSetup.m_type == bt)
                {
                    return blockSetup;
                }
            }

            if (m_parentSetup != null)
            {
                return m_parentSetup.GetBlockTypeSetup(bt);
            }

            return null;
        }


        public BlockSetupLevels GetBlockSetupLevels(BlockType bt, int level)
        {
            for (int i = 0; i < m_blockSetup.Length; i++)
            {
                if (m_blockSetup[i].m_type == bt)
                {
                    // Levels are zero-based: with 3 levels, level 2 is valid, and level 3 returns
                    // null here without asking the parent.
                    if (m_blockSetup[i].m_levels.Length > level)
                    {
                        return m_blockSetup[i].m_levels[level];
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            if (m_parentSetup != null)
            {
                return m_parentSetup.GetBlockSetupLevels(bt, level);
            }

            return null;
        }

        public GameObject GetBlockPrefab(BlockType bt, int level)
        {
    		for (int i = 0; i < m_blockSetup.Length; i++)
    		{
    			if (m_blockSetup [i].m_type == bt)
    			{
    				if (m_blockSetup [i].m_levels.Length > level)
    				{
    					return m_blockSetup [i].m_levels[level].m_prefab;
    				}
    				else
    				{
    					return null;
    				}
    			}
    		}
    		if (m_parentSetup != null)
    		{
    			return m_parentSetup.GetBlockPrefab (bt, level);
    		}
    		return null;
        }

        public bool CanUpgrade(BlockType bt, int level)
        {
    		for (int i = 0; i < m_blockSetup.Length; i++)
    		{
    			if (m_blockSetup [i].m_type == bt)
    			{
    				// True only if a next level exists: with 3 levels, level 1 gives 3 > 2, which
    				// is true; level 2 gives 3 > 3, which is false.
    				return m_blockSetup [i].m_levels.Length > level + 1;
    			}
    		}
    		if (m_parentSetup != null)
    		{
    			return m_parentSetup.CanUpgrade (bt, level);
    		}
    		return false;
        }

    	#endregion
    	#region Overrides


    	/// <summary>
    	/// Dictionary key pairing type and level; as a struct it compares by both field values, so
    	/// the same pair always maps to one entry.
    	/// </summary>
    	private struct BlockOverrideKey
    	{
    		public BlockType m_type;
    		public int m_level;
    	}

    	private Dictionary<BlockOverrideKey, GameObject> m_blocksOverrideDictionary = new Dictionary<BlockOverrideKey, GameObject>();

    	void ResetBlocksOverride()
    	{
    		m_blocksOverrideDictionary = new Dictionary<BlockOverrideKey, GameObject>();
    	}


    	/// <summary>
    	/// The first prefab registered for a type and level wins; later calls with the same pair
    	/// are ignored rather than replacing it.
    	/// </summary>
    	public void AddBlockOverride(BlockType type, int level, GameObject go)
    	{
    		BlockOverrideKey key;
    		key.m_level = level;
    		key.m_type = type;

    		if (m_blocksOverrideDictionary.ContainsKey(key))
    		{
    			return;
    		}

    		m_blocksOverrideDictionary.Add(key, go);
    	}

    	public GameObject GetOverridedBlock(BlockType type, int level)
    	{
    		BlockOverrideKey key;
    		key.m_level = level;
    		key.m_type = type;
    		GameObject go = null;
    		if (m_blocksOverrideDictionary.TryGetValue(key, out go))
    		{
    			return go;
    		}

    		return null;
    	}

    	#endregion
    }
}
