/*
 * Provides power to nearby consuming blocks: Start registers it with MainLoop, consumers add and
 * release their consumption in m_powerUsed, and coverage is a circle of m_coverageRadius around
 * the block. On destruction it leaves MainLoop's list and its output drops to zero.
 */
using UnityEngine;

namespace Balancity
{
	public class EnergyBlock : BaseBlock
	{
		public int m_powerOutput;

		private int m_powerUsed;

		private System.Collections.Generic.LinkedListNode<EnergyBlock> m_ppNode;

		public float m_coverageRadius = 5;

		protected void Start ()
		{
			if (m_isDummy)
				return;
			base.Start ();
			m_ppNode = MonoSingleton<MainLoop>.Instance.RegisterEnergyBlock (this);
		}

		protected void DestroyPowerOutput ()
		{
			if (MonoSingleton<MainLoop>.Instance && m_ppNode != null) {
				MonoSingleton<MainLoop>.Instance.RemoveEnergyBlock (m_ppNode);
				m_ppNode = null;
			}
			// With output at zero, CanApplyEnergyTo returns false for every position.
			m_powerOutput = 0;
		}

		protected void OnDestroy ()
		{
			if (m_isDummy)
				return;
			DestroyPowerOutput ();
			base.OnDestroy ();
		}

		public void UnRegisterBlock (int energyToRelease)
		{
			m_powerUsed -= energyToRelease;
			Debug.Log ("Unregistered block, energy now at " + energyToRelease);
		}

		/// <summary>
		/// Accepts a consumer only if the extra consumption fits within the output and the block is
		/// in range; otherwise nothing is added.
		/// </summary>
		public bool RegisterBlock (float xPos, float yPos, float objectRadius, int powerConsumtion)
		{
			if (m_powerUsed + powerConsumtion <= m_powerOutput) {
				if (CanApplyEnergyTo (xPos, yPos, objectRadius)) {
					m_powerUsed += powerConsumtion;
					Debug.Log ("Power Used:" + m_powerUsed);
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}

		public void RegisterBlock (int powerConsumtion)
		{
			m_powerUsed += powerConsumtion;
		}

		public bool CanApplyEnergyTo (float blockX, float blockY, float objectRadius)
		{
			if (m_powerOutput == 0) {
				return false;
			}
			var c = transform.position;
			// Block radius is added to coverage and the sum squared, e.g. 0.5 + 5 = 5.5 becomes
			// 30.25.
			float radius = objectRadius + m_coverageRadius;
			radius *= radius;

			return Math.GetIsInDistance2 (c.x, c.y, blockX, blockY, radius);
		}

		public bool HasAvailableEnergy ()
		{
			return m_powerOutput > m_powerUsed;
		}
}
}
