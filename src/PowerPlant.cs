using UnityEngine;

namespace Balancity
{
	/**
	 * polutes active blocks around it.
	 */
	public class PowerPlant : EnergyBlock
	{
		/// <summary>
		/// Per-instance value that can be set in the inspector.
		/// </summary>
		public float m_polutionFactor = 1;

		public override BlockType GetBlockType()
		{
			return BlockType.PowerPlant;
		}
	}
}
