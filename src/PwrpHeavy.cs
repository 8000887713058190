/*
 * Timed power-up that adds mass to every platform MainLoop hands to a PlatformIterator and hangs
 * chain objects under each one, splitting the added mass evenly among them. A coroutine reveals
 * the chains in pairs. Once the remaining life falls below m_chainsDeathTime, pairs are removed at
 * even intervals. Each removal subtracts its chain's share of mass. On end, every chain left is
 * removed, platform bodies are woken, the state-save lock is released and the remaining life is
 * stored in progression.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Balancity;
using UnityEngine.UI;

namespace Balancity
{
	public class PwrpHeavy : Powerup
	{
		[Header ("Pwrp Heavy Options")] public GameObject m_fill;
		public GameObject m_chainsPrefab;
		/// <summary>
		/// Total mass added to each platform, divided across that platform's chains.
		/// </summary>
		public float m_extraWeight = 20000f;
		public float m_chainDistance = 3.6f;
		/// <summary>
		/// Seconds before expiry at which chains start being removed.
		/// </summary>
		public float m_chainsDeathTime = 2f;
		private EStatus m_status;
		private Image m_fillSprite;
		/// <summary>
		/// One chain, with the platform it weighs down and the mass share to subtract when it goes.
		/// </summary>
		private struct ChainHolder{
			public GameObject m_go;
			public Platform m_platform;
			public bool m_left;
			public float m_weight;
		}
		private LinkedList<ChainHolder> m_chains;
		/// <summary>
		/// Interval between pair removals, worked out once when removal starts.
		/// </summary>
		private float m_killChainsDT;
		private float m_killChainsTimer;
		private Coroutine m_createChainsRoutine;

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
			return m_status != EStatus.Inactive;
		}

		Platform RemoveLastChain (Platform p)
		{
			if (m_chains.Count > 0) {
				// Takes the head of m_chains. With a null platform it removes that chain and
				// returns its platform. With a platform given, it removes the chain only if it
				// belongs to that platform, otherwise it returns null. An empty list returns p
				// unchanged.
				var chp = m_chains.First.Value;
				if (p == null) {
					p = chp.m_platform;
				} else if (chp.m_platform != p) {
					return null; 
				}
				Rigidbody2D platformRb = chp.m_platform.GetComponent<Rigidbody2D> ();
				if (platformRb) {
					platformRb.mass -= chp.m_weight;
				}
				var c = chp.m_go.GetComponent<PwrpHeavyChain> ();
				if (c) {
					GameObject vfx = c.m_vfxObject;
					vfx.SetActive (false);
					vfx.SetActive (true);
					GameObject s = c.m_chainSprite;
					Animator a = s.GetComponent<Animator> ();
					a.Play ("Disappear");
				}
				// The object stays for one second so the Disappear animation and effect can play.
				GameObject.DestroyObject (chp.m_go, 1f);
				m_chains.RemoveFirst ();
			}
			return p;
		}

		private void RemoveChainsPair ()
		{
			// Passing the first chain's platform to the second call keeps a pair on one platform;
			// if the next head belongs to another platform, only one chain is removed.
			RemoveLastChain (RemoveLastChain (null));
		}

		// Update the powerup.
		/// @return bool: False if the effect has finished.
		public override bool OnUpdatePowerup (float dt)
		{
			if (RemainingLife > 0) {
				// Check rotation
				foreach (var chp in m_chains) {
					// Resets each chain to zero world rotation so chains hang straight while
					// platforms tilt.
					chp.m_go.transform.rotation = Quaternion.Euler (0, 0, 0f);
				}

				m_fillSprite.fillAmount = RemainingLife / m_totalLife;
				// Remove chains if short on time.
				if (m_status != EStatus.DestroyingChains && RemainingLife < m_chainsDeathTime &&
				   m_chains.Count > 0) 
				{
					m_status = EStatus.DestroyingChains;
					// For example, 8 chains and a death time of 2 give 2 / 4 = 0.5 s per pair; the
					// timer starts at 0, so the first pair goes at once.
					m_killChainsDT = m_chainsDeathTime / (m_chains.Count *0.5f);
					m_killChainsTimer = 0;
				}
				if (m_status == EStatus.DestroyingChains) {
					m_killChainsTimer -= dt;
					if (m_killChainsTimer<0) {
						RemoveChainsPair ();
						m_killChainsTimer = m_killChainsDT;
					}
				}
				return true;
			} else {
				// A spent bar is shown full again, ready for the next use.
				m_fillSprite.fillAmount = 1;
				return false;
			}
		}

		private class PlatformIterator : MainLoop.IPlatformIterator
		{
			float m_extraWeight;
			LinkedList<ChainHolder> m_chains;
			GameObject m_chainPrefab;
			float m_chainDistance;

			public PlatformIterator (float extraWeight, LinkedList<ChainHolder> chains, GameObject chainPrefab, float chainDistance)
			{
				m_extraWeight = extraWeight;
				m_chains = chains;
				m_chainPrefab = chainPrefab;
				m_chainDistance = chainDistance;
			}

			public bool Process (Platform p)
			{
				var r = p.GetComponent<Rigidbody2D> ();
				if (r) {
					// Auto mass is turned off so the added mass stays; a non-positive extra weight
					// turns it back on.
					r.useAutoMass = (m_extraWeight > 0) ? false:true;
					r.mass += m_extraWeight;
					if (m_extraWeight > 0) {
						Collider2D c = p.GetComponent<Collider2D> ();
						if (c) {
							Vector3 pMin = c.bounds.min;
							Vector3 pMax = c.bounds.max;
							float w;
							w = pMax.x - pMin.x;
							// For example, width 10 gives w = 9, and 9 / 3.6 = 2.5, which
							// Math.Round takes to 2 by rounding half to even; that gives 3 chains
							// of 20000 / 3 mass each.
							w *= 0.9f;
							float numChains;
							numChains = w / m_chainDistance;
							numChains = (float)System.Math.Round (numChains);
							numChains++;
							float wPerChain = m_extraWeight / numChains;

							bool left = true;
							int chIt = 0;
							// Chains alternate between the left and right edges and move inward
							// after each right one; with w = 9 and spacing 3.6 they land at -4.5,
							// 4.5 and -0.9. They are created inactive for the coroutine to reveal.
							for (float rw = 0f; rw < numChains; rw++) {
								ChainHolder h;
								GameObject go = GameObject.Instantiate (m_chainPrefab, p.transform);
								Vector3 chPos = go.transform.localPosition;
								chPos.y = -0.2f;
								if (left) {
									chPos.x = w * -0.5f + m_chainDistance * chIt;
									left = false;
								}else {
									chPos.x = w * 0.5f - m_chainDistance * chIt;
									left = true;
									chIt++;
								}
								go.transform.localPosition = chPos;
								go.SetActive (false);
								h.m_go = go;
								h.m_platform = p;
								h.m_left = chPos.x < 0;
								h.m_weight = wPerChain;
								m_chains.AddLast (h);
							}
						}
					}
				}
				return false;
			}
		}

		protected override void OnStartPowerup ()
		{
			Debug.Log ("Heavy!");

			// The lock is held until OnEndPowerup unlocks it.
			MonoSingleton<MainLoop>.Instance.LockStateSave ();

			// A fresh list for each use; the iterator fills this same instance.
			m_chains = new LinkedList<ChainHolder> ();

			PlatformIterator p = new PlatformIterator (m_extraWeight, m_chains, m_chainsPrefab, m_chainDistance);
			MonoSingleton<MainLoop>.Instance.ProcessPlatforms (p);
			m_status = EStatus.CreatingChains;
			m_createChainsRoutine = StartCoroutine (ActivateChains ());
		}

		IEnumerator ActivateChains ()
		{
			float w = 0.25f;
			yield return new WaitForSeconds (w);
			// doWait goes 0, -1, 0, -1…, so the coroutine pauses 0.25 s after every second chain.
			// It stops revealing if the status has left CreatingChains during a pause.
			int doWait = 0;
			foreach (var chain in m_chains) {
				chain.m_go.SetActive (true);
				if (doWait < 0) {
					yield return new WaitForSeconds (w);
					if (m_status != EStatus.CreatingChains) {
						break;
					} 
					doWait = 0;
				} else {
					doWait--;
				}
			}
			// FullyActive is reached only if nothing changed the status during reveal.
			if (m_status == EStatus.CreatingChains) {
				m_status = EStatus.FullyActive;
			}
		}

		private class ActivatePlatformsPhysics : MainLoop.IPlatformIterator
		{
			public bool Process (Platform p)
			{
				var r = p.gameObject.GetComponent<Rigidbody2D> ();
				if (r) {
					r.WakeUp ();
				}
				return false;
			}
		}

		/* Ends the power up.
		return bool:  True if power is completely done.  False if power has not completed*/
		protected override bool OnEndPowerup ()
		{
			Debug.Log ("End HEavy!");
			StopCoroutine (m_createChainsRoutine);
			m_createChainsRoutine = null;
			// Removing every pair subtracts each chain's mass share again.
			while (m_chains.Count > 0) {
				RemoveChainsPair ();
			}
			// Restore platform physics.
			ActivatePlatformsPhysics p = new ActivatePlatformsPhysics ();
			// Wakes platform bodies that may be sleeping after the mass change.
			MonoSingleton<MainLoop>.Instance.ProcessPlatforms (p);

			m_chains.Clear ();
			MonoSingleton<MainLoop>.Instance.UnlockStateSave ();
			m_status = EStatus.Inactive;
			// Only an expired effect resets its life; an early stop keeps the leftover, and
			// EndPowerup then consumes no use.
			bool done = RemainingLife <= 0;
			if (done) {
				ResetRemainingLife ();
			}
			// Stored so UpdateValues restores the same leftover later.
			MonoSingleton<ProgressionManager>.Instance.SetPowerupRemainingLife (GetPowerupType (), RemainingLife);
			m_fillSprite.color = new Color(1,1,1,1);
			return done;
		}

		public override Powerup.EPowerupType GetPowerupType ()
		{
			return Powerup.EPowerupType.Heavy;
		}
		private enum EStatus
		{
			Inactive,
			CreatingChains,
			FullyActive,
			DestroyingChains,
		}
	}
}
