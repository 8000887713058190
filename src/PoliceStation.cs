/*
 * Marks a station block as the police station kind through its block type.
 */
using UnityEngine;

namespace Balancity
{
	public class PoliceStation : BasicStation
	{
		public override BlockType GetBlockType()
		{
			return BlockType.PoliceStation;
		}
	}
}
