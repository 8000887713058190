using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	// Manages the vehicles that move along the waypoints of their platforms
	public class GroundTransportationManager : MonoSingleton<GroundTransportationManager> 
	{
		private List<VehicleInPlatform> m_vehicles = new List<VehicleInPlatform>();
		private List<VehicleInPlatform> m_vehiclesToRemove = new List<VehicleInPlatform>();
		
		// Registers a new vehicle in the manager
		public void RegisterVehicle(GameObject vehicle, float speed, Vector2[] movementWaypoints, Transform platformTransform, float startLerpPos, float maxPlatformAngle) 
		{
			// A vehicle needs a sprite and at least 2 waypoints
			SpriteRenderer spriteRenderer = vehicle.GetComponent<SpriteRenderer>();
			// Later code indexes waypoints 0 and 1 and flips this sprite, so a vehicle without
			// either is never stored.
			if (spriteRenderer == null || movementWaypoints.Length < 2) {
				Debug.LogError ("Can't register a vehicle without sprite and at least 2 waypoints");
				return;
			}

			VehicleInPlatform newVehicle = new VehicleInPlatform(vehicle.transform, spriteRenderer, speed, movementWaypoints, platformTransform, startLerpPos, maxPlatformAngle);
			m_vehicles.Add (newVehicle);
		}
		
		// Unregisters a vehicle
		public void UnregisterVehicle(GameObject vehicle) 
		{
			Transform transform = vehicle.transform;
			// Remove is followed at once by return, because changing the list and then continuing
			// this foreach would throw.
			foreach (var v in m_vehicles)
			{
				if(v.IsVehicle(transform))
				{
					m_vehicles.Remove(v);
					return;
				}
			}

			Debug.LogError ("Failed to unregister vehicle!");
		}
		
		// Update the movement of the registered vehicles
		// Vehicles whose objects were destroyed are removed
		public void UpdateGroundTransportationState() 
		{
			foreach (VehicleInPlatform v in m_vehicles)
			{
				// Unity's == treats a destroyed Transform as null, so this matches vehicles whose
				// objects were destroyed.
				if(v.IsVehicle(null))
				{
					// Removal is deferred to a second list because m_vehicles cannot change while
					// it is being enumerated.
					m_vehiclesToRemove.Add(v);
				}
				else
				{
					v.UpdateMovement();
				}
			}
			
			foreach (VehicleInPlatform v in m_vehiclesToRemove)
			{
				m_vehicles.Remove(v);
			}
			m_vehiclesToRemove.Clear();
		}



		private class VehicleInPlatform
		{
			// Reference to the platform physics transform
			private Transform m_platformTransform;

			// Reference to the vehicle transform
			private Transform m_vehicleTransform;

			// Reference to the vehicle sprite
			private SpriteRenderer m_vehicleSprite;

			// Speed of the vehicles
			private float m_vehicleSpeed;

			// List of waypoints to iterate through
			private Vector2[] m_movementWaypoints;

			// Vector of the current movement
			// Calculated from the current and the target waypoint
			private Vector2 m_movementVector;

			// Position of the current target waypoint
			private Vector2 m_currentWaypointPos;

			// Value of the direction lerp progress
			private float m_currentLerpPos;

			// Speed of the direcion lerp
			// Depends on the physical distance between the 2 waypoints
			private float m_lerpSpeed;

			// Iterative waypoint index
			private int m_currentWaypoint;

			// Set to the next iterated value of waypoint index
			private int m_targetWaypoint;

			// Angle at which the platform stops providing force (in degrees)
			private float m_maxPlatformAngle;

			public VehicleInPlatform(Transform trans, SpriteRenderer sprite, float speed, Vector2[] movementWaypoints, Transform platformTransform, float startLerpPos, float maxPlatformAngle) 
			{
				m_vehicleTransform = trans;
				m_vehicleSprite = sprite;
				m_vehicleSpeed = speed;
				m_platformTransform = platformTransform;
				m_movementWaypoints = movementWaypoints;
				m_targetWaypoint = 0;
				m_currentWaypoint = 0;
				m_lerpSpeed = 0;
				m_maxPlatformAngle = maxPlatformAngle;
				// SetNextTargetWaypoint resets m_currentLerpPos to 0, so the start position must
				// be assigned after this call or it would be lost.
				SetNextTargetWaypoint ();
				m_currentLerpPos = startLerpPos;
			}

			// Set the next target waypoint
			// According to then new waypoint set, all the lerp variables are recalculated.
			// Also sprite might need to be flipped horizontally, if the target waypoint is on
			// the left side of the current waypoint.
			private void SetNextTargetWaypoint() 
			{
				// Set up the next waypoint
				m_currentWaypoint = m_targetWaypoint;
				m_targetWaypoint ++;
				// The route loops: after the last waypoint the target wraps to index 0.
				if (m_targetWaypoint == m_movementWaypoints.Length) 
				{
					m_targetWaypoint = 0;
				}

				// Set the current point as the iterted waypoint
				m_currentWaypointPos = m_movementWaypoints [m_currentWaypoint];
				Vector2 m_nextWaypointPos = m_movementWaypoints [m_targetWaypoint];
				m_movementVector = m_nextWaypointPos - m_currentWaypointPos;

				// Change x orientation of the sprite if he is going from right to left
				bool needFlipX = m_movementVector.x < 0;
				if (m_vehicleSprite.flipX != needFlipX) 
				{
					m_vehicleSprite.flipX = needFlipX;
				}

				// lerpSpeed is calculated considering the length of the movementVector
				float magnitude = m_movementVector.magnitude;
				// Lerp progress per second is speed over segment length, so every segment is
				// crossed at the same world speed. With speed 3 and a segment of length 6 this
				// gives 0.5, so the segment takes 2 seconds.
				m_lerpSpeed = (m_vehicleSpeed / magnitude);
				// Any progress past 1 is dropped, so each segment starts exactly on its waypoint.
				m_currentLerpPos = 0;
				return;
			}

			// Updates the current vehicle
			// If the max platform angle is not positive, the vehicle always keeps moving.
			// Otherwise the vehicle stops moving along its waypoints while the platform
			// is tilted more than the max platform angle.
			public void UpdateMovement() 
			{
				// Get platform angle
				bool moveAlongVector = true;
				if (m_maxPlatformAngle > 0) 
				{
					float platformAngle;
					// eulerAngles.z is in [0, 360). Shifting values above 180 gives a signed tilt,
					// so 350 becomes -10 and a tilt either way is caught.
					platformAngle = m_platformTransform.rotation.eulerAngles.z;

					// Get even (real) angle
					if (platformAngle > 180)
						platformAngle -= 360;

					// Stop moving when the platform is tilted too much
					if (Mathf.Abs (platformAngle) > m_maxPlatformAngle) 
					{
						moveAlongVector = false;
					}
				}
				
				if (moveAlongVector) 
				{
					// Lerp the movement
					m_currentLerpPos +=  m_lerpSpeed * Time.deltaTime;
					if (m_currentLerpPos >= 1) 
					{
						// Set waypoint to next and reset lerp values
						SetNextTargetWaypoint();
					}
				}
				
				// Calculate movement position according to lerpPos in the movementVecot from waypoinit
				Vector2 movementPos = m_currentWaypointPos + m_movementVector * m_currentLerpPos;
				// Waypoints are in platform-local space. The position is re-applied even while
				// stopped, so a halted vehicle still rides with the moving platform.
				m_vehicleTransform.position = m_platformTransform.TransformPoint(movementPos);
				// Rotation and scale are copied from the platform so the sprite matches its tilt
				// and size.
				m_vehicleTransform.rotation = m_platformTransform.rotation;
				m_vehicleTransform.localScale = m_platformTransform.localScale;
			}

			// Returns true if the two objects are the same
			public bool IsVehicle(Transform trans) 
			{
				return trans == m_vehicleTransform;
			}
		}
	}
}
