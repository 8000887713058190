/*
 * Base class for a HUD button that runs one power-up effect. The use count and saved remaining
 * life come from ProgressionManager. OnClick stops an effect that is running, opens the purchase
 * dialog when no uses are left, or starts the effect when the subclass allows it. The caller
 * drives UpdatePowerup each frame with a delta, and the effect ends as soon as the subclass's
 * OnUpdatePowerup returns false. EndPowerup consumes a use only when the subclass's OnEndPowerup
 * reports the effect as fully spent.
 */
using UnityEngine;
using Balancity;
using I2.Loc;
using UnityEngine.UI;

namespace Balancity
{
	public abstract class Powerup : MonoBehaviour
	{
		public enum EPowerupUsageType
		{
			Consumable,
			Timed,
		}
		public enum EPowerupType
		{
			SlowDown,
			Move,
			Rewind,
			Heavy,
		}

		[Header ("Basic options")]
		public EPowerupUsageType m_type;
		public GameObject m_labelObject;
		public GameObject m_buttonGlow;
		public GameObject m_iconObject;

		[Header ("Timed powerups options")]
		public float m_totalLife;
		/// <summary>
		/// Seconds left of the current timed use; it is counted down only while the effect is
		/// active.
		/// </summary>
		private float m_remainingLife;

		/// <summary>
		/// Uses owned, shown on the label, or "+" when it is zero.
		/// </summary>
		private int m_count = 3;
		/// <summary>
		/// Last IsEnabled result seen, so the icon alpha is rewritten only when that result
		/// changes.
		/// </summary>
		private bool m_wasEnabled = true;

		abstract protected void OnStartPowerup ();

		// @return bool: True if the effect has ended.
		abstract protected bool OnEndPowerup ();

		abstract public EPowerupType GetPowerupType ();

		/// <summary>
		/// Called each frame while active, after life has been reduced; returning false makes
		/// UpdatePowerup call EndPowerup.
		/// </summary>
		abstract public bool OnUpdatePowerup (float dt);

		abstract public bool IsPowerupActive ();

		public float RemainingLife {
			get { return m_remainingLife; }
		}

		protected void ResetRemainingLife ()
		{
			m_remainingLife = m_totalLife;
		}

		// Use this for initialization
		protected void Start ()
		{
			UpdateValues ();
		}

		public void UpdateValues ()
		{
			m_count = Balancity.MonoSingleton<ProgressionManager>.Instance.GetPowerupCount (GetPowerupType ());
			m_remainingLife = Balancity.MonoSingleton<ProgressionManager>.Instance.GetPowerupRemainingLife (GetPowerupType ());
			// A stored life of zero or less means the last use was spent, so the bar starts full
			// again at m_totalLife.
			if (m_remainingLife <= 0) {
				m_remainingLife = m_totalLife;
			}
			UpdateLabel ();
		}

		void UpdateLabel ()
		{
			if (m_labelObject) {
				Text t = m_labelObject.GetComponent<Text> ();
				if (m_labelObject && t) {
					if (m_count > 0) {
						t.text = m_count.ToString ();
					} else {
						t.text = "+";
					}
				}
			}
		}

		public void OnClick ()
		{
			// An active effect is always stopped first, even when the count is zero; purchase is
			// offered only while idle.
			if (IsPowerupActive ()) {
				Stop ();
			} else if (m_count < 1) {
				HudMenuManager h = (HudMenuManager)(Balancity.MonoSingleton<BaseMenuManager>.Instance);
				h.ShowPurchasePowerupDialog (GetPowerupType ());
			} else if (IsEnabled ()) {
				Debug.Log ("Clicked in powerup " + name);
				StartPowerup ();
			}
		}

		/// <summary>
		/// Resumes a saved effect with its leftover life, without the glow or count checks of
		/// OnClick.
		/// </summary>
		public void ContinuePowerup (float remainingLife)
		{
			m_remainingLife = remainingLife;
			OnStartPowerup ();
		}

		public void UpdatePowerup (float dt)
		{
			if (IsPowerupActive ()) {
				// Life stops decreasing once it is not positive, so it can dip below zero by at
				// most one frame's delta.
				if (m_remainingLife > 0) {
					m_remainingLife -= dt;
				}
				if (!OnUpdatePowerup (dt)) {
					EndPowerup ();
					// Returning here skips the icon refresh for the frame in which the effect
					// ended.
					return;
				}
			} else {
				UpdateDeactivated (dt);
			}
			bool isEnabled = IsEnabled ();
			if (m_wasEnabled != isEnabled) {
				m_wasEnabled = isEnabled;
				if (m_iconObject) {
					var i = m_iconObject.GetComponent<Image> ();
					if (i) {
						var c = i.color;
						c.a = isEnabled ? 1.0f : 0.25f;
						i.color = c;
					}
				}
			}
		}

		public void Stop ()
		{
			if (IsPowerupActive ()) {
				EndPowerup ();
			}
		}

		public virtual void EndOfGameSession ()
		{
			Stop ();
		}

		protected void StartPowerup ()
		{
			if (m_buttonGlow) {
				m_buttonGlow.SetActive (true);
			}
			OnStartPowerup ();
		}

		protected void EndPowerup ()
		{
			// Only a fully spent effect consumes a use; an early stop keeps its count and leftover
			// life.
			if (OnEndPowerup ()) {
				m_remainingLife = m_totalLife;
				UpdateLabel ();
				// The count UsePowerup returns is re-read by UpdateValues right after.
				m_count = Balancity.MonoSingleton<ProgressionManager>.Instance.UsePowerup (GetPowerupType ());
				MonoSingleton<MainLoop>.Instance.IncrementPowerupsUsed ();
				Balancity.Services.Telemetry.UsePowerup(GetPowerupType().ToString() );
 				UpdateValues ();
			}
			if (m_buttonGlow) {
				m_buttonGlow.SetActive (false);
			}
		}

		/// <summary>
		/// Subclasses override this to dim the icon and ignore clicks while the effect cannot
		/// apply.
		/// </summary>
		virtual protected bool IsEnabled ()
		{
			return true;
		}

		/// <summary>
		/// Runs every frame while inactive, letting subclasses animate after the effect has ended.
		/// </summary>
		virtual protected void UpdateDeactivated (float dt)
		{
		}
	}
}
