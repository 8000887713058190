using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	// Office block that provides work to the blocks within its coverage radius
	public class Office : BaseBlock 
	{
		//Amount of work man's work it can produce
		public int m_workOutput;

		//Current work used
		private int m_workUsed;

		//Reference to intern office representant
		LinkedListNode<Office> m_ofNode = null;
		
		public Sprite m_spriteNormal;

		public Sprite m_spriteNoEnergy;

		public float m_coverageRadius = 10f;

		public override BlockType GetBlockType() 
		{
			return BlockType.Office;
		}

		public void UpdateCanMerge()
		{
			// Only an office with an energy block can merge.
			m_canMerge = m_energyBlock != null;
		}

		protected void Start() 
		{
			if (m_isDummy) 
			{
				return;
			}
			
			base.Start ();
			UpdateVisualState ();

			m_ofNode = MonoSingleton<MainLoop>.Instance.RegisterOffice(this);
		}

		protected void OnDestroy()
		{
			if (m_isDummy) 
			{
				return;
			}

			if (MonoSingleton<MainLoop>.Instance && m_ofNode != null) 
			{
				MonoSingleton<MainLoop>.Instance.RemoveOffice(m_ofNode);
				m_ofNode = null;
			}
			
			base.OnDestroy();
		}

		// Release work man allocated from the pool
		public void UnRegisterBlock(int workToRelease)
		{
			// Callers must release exactly the amount they registered, or m_workUsed drifts.
			m_workUsed -= workToRelease;
		}

		// Reserve a man for a position. Return false if no men are available
		// or the position is out of range of this Office
		public bool RegisterBlock(float xPos, float yPos, float objectRadius, int workConsumtion) 
		{
			// Capacity is checked inclusively: with output 10 and 8 used, a request of 2 fits but
			// 3 is refused.
			if (m_workUsed + workConsumtion <= m_workOutput) 
			{
				if (CanApplyWorkTo(xPos, yPos, objectRadius)) 
				{
					m_workUsed += workConsumtion;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This overload adds work with no capacity or range check.
		/// </summary>
		public void RegisterBlock(int workConsumtion)
		{
			m_workUsed += workConsumtion;
		}

		// Check if position is inside the range of this Office
		public bool CanApplyWorkTo(float blockX, float blockY, float objectRadius) 
		{
			// Energy is required only when the office consumes power.
			if(m_powerConsumption > 0 && m_energyBlock == null)
			{
				return false;
			}
			Vector3 officePos = transform.position;
			float radius = objectRadius + m_coverageRadius;
			// The combined radius is squared before the distance test. Radius 2 plus coverage 10
			// gives 12, which is passed as 144.
			radius *= radius;
			if (Math.GetIsInDistance2(officePos.x, officePos.y, blockX, blockY, radius))
			{
				return true;
			}
			else
			{
				return false;
			}
			
		}
		
		public bool HasAvailableWork() 
		{
			return m_workOutput > m_workUsed;
		}

		public void UpdateVisualState()
		{
			this.UpdateAlert();
			this.UpdateBlockSprite(GetSpriteForOfficeState());
		}

		private Sprite GetSpriteForOfficeState()
		{
			// The no-energy sprite is also shown when there is no elevator.
			if (m_energyBlock == null || !GotElevator)
			{
				return m_spriteNoEnergy;
			}
			return m_spriteNormal;
		}
	}
}
