/*
 * Starts a camera move to a target position and zoom at the given speed, and ends after one frame
 * without waiting for the camera to arrive.
 */
using UnityEngine;
using System.Collections;

namespace Balancity.LevelScript
{
	public class CameraLookAtStep : BaseStep
	{
		[SerializeField]
		Vector2 m_cameraTargetPos;
		[SerializeField]
		float m_cameraTargetZoom;
		[SerializeField]
		float m_cameraLookAtSpeed;

		public override IEnumerator Run()
		{
			MonoSingleton<CameraController>.Instance.LookAt(m_cameraTargetPos, m_cameraTargetZoom, m_cameraLookAtSpeed);
			yield return null;
		}
    }
}
