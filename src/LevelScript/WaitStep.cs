/*
 * Step that pauses for m_waitSeconds seconds of scaled game time.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitStep : BaseStep
	{
		public float m_waitSeconds = 5f;

		public override IEnumerator Run()
		{
			yield return new WaitForSeconds(m_waitSeconds);
		}
	}
}
