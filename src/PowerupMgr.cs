using UnityEngine;
using System.Collections.Generic;
using Balancity;

namespace Balancity
{
	internal class PowerupMgr : MonoSingleton<PowerupMgr>
	{
		/// <summary>
		/// Per-type entry for saving; m_active tells whether the power-up was running, and Load
		/// resumes only those.
		/// </summary>
		public struct PowerupSaveData
		{
			// Type
			public Powerup.EPowerupType m_type;
			// Remaining life.
			public float m_reminingLife;
			public bool m_active;
		}
		[Header ("Powerup Prefabs")]
		public GameObject[] m_powerupPrefabs;
		// All the powerup being handled.
		private LinkedList<Powerup> m_powerups = new LinkedList<Powerup> ();

		public PowerupMgr ()
		{
		}

		/// <summary>
		/// One entry per power-up in the order found under the HUD buttons.
		/// </summary>
		public PowerupSaveData[] Save ()
		{
			PowerupSaveData[] s = new PowerupSaveData[m_powerups.Count];
			int i = 0;
			foreach (var p in m_powerups) {
				s [i].m_type = p.GetPowerupType ();
				s [i].m_reminingLife = p.RemainingLife;
				s [i].m_active = p.IsPowerupActive ();
				i++;
			}
			return s;
		}

		public void Load (PowerupSaveData[] psd)
		{
			// For each power-up the first entry of its type is taken; only an active entry with a
			// positive life resumes the effect.
			foreach (var p in m_powerups) {
				foreach (var d in psd) {
					if (p.GetPowerupType () == d.m_type) {
						if (d.m_active && d.m_reminingLife > 0) {
							p.ContinuePowerup (d.m_reminingLife);
						}
						break;
					}
				}
			}
		}

		// Use this for initialization
		public void Start ()
		{
			Debug.Log ("Creating powerups");
			// Power-ups are the Powerup components under the HUD button object; the cast assumes
			// the menu manager is the HUD one.
			HudMenuManager h = (HudMenuManager)(Balancity.MonoSingleton<BaseMenuManager>.Instance);
			GameObject o = h.m_powerupButtons;
			m_powerups.Clear ();
			var comps = o.GetComponentsInChildren<Powerup> ();
			foreach (var p in comps) {
				m_powerups.AddLast (p);
			}
		}

		// Update is called once per frame
		public void Update ()
		{
			// Adjust delta time.
			float dt = (MonoSingleton<MainLoop>.Instance.IsPaused () ? 0f : Time.unscaledDeltaTime);
			foreach (var p in m_powerups) {
				p.UpdatePowerup (dt);
			}
		}

		public void UsePowerup (Powerup.EPowerupType type)
		{
			foreach (var p in m_powerups) {
				if (p.GetPowerupType () == type) {
					// Starts only with stock left and not yet active, so this call never stops an
					// effect or opens the purchase dialog.
					if (Balancity.MonoSingleton<ProgressionManager>.Instance.GetPowerupCount (type) > 0 && !p.IsPowerupActive ()) {
						p.OnClick ();
					}
					break;
				}
			}
		}

		public void StopAllPowerups ()
		{
			foreach (var p in m_powerups) {
				p.Stop ();
			}
		}
		public void EndOfGameSession ()
		{
			foreach (var p in m_powerups) {
				p.EndOfGameSession ();
			}
		}

		public void UpdatePowerupValues ()
		{
			foreach (var p in m_powerups) {
				p.UpdateValues ();
			}
		}
	}
}
