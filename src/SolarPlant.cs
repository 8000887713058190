/*
 * Each block that enters the plant's trigger is registered with the solar plant manager as burning
 * for the configured heating time, and unregistered when it leaves. Entered blocks are also kept
 * in a local list, so that when the plant is destroyed each one still listed is unregistered
 * before the base cleanup runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	public class SolarPlant : EnergyBlock
	{
		[Header("Solar Plant")]
		[SerializeField] float m_blockHeatingTime = 3;
		
		private LinkedList<BaseBlock> m_burningBlocks = new LinkedList<BaseBlock>();

		public override BlockType GetBlockType()
		{
			return BlockType.SolarPlant;
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (other.tag == "Block")
			{
				BaseBlock block = other.gameObject.GetComponent<BaseBlock>();
				if (block != null)
				{
					MonoSingleton<SolarPlantManager>.Instance.RegisterBurningBlock(block, m_blockHeatingTime);
					m_burningBlocks.AddLast(block);
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.tag == "Block")
			{
				BaseBlock block = other.gameObject.GetComponent<BaseBlock>();
				if (block != null)
				{
					m_burningBlocks.Remove(block);
					MonoSingleton<SolarPlantManager>.Instance.UnregisterBurningBlock(block);
				}
			}
		}

		protected void OnDestroy()
		{
			if (m_isDummy)
				return;

			// do the unburn thingy
			if (MonoSingleton<SolarPlantManager>.Instance != null)
			{
				foreach (var block in m_burningBlocks)
				{
					// Destroyed Unity objects compare equal to null, so blocks destroyed in the
					// meantime are skipped.
					if (block != null)
					{
						MonoSingleton<SolarPlantManager>.Instance.UnregisterBurningBlock(block);
					}
				}
			}
			base.OnDestroy();
		}
	}
}
