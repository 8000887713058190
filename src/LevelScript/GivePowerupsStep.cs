/*
 * Grants one temporary powerup of the chosen type, then has PowerupMgr refresh its values so the
 * grant is reflected.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class GivePowerupsStep : BaseStep
	{
		[SerializeField]
		Powerup.EPowerupType m_type;

		public override IEnumerator Run()
		{
			MonoSingleton<ProgressionManager>.Instance.AddTemporalPowerups(m_type, 1);
			MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();

			yield return null;
		}
    }
}
