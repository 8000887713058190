/*
 * Step that waits until, for every listed block type at m_waitForBlockLevel, the block count has
 * grown by m_blocksCount since the step began. Counts are polled once per frame.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitBlockArrayStep : BaseStep
	{
		public BlockType[] m_waitForBlockType;

		public int m_waitForBlockLevel;

		public int m_blocksCount;

		public override IEnumerator Run()
		{
			int[] blockCountAtStart = new int[m_waitForBlockType.Length];
			int[] blockCountTarget = new int[m_waitForBlockType.Length];
			for (int i = 0; i < m_waitForBlockType.Length; i++)
			{
				blockCountAtStart[i] = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType[i], m_waitForBlockLevel);
				blockCountTarget[i] = blockCountAtStart[i] + m_blocksCount;
			}
			int blockCount = 0;
			int blocksReady = 0;
			while (true)
			{
				for (int j = 0; j < m_waitForBlockType.Length; j++)
				{
					blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType[j], m_waitForBlockLevel);
					if (blockCount >= blockCountTarget[j])
					{
						blocksReady++;
						// Once a type reaches its target, the target is raised to int.MaxValue so
						// the type cannot add to blocksReady again on later frames. With two
						// types, the step ends only when the second one also reaches its target.
						// An empty array ends the step before its first yield.
						blockCountTarget[j] = int.MaxValue;
					}
				}
				if (blocksReady >= m_waitForBlockType.Length)
				{
					break;
				}
				yield return null;
			}
		}
	}
}
