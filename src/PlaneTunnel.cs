/*
 * A base block that adds only its plane tunnel type.
 */
using UnityEngine;

namespace Balancity
{
	public class PlaneTunnel : BaseBlock
	{
		public override BlockType GetBlockType()
		{
			return BlockType.PlaneTunnel;
		}
	}
}
