/*
 * Adds a chopper to the block: Start creates one 2 units above the station, CreateChopper returns
 * an existing one instead of spawning another, and OnDestroy destroys it before the base cleanup.
 */
using UnityEngine;

using Random = UnityEngine.Random;

namespace Balancity
{
	public class BasicStation : BaseBlock
	{
		public GameObject m_chopperPrefab;

		private Chopper m_chopper;

		public Chopper GetChopper ()
		{
			return m_chopper;
		}

		protected void Start ()
		{
			if (m_isDummy)
				return;
			// Base Start runs first so the station is initialised and registered before its
			// chopper is created.
			base.Start ();
			CreateChopper ();
		}

		public Chopper CreateChopper ()
		{
			if (m_chopper != null)
			{
				return m_chopper;
			}
			var offset = new Vector3 (0, 2, 0);
			var newChopperObject = Instantiate (m_chopperPrefab, transform.position + offset, Quaternion.identity);

			var newChopper = newChopperObject.GetComponent<Chopper> ();

			if (!newChopper) {
				Debug.LogError ("Null chopper component!");
				return null;
			}

			newChopper.Init (this);
			m_chopper = newChopper;
			return newChopper;
		}

		/// <summary>
		/// Clears the reference so a later CreateChopper call spawns a new chopper.
		/// </summary>
		public void ChopperWasDestroyed ()
		{
			m_chopper = null;
		}

		protected void OnDestroy ()
		{
			if (m_isDummy)
				return;
			if (m_chopper != null)
			{
				Destroy (m_chopper.gameObject);
				m_chopper = null;
			}
			base.OnDestroy ();
		}
	}
}
