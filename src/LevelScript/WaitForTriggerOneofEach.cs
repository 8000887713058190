/*
 * Trigger zone that completes when the blocks registered at m_blockLevel cover the type list and
 * every one of them is in perfect state. OnTriggerStay2D recomputes m_isTriggered for each list
 * entry the block matches, and Run polls that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitForTriggerOneofEach : BaseStep
	{
		private bool m_isTriggered;

		public BlockType[] m_blockType;

		public int m_blockLevel;

		/// <summary>
		/// Holds block references that are never removed, so blocks still count after they leave
		/// the zone.
		/// </summary>
		private List<BaseBlock> m_registeredBlocks = new List<BaseBlock>();

		private void OnTriggerStay2D(Collider2D other)
		{
			BaseBlock block = other.gameObject.GetComponent<BaseBlock>();
			if (block != null)
			{
				foreach (BlockType type in m_blockType)
				{
					// An entry matches when it is Null or equals the block's type, and the block
					// must be settled and at full scale.
					if ((type != BlockType.Null && type != block.GetBlockType()) || block.IsMoving() || !(block.m_transform.localScale.x >= block.m_desiredScale.x))
					{
						continue;
					}
					// The level filter limits only registration. A block of another level still
					// passes the check below and recomputes the flag.
					if (!m_registeredBlocks.Contains(block) && block.BlockLevel == m_blockLevel)
					{
						m_registeredBlocks.Add(block);
					}
					// The flag is overwritten on each match, so it can fall back to false, but
					// only while Run is still polling. With [A, A, Null], two A blocks plus one
					// more registered block are needed.
					bool isTriggered = false;
					// Each listed type needs as many registered blocks as it has entries; Null entries
					// take any of the rest.
					if (m_registeredBlocks.Count >= m_blockType.Length && System.Array.TrueForAll(m_blockType, t => t == BlockType.Null ||
						m_registeredBlocks.FindAll(b => b.GetBlockType() == t).Count >= System.Array.FindAll(m_blockType, e => e == t).Length))
					{
						isTriggered = true;
						// Every registered block is checked, including blocks that are no longer
						// in the zone.
						foreach (BaseBlock registeredBlock in m_registeredBlocks)
						{
							if (!registeredBlock.IsInPerfectState())
							{
								isTriggered = false;
							}
						}
					}
					m_isTriggered = isTriggered;
				}
			}
		}

		public override IEnumerator Run()
		{
			while (!m_isTriggered)
			{
				yield return null;
			}
		}
	}
}
