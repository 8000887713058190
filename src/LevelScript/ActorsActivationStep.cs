/*
 * Turns the listed objects on, then the listed objects off, skipping nulls; an object in both
 * lists ends inactive because deactivation runs second.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	internal class ActorsActivationStep : BaseStep {
		public GameObject[] m_actorsToActivate;
		public GameObject[] m_actorsToDeactivate;

		public override IEnumerator Run()
		{
			foreach (GameObject g in m_actorsToActivate) {
				if (g != null)
					g.SetActive (true);
			}
			foreach (GameObject g in m_actorsToDeactivate) {
				if (g != null)
					g.SetActive (false);
			}
			yield return null;
		}
	}
}
