/*
 * A plain block that only reports the tree block type.
 */
using UnityEngine;

namespace Balancity
{
	public class ParkTree : BaseBlock
	{
		public override BlockType GetBlockType()
		{
			return BlockType.Tree;
		}
	}
}
