/*
 * Drives one helicopter unit that wanders near its home station, flies to the targets it is given
 * and plays an attack over them. FixedUpdate runs a four-state machine. Idle counts down a random
 * wait, and MoveAroundBase flies to a random point above the station. MoveToTargetPos flies to a
 * hover point beside the current target, and WaitAttackToFinish holds until the attack deadline
 * passes. Movement and sprite tilt are simulated by hand each physics step from m_currentVel and
 * m_targetPos, without a rigidbody. Targets arrive through SetNextTarget; one extra target can
 * wait in a queue while busy, and StartMoveAroundBase picks it up.
 */
using UnityEngine;


namespace Balancity
{
	public class Chopper: MonoBehaviour
	{
		/// <summary>
		/// IsBusy treats the last two states as busy; ChopperManager uses that to prefer choppers
		/// that are idle or wandering.
		/// </summary>
		public enum State{
							MoveAroundBase,
							Idle,
							MoveToTargetPos,
							WaitAttackToFinish
						 }

		/// <summary>
		/// Per-target-type tuning. A chopper can only attack the types listed in m_targetTypeDefs,
		/// and ChopperManager registers it under each listed type.
		/// </summary>
		[System.Serializable]
		public class TargetTypeDef
		{
			public ChopperTarget.Type		    m_targetType;
			////////////////////////////
			public GameObject m_attackPrefab;
			/// <summary>
			/// x is the horizontal gap from the target where the chopper hovers, mirrored to the
			/// side it approaches from; y is added unmirrored.
			/// </summary>
			public Vector2 m_targetOffset;
			/// <summary>
			/// Offset from the chopper where the attack prefab spawns; x is mirrored so it points
			/// toward the target.
			/// </summary>
			public Vector2 m_attackPivot;
			////////////////////////////
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		[Header("Targets")]
		public TargetTypeDef[]					m_targetTypeDefs;
		[Tooltip("Prefab instantiated over the target when the target is clicked and added to the chopper queue")]
		public GameObject						m_targetSignalPrefab;
		[Tooltip("Prefab instantiated over the chopper when the target is clicked and added to the chopper queue")]
		public GameObject						m_chopperSignalPrefab;
		
		/////////////////////////////////////////////////////////////////////////////////////////
		[Header("Movement")]
		public float							m_drag = 0.2f;
		/// <summary>
		/// Acceleration per second added toward the destination while it is farther than
		/// m_slowDownDistance.
		/// </summary>
		public float							m_movementForce = 2.0f;
		public float							m_maxSpeed = 5.0f;
		/// <summary>
		/// Inside this distance, speed falls linearly with the remaining distance instead of
		/// accelerating.
		/// </summary>
		public float							m_slowDownDistance = 4.0f;
		/// <summary>
		/// Degrees per second the tilt may change toward the wanted pitch.
		/// </summary>
		public float							m_pitchSpeed = 720.0f;
		/// <summary>
		/// Tilt in degrees reached at m_maxSpeed; slower flight tilts proportionally less.
		/// </summary>
		public float							m_maxPitch = 15.0f;
		
		/// <summary>
		/// Velocity integrated by hand in FixedUpdate; saved and restored by Save/Load.
		/// </summary>
		private Vector3							m_currentVel = new Vector3(0,0,0);
		/// <summary>
		/// Current destination. Its meaning depends on m_state: a wander point, a hover point
		/// beside a target, or the current position while idle.
		/// </summary>
		private Vector3							m_targetPos = new Vector3(0,0,0);

		/////////////////////////////////////////////////////////////////////////////////////////
		[Header("Behavior")]
		public Vector2							m_wanderingAreaSize;
		/// <summary>
		/// Range of idle pause in seconds, x as minimum and y as maximum.
		/// </summary>
		public Vector2							m_idleWaitTimeRange;
		private float							m_idleTimer;
		private State							m_state;
		private BasicStation					m_base;	
		private float							m_currentPitch;

		/// <summary>
		/// Speed held when braking began; the braking ramp scales from it, so slowing down
		/// continues smoothly from the cruise speed.
		/// </summary>
		private float							m_speedBeforeStopping;
		private SpriteRenderer					m_srenderer;
		private ChopperTarget					m_currentTarget;

		/// <summary>
		/// Holds at most one queued target; a later SetNextTarget while busy overwrites it.
		/// </summary>
		private ChopperTarget					m_nextTarget = null;

		/// <summary>
		/// Absolute Time.time at which the running attack ends.
		/// </summary>
		private float							m_attackTime	= 0;
		private GameObject						m_attackObject = null;

		public bool IsBusy()
		{
			return m_state == State.MoveToTargetPos || m_state == State.WaitAttackToFinish;
		}

		/// <summary>
		/// Switches straight to flying at the target and drops any wander destination. The hover
		/// point is computed once here, from the side the chopper is on now.
		/// </summary>
		private void SetTarget(ChopperTarget target)
		{
			m_targetPos		= GetTargetPosForTarget(target);
			m_currentTarget	= target;
			m_state = State.MoveToTargetPos;
		}

		public void SetNextTarget(ChopperTarget target)
		{
            // Feedback markers over the target and over the chopper, parented so they follow, and
            // removed after 5 seconds.
            GameObject targetSignalGo = Instantiate(m_targetSignalPrefab, target.transform.position, Quaternion.identity);
			if(targetSignalGo != null)
			{
                targetSignalGo.transform.SetParent(target.transform);
                Destroy(targetSignalGo, 5.0f);
			}
			
			GameObject chopperSignalGo = Instantiate(m_chopperSignalPrefab, transform.position, Quaternion.identity);
			if(chopperSignalGo != null)
			{
                chopperSignalGo.transform.SetParent(transform);
                Destroy(chopperSignalGo, 5.0f);
			}
			
			
			
			if(!IsBusy())
			{
				SetTarget(target);
			}
			else
			{
				// Overwrites any target that was already queued.
				m_nextTarget = target;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		private TargetTypeDef GetTargetTypeDef(ChopperTarget.Type type)
		{
			// Returns the first definition for the type, or null with an error log when the
			// chopper does not support it.
			foreach(TargetTypeDef ttd in m_targetTypeDefs)
			{
				if(ttd.m_targetType == type)
				{
					return ttd;
				}
			}
			Debug.LogError("chopper " + gameObject.name + " can't handle target type " + type.ToString());
			return null;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		private Vector3 GetTargetPosForTarget(ChopperTarget target)
		{
			TargetTypeDef ttd = GetTargetTypeDef( target.GetTargetType());
			Vector3 pos = target.transform.position;
			// A chopper left of the target hovers on its own side. For example, with the target at
			// x=10, offset 3 and the chopper at x=2, the hover point is x=7. From x=15 it would be
			// x=13.
			if(transform.position.x < pos.x)
			{
				pos.x -= ttd.m_targetOffset.x;
			}
			else
			{
				pos.x += ttd.m_targetOffset.x;
			}
			pos.y += ttd.m_targetOffset.y;
			pos.z = 0;
			return pos;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public ChopperSaveData Save()
		{
			ChopperSaveData csd = new ChopperSaveData();
			csd.baseID = m_base.BlockID;
			csd.position.Set(transform.position);
			csd.currentVel.Set(m_currentVel);
			csd.currentPitch = m_currentPitch;
			csd.targetPos.Set(m_targetPos);
			csd.state = m_state;
			csd.idleTimer = m_idleTimer;
			// The attack deadline is stored as seconds remaining, so it survives a reload where
			// Time.time restarts.
			csd.attackTimer = m_attackTime - Time.time;
			return csd;
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		public void Load(ChopperSaveData csd)
		{
			transform.position = csd.position.Get();
			m_currentVel = csd.currentVel.Get();
			m_currentPitch = csd.currentPitch;
			m_targetPos = csd.targetPos.Get();
			m_state = csd.state;
			m_idleTimer = csd.idleTimer;
			// Rebuilds the absolute deadline from the remaining seconds stored by Save.
			m_attackTime = Time.time + csd.attackTimer;
		}
		/////////////////////////////////////////////////////////////////////////////////////////
		void Start()
		{
			m_srenderer = GetComponent<SpriteRenderer>();
			// Starts the braking reference at full speed, so the first approach brakes from
			// m_maxSpeed.
			m_speedBeforeStopping = m_maxSpeed;
			// Registration files this chopper under every target type it lists, so dispatch can
			// find it.
			MonoSingleton<ChopperManager>.Instance.RegisterChopper(this);
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void StartMoveAroundBase()
		{
			// A queued target takes priority over wandering. Because the post-attack and
			// lost-target paths both come through here, the queue is consumed here.
			if(m_nextTarget != null)
			{
				SetTarget(m_nextTarget);
				m_nextTarget = null;
				return;
			}

			// Without a base, the previous m_targetPos is kept as the wander point.
			if(m_base)
			{
				var basePos = m_base.transform.position;
				var w = m_wanderingAreaSize.x * 0.5f;
				m_targetPos.x = basePos.x + Random.Range(-w, w);
				// The wander point lies within half the area width either side of the base and up
				// to the full height above it. For example, a size of (10,4) gives x in base±5 and
				// y in base to base+4.
				m_targetPos.y = basePos.y + Random.Range(0, m_wanderingAreaSize.y);
				m_targetPos.z = 0;
			}

			m_state = State.MoveAroundBase;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void StartIdle()
		{
			m_state = State.Idle;
			// Random.Range on floats picks a wait between x and y inclusive.
			m_idleTimer = Random.Range(m_idleWaitTimeRange.x, m_idleWaitTimeRange.y);
		}


		/////////////////////////////////////////////////////////////////////////////////////////
		void FixedUpdate() 
		{
			float dt = Time.fixedDeltaTime;
			Vector3 currentPos = transform.position;
			
			// z is dropped so arrival is judged in 2D only.
			Vector3 toPosVec = m_targetPos - currentPos;
			toPosVec.z = 0;
            Vector3 dir = toPosVec;
            float distToDestination = dir.magnitude;
			// Guard keeps dir from dividing by zero when already on the destination.
			if(distToDestination > 0)
				dir /= distToDestination;
			
			float currentSpeed = m_currentVel.magnitude;
			// Distance covered this step at the current speed. Arrival means the destination is
			// nearer than this step or nearer than 0.5 units, so fast choppers do not overshoot
			// and oscillate.
			float distToTravel = dt * currentSpeed;
			
			switch(m_state)
			{
				case State.Idle:
					
					m_idleTimer -= dt;
					// Pinning the target to the current position and zeroing the distance makes
					// the velocity code below produce zero, so the chopper hovers in place.
					m_targetPos = currentPos;
					distToDestination = 0;
					dir = Vector3.right;
					if(m_idleTimer < 0)
					{
						StartMoveAroundBase ();
					}
					break;
				
				case State.MoveAroundBase:
					if(distToDestination < distToTravel || distToDestination < 0.5f)
					{
						StartIdle();
						m_targetPos = currentPos;
						distToDestination = 0;
						dir = Vector3.right;
					}
					break;
					
				case State.MoveToTargetPos:
					// The target is destroyed once it has been hit long enough, and a destroyed
					// Unity object compares equal to null. The chopper then returns to wandering,
					// or goes to its queued target.
					if(m_currentTarget == null){
						StartMoveAroundBase();
					}
					else if(distToDestination < distToTravel || distToDestination < 0.5f)
					{
						StartAttack();
					}
					break;
				
				case State.WaitAttackToFinish:
					if(Time.time >= m_attackTime)
					{
						FinishAttack();
						// FinishAttack first removes the attack object; StartMoveAroundBase then
						// prefers any queued target over wandering.
						StartMoveAroundBase();
					}
					break;
			}

			Vector3 newVel;
			
			if(distToDestination > m_slowDownDistance)
			{
				// When far away, the chopper accelerates along dir, clamps to m_maxSpeed and
				// records that speed for the later braking ramp.
				newVel = m_currentVel + dir * (m_movementForce * dt);
				float nvMag = newVel.magnitude;
				if(nvMag > 0)
				{
					float realmaxspeed = System.Math.Min(nvMag, m_maxSpeed);
					newVel = realmaxspeed / nvMag * newVel;
					m_speedBeforeStopping = realmaxspeed;
				}
				else
				{
					m_speedBeforeStopping = nvMag;
				}
			}
			else
			{
				if(distToDestination > 0)
				{
					// When near, the speed is a fraction of the pre-braking speed. For example, 5
					// speed, slow-down distance 4 and 1 unit left gives 1.25. The velocity is
					// aimed straight at the destination, which removes any sideways drift.
					float wantedMag = m_speedBeforeStopping * (distToDestination / m_slowDownDistance);
					float realMag = System.Math.Min(wantedMag, m_maxSpeed);
					newVel = realMag / distToDestination * toPosVec;
				}
				else
				{
					newVel = Vector3.zero;
				}
				
			}
			m_currentVel = newVel;
			// Drag removes m_drag of the velocity per second, applied after steering. For example,
			// 0.2 drag at dt 0.02 trims 0.4% each step.
			m_currentVel -= m_currentVel * m_drag * dt;
			currentPos += m_currentVel * dt;
			
			transform.position = currentPos;
			
			/////////////////
			if(m_srenderer != null && m_state != State.WaitAttackToFinish)
			{
				float wantedPitch = 0;
				
				Vector3 eulerAngles = transform.eulerAngles;
				float cp = m_currentPitch;
				// The sprite faces the travel direction. When the facing flips, the stored pitch
				// is negated so the visible tilt does not jump.
				if(m_currentVel.x < 0)
				{
					if(!m_srenderer.flipX)
					{
						cp = -cp;
					}
					m_srenderer.flipX = true;
					// Moving left tilts positive and moving right negative. The amount scales with
					// the speed fraction, so half of m_maxSpeed gives half of m_maxPitch.
					wantedPitch = m_maxPitch;
				}
				else
				{
					if(m_srenderer.flipX)
					{
						cp = -cp;
					}
					m_srenderer.flipX = false;
					wantedPitch = -m_maxPitch;
				}
				
				float factor = m_currentVel.magnitude / m_maxSpeed;
				wantedPitch *= factor;
				
				float rotAmount = m_pitchSpeed * dt;
				// Steps toward the wanted pitch by at most m_pitchSpeed*dt and snaps when within
				// one step, so the tilt settles instead of jittering around the goal.
				if(System.Math.Abs(cp - wantedPitch) < rotAmount)
				{
					cp = wantedPitch;
				}
				else if(cp > wantedPitch)
				{
					cp -= rotAmount;
				}
				else
				{
					cp += rotAmount;
				}
				eulerAngles.z = cp;
				transform.eulerAngles = eulerAngles;
				
				m_currentPitch = cp;
				
			}
			
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void OnDrawGizmosSelected() 
		{
			
			Gizmos.color = Color.blue;
			// The line to the destination turns white inside the braking distance. The green line
			// shows the heading, 1 unit long at rest and up to 3 at max speed.
			if( (m_targetPos - transform.position).magnitude < m_slowDownDistance)
			{
				Gizmos.color = Color.white;
			}
			Gizmos.DrawLine(transform.position, m_targetPos);

			Gizmos.color = Color.green;
			float factor = m_currentVel.magnitude / m_maxSpeed;
			Gizmos.DrawLine(transform.position, transform.position + m_currentVel.normalized * (1.0f + 2.0f * factor));
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		public void Init(BasicStation bb)
		{
			m_base = bb;
			// Sets the first wander point around the new base, or takes a queued target if one
			// exists.
			StartMoveAroundBase();
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		public void BaseHasBeenDestroyed()
		{
			// Clearing the base first stops OnDestroy from notifying a station that is itself
			// being destroyed.
			m_base = null;
			DestroyObject (gameObject);
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		protected void OnDestroy()
		{
			/////////////////////////////////////////////////
			if(m_base != null)
			{
				// Lets the station know it lost this chopper when the chopper is removed for any
				// other reason.
				m_base.ChopperWasDestroyed();
				m_base = null;
			}
			/////////////////////////////////////////////////
			if(MonoSingleton<ChopperManager>.Instance != null)
			{
				// The instance check lets teardown proceed when the manager is already gone.
				MonoSingleton<ChopperManager>.Instance.UnregisterChopper (this);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		void StartAttack()
		{
            Vector3 chopperPos = transform.position;
			ChopperTarget.Type tt	= m_currentTarget.GetTargetType();
			TargetTypeDef	ttd		= GetTargetTypeDef(tt);
			Vector3 tp				= m_currentTarget.transform.position;

			float attackX = chopperPos.x;
			Quaternion attackRot;
			// Fires toward the target's side. Spawning to the left flips the sprite and turns the
			// attack prefab 180 degrees around y so it mirrors.
			if(chopperPos.x < tp.x)
			{
				attackX += ttd.m_attackPivot.x;
				attackRot = Quaternion.identity;
				m_srenderer.flipX = false;
			}
			else
			{
				attackX -= ttd.m_attackPivot.x;
				attackRot = Quaternion.AngleAxis(180.0f, Vector3.up);
				m_srenderer.flipX = true;
			}

			Vector3 attackPos = new Vector3(attackX, ttd.m_attackPivot.y + chopperPos.y, 0);
			m_attackObject = Instantiate(ttd.m_attackPrefab, attackPos, attackRot);
			if(m_attackObject == null)
			{
				Debug.LogError("Could not instantiate chopper attack prefab for chopper " + gameObject.name + " and type " + tt.ToString());
				StartMoveAroundBase();
				return;
			}
			// Parenting makes the attack follow the chopper and be destroyed along with it.
			m_attackObject.transform.SetParent(transform);

			// The attack length comes from the prefab's ChopperAttack. Without one, the instance
			// is discarded and the chopper resumes wandering or takes its queued target.
			ChopperAttack ca = m_attackObject.GetComponentInChildren<ChopperAttack>();
			if(ca == null)
			{
				Debug.LogError("Missing ChopperAttack component in attack prefab: " + m_attackObject.name);
				Destroy(m_attackObject);
				StartMoveAroundBase();
				return;
			}

			// FixedUpdate compares this deadline against Time.time to end the attack.
			m_attackTime = Time.time + ca.m_attackDuration;
			m_state = State.WaitAttackToFinish;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void FinishAttack()
		{
			Destroy(m_attackObject);
		}
	}
}
