/*
 * Marks a station block as the hospital kind through its block type.
 */
using UnityEngine;

namespace Balancity
{
	public class Hospital : BasicStation
	{
		public override BlockType GetBlockType()
		{
			return BlockType.Hospital;
		}
	}
}
