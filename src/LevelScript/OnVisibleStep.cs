/*
 * Waits, checking once per frame, until this object's position is in front of the main camera and
 * inside the viewport.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	internal class OnVisibleStep : BaseStep
	{
		public bool m_yNearMiddle = false;
		public float m_yDistance;

		/// <summary>
		/// Never reset, so running the step again after it has passed returns at once.
		/// </summary>
		private bool m_isVisible = false;

		public override IEnumerator Run()
		{
			Camera camera = Camera.main;
			while (m_isVisible == false) {
				Vector3 screenPoint = camera.WorldToViewportPoint (transform.position);

				bool inZ = screenPoint.z > 0;
				bool inX = screenPoint.x > 0 && screenPoint.x < 1;
				bool inY = false; 

				// With m_yNearMiddle, the vertical test narrows to a band around the centre:
				// m_yDistance 0.1 accepts viewport y in (0.4, 0.6).
				if (m_yNearMiddle)
					inY = System.Math.Abs (screenPoint.y - 0.5f) < m_yDistance;
				else
					inY = screenPoint.y > 0 && screenPoint.y < 1;

				m_isVisible = inZ && inX && inY;

				yield return null;
			}
		}
	}
}
