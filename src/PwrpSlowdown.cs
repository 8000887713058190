/*
 * Timed power-up that scales scene time by m_sceneTimeFactor, enables the camera's grayscale
 * effect and slows the music while active. A fill bar shows the remaining life. Ending early
 * stores the leftover life in progression, and a use is consumed only once life runs out.
 */
using UnityEngine;
using Balancity;
using UnityEngine.UI;

namespace Balancity
{
	public class PwrpSlowdown : Powerup
	{
		[Header ("Pwrp Slowdown Options")]
		public GameObject m_fill;
		/// <summary>
		/// At the default of 0.05 the scene runs at 5% speed.
		/// </summary>
		public float m_sceneTimeFactor = 0.05f;
		/// <summary>
		/// Static flag that mirrors whether any slowdown is running, for code outside this class.
		/// </summary>
		public static bool sUsingSlowDown = false;
		private bool m_active = false;
		private Image m_fillSprite;

		// Use this for initialization
		new protected void Start ()
		{
			base.Start ();
			m_fillSprite = m_fill.GetComponent<Image> ();
			m_fillSprite.fillAmount = RemainingLife / m_totalLife;
			m_fillSprite.color = new Color(0,1,0,1);
		}

		public override bool IsPowerupActive ()
		{
			return m_active;
		}

		public override bool OnUpdatePowerup (float dt)
		{
			if (RemainingLife > 0) {
				m_fillSprite.fillAmount = RemainingLife / m_totalLife;
				return true;
			} else {
				// Done
				m_fillSprite.fillAmount = 1;
				return false;
			}
		}

		protected override void OnStartPowerup ()
		{
			Debug.Log ("Slowdown!");
			MonoSingleton<MainLoop>.Instance.SceneTimeFactor = m_sceneTimeFactor;
			GameOverGrayscale g = Camera.main.GetComponent<GameOverGrayscale> ();
			if (g) {
				g.enabled = true;
				g.m_magnitude = 1f;
			}
			MonoSingleton<AudioManager>.Instance.SlowDownMusic (0.25f, 0.25f);
			MonoSingleton<MainLoop>.Instance.LockStateSave ();
			m_active = true;
			sUsingSlowDown = true;
		}

		/* Ends the power up.
		return bool:  True if power is completely done.  False if power has not completed*/
		protected override bool OnEndPowerup ()
		{
			sUsingSlowDown = false;
			Debug.Log ("End Slowdown!");
			MonoSingleton<MainLoop>.Instance.SceneTimeFactor = 1f;
			GameOverGrayscale g = Camera.main.GetComponent<GameOverGrayscale> ();
			if (g) {
				g.enabled = false;
				g.m_magnitude = 0f;
			}
			MonoSingleton<AudioManager>.Instance.SlowDownMusic (1f, 0.5f);
			MonoSingleton<MainLoop>.Instance.UnlockStateSave ();
			m_active = false;
			// Only an expired effect resets its life and reports done.
			bool done = RemainingLife <= 0;
			if (done) {
				ResetRemainingLife ();
			}
			MonoSingleton<ProgressionManager>.Instance.SetPowerupRemainingLife (GetPowerupType (), RemainingLife);
			m_fillSprite.color = new Color(1,1,1,1);
			return done;
		}

		public override Powerup.EPowerupType GetPowerupType ()
		{
			return Powerup.EPowerupType.SlowDown;
		}
	}
}
