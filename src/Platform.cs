/*
 * Registers itself with MainLoop on Start and unregisters on destroy. It answers queries about its
 * collider type, its tilt and points on its top, and turns impacts into camera shake. The cached
 * fields are set in Start, so queries need Start to have run first.
 */
using UnityEngine;

namespace Balancity
{
	public class Platform : MonoBehaviour
	{
		private Collider2D m_collider;

		private Transform m_transform;

		/// <summary>
		/// A one-slot buffer reused by every raycast, so only the nearest hit is examined.
		/// </summary>
		private RaycastHit2D[] m_hitResult = new RaycastHit2D[1];

		protected void Start()
		{
			MonoSingleton<MainLoop>.Instance.RegisterPlatform(this);
			m_collider = GetComponent<Collider2D>();
			m_transform = base.transform;
		}

		public bool CanHaveTrain()
		{
			return m_collider.GetType() == typeof(BoxCollider2D);
		}

		public bool IsMoreRotatedThan(float thresholdAngle)
		{
			float angle = m_transform.rotation.eulerAngles.z;
			// eulerAngles.z lies in [0, 360), so it is mapped to a signed angle. For example, 350
			// becomes -10, which makes a tilt of 10 degrees either way compare the same.
			if (angle > 180f)
			{
				angle -= 360f;
			}
			else if (angle < -180f)
			{
				angle += 360f;
			}
			// The comparison is strict, so a tilt exactly equal to the threshold does not count as
			// more rotated.
			if (angle < -thresholdAngle || angle > thresholdAngle)
			{
				return true;
			}
			return false;
		}

		public bool GetRandomPositionOverPlatform(out Vector2 resultPos, bool exactlyOver = false)
		{
			Bounds bounds = m_collider.bounds;
			float centerX = bounds.center.x;
			float centerY = bounds.center.y;
			float width = bounds.size.x;
			float height = bounds.size.y;
			// A random x within ±40% of the bounds width, with y at the top edge of the
			// axis-aligned bounds. For a rotated platform that edge is the top of the box, not the
			// surface.
			float offsetX = Random.Range(-width * 0.4f, width * 0.4f);
			Vector2 floatingPosOverPlatform = new Vector2(centerX + offsetX, centerY + height * 0.5f);
			if (!exactlyOver)
			{
				resultPos = floatingPosOverPlatform;
				return true;
			}
			return GetExactPositionOverPlatform(out resultPos, floatingPosOverPlatform);
		}

		public bool GetExactPositionOverPlatform(out Vector2 resultPos, Vector2 floatingPosOverPlatform)
		{
			// Casts along the gravity direction on this platform's own layer only. If the nearest
			// hit is another object on that layer, the call fails.
			if (Physics2D.RaycastNonAlloc(floatingPosOverPlatform, Physics2D.gravity, m_hitResult, 1000000f, 1 << base.gameObject.layer) == 0)
			{
				resultPos = default(Vector2);
				return false;
			}
			if (m_hitResult[0].collider.gameObject != base.gameObject)
			{
				resultPos = default(Vector2);
				return false;
			}
			resultPos = m_hitResult[0].point;
			return true;
		}

		protected void OnDestroy()
		{
			// This checks that the singleton still exists before unregistering.
			if (MonoSingleton<MainLoop>.Instance)
			{
				MonoSingleton<MainLoop>.Instance.UnRegisterPlatform(this);
			}
		}

		private void OnCollisionEnter2D(Collision2D col)
		{
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			if (col.rigidbody != null)
			{
				// The shake amount is the kinetic energy 0.5·m·v² using the relative velocity. For
				// example, mass 2 at speed 3 gives 9. Contacts without a rigidbody cause no shake.
				cameraController.BuildingHitSHake(0.5f * col.rigidbody.mass * col.relativeVelocity.sqrMagnitude);
			}
		}
	}
}
