/*
 * Instant power-up: starting it restores the rewind through MainLoop and ends straight away,
 * consuming one use. It never reports itself active.
 */
using UnityEngine;
using Balancity;

namespace Balancity
{
	public class PwrpRewind : Powerup
	{
		// Use this for initialization
		new protected void Start ()
		{
			base.Start ();
		}

		public override bool IsPowerupActive ()
		{
			return false;
		}

		public override bool OnUpdatePowerup (float dt)
		{
			return false;
		}

		protected override void OnStartPowerup ()
		{
			Debug.Log ("Rewind!");
			MonoSingleton<MainLoop>.Instance.RestoreRewind ();
			EndPowerup ();
		}

		protected override bool OnEndPowerup ()
		{
			return true;
		}

		public override EPowerupType GetPowerupType ()
		{
			return Balancity.Powerup.EPowerupType.Rewind;
		}

		/// <summary>
		/// Dimmed and unclickable while MainLoop reports that no rewind is possible.
		/// </summary>
		protected override bool IsEnabled ()
		{
			return MonoSingleton<MainLoop>.Instance.CanRewind ();
		}
	}
}
