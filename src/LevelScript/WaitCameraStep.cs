/*
 * Waits until the main camera has moved at least m_moveThreshold units, or its orthographic size
 * has changed by at least m_zoomThreshold. Both are measured against the values at step start, and
 * completion is exposed through the static Ready.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class WaitCameraStep : BaseStep
	{
		private static bool sReady = false;

		public float m_moveThreshold = 1f;

		public float m_zoomThreshold = 1f;

		public static bool Ready => sReady;

		public override IEnumerator Run()
		{
			Camera cam = Camera.main;
			Vector3 originalPos = cam.transform.position;
			float originalZoom = cam.orthographicSize;
			// The flag is static and shared by every instance. Resetting it here makes Ready read
			// false while this step waits.
			sReady = false;
			do
			{
				yield return null;
				Vector3 newPos = cam.transform.position;
				float newZoom = cam.orthographicSize;
				if ((newPos - originalPos).magnitude >= m_moveThreshold)
				{
					sReady = true;
				}
				else if (Mathf.Abs(newZoom - originalZoom) >= m_zoomThreshold)
				{
					sReady = true;
				}
			}
			while (!sReady);
		}
	}
}
