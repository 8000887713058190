/*
 * Drives the orthographic game camera: two-finger pan and pinch zoom, animated look-at moves,
 * screen shakes and parallax. m_originalPos is the unshaken position that input, the look-at
 * animation, the limits and Load all write. Update moves it and clamps it to the limits.
 * LateUpdate then adds the FLJitter2D offset on top and, whenever the shown position changes,
 * passes the camera's offset from the parallax pivot to every registered ParallaxEffect. A shake
 * only replaces or cuts short the running one when its priority is higher or equal.
 */
using System.Collections.Generic;

using UnityEngine;


namespace Balancity
{
    /// <summary>
    /// Tuning for one kind of shake: m_time is its length in seconds, m_frequency divides the
    /// remaining time and so acts as the length of one sine cycle, and m_priority decides which
    /// shake may replace or abort another.
    /// </summary>
    [System.Serializable]
    public class JitterParams
    {
        public float m_time;
        public float m_amplitude;
        public float m_frequency;
        public int m_priority;
    };

    /// <summary>
    /// One active shake at a time, following a sine wave along one direction; m_priority belongs to
    /// the running shake and drops to 0 once it ends, so any new shake can then start.
    /// </summary>
    public class FLJitter2D
    {
        float m_JitterTime;
        float m_JitterFrequency;
        Vector2 m_JitterDirection;
        int m_priority;

        public void Start()
        {
            m_JitterTime = 0.0f;
            m_JitterFrequency = 0.0f;
            m_JitterDirection.Set(1.0f, 0.0f);
        }

        public void Initialize(JitterParams jitter, Vector2 direction)
        {
            // A lower-priority shake never replaces a running one; equal priority restarts it with
            // the new settings.
            if (jitter.m_priority < m_priority)
            {
                return;
            }
            Debug.Log("init jitter " + jitter.m_amplitude + " " + jitter.m_frequency + " " + jitter.m_time);
            m_JitterTime = jitter.m_time;
            m_JitterFrequency = jitter.m_frequency;
            // Amplitude scales the direction, so a direction of length 0.5 with amplitude 2 gives
            // a peak offset of 1.
            m_JitterDirection = jitter.m_amplitude * direction;
            m_priority = jitter.m_priority;
        }

        public Vector2 Update(float dt)
        {
            // Idle: priority goes back to 0 so any later shake is accepted.
            if (m_JitterTime <= 0.0f)
            {
                m_priority = 0;
                return Vector2.zero;
            }

            m_JitterTime -= dt;
            // Clamping to 0 makes this last call return sin(0) = 0, so the shake ends with no
            // offset.
            if (m_JitterTime < 0.0f)
            {
                m_JitterTime = 0.0f;
                m_priority = 0;
            }

            // The sine runs on the remaining time, so m_JitterFrequency works as the period: 0.5 s
            // left with 0.25 gives two full cycles, ending at zero when the time reaches 0.
            float val = Mathf.Sin((2 * Mathf.PI) * m_JitterTime / m_JitterFrequency);
            return val * m_JitterDirection;
        }

        public void Abort(int priority)
        {
            if (priority < m_priority)
            {
                return;
            }
            Debug.Log("abort jitter " + m_JitterFrequency + " " + m_JitterTime);
            if (m_JitterTime > 0.0f)
            {
                // Keeps only the part of the current cycle that is left, so the shake ends at its
                // next zero crossing instead of jumping: 0.7 s left with period 0.25 becomes 0.2
                // s.
                m_JitterTime = m_JitterTime % m_JitterFrequency;
            }
        }
    };
    
    [RequireComponent(typeof(Camera))]
    public class CameraController : MonoSingleton<CameraController>
    {
        const float kCameraZ = -10.0f;

        FLJitter2D m_JitterController;
        /// <summary>
        /// Unshaken camera position; the transform shows this plus the jitter offset.
        /// </summary>
        Vector3 m_originalPos;
        [SerializeField] JitterParams m_gameOverJitterParams;
        [SerializeField] JitterParams m_collisionJitterParams;
        /// <summary>
        /// Kinetic energy at which a building hit reaches the full collision shake; lower energy
        /// scales it down linearly.
        /// </summary>
        [SerializeField] float m_kineticForFullAmplitude;
        [SerializeField] JitterParams m_drillBlockJitterParams;
        [SerializeField] JitterParams m_destroyBlockJitterParams;
        [SerializeField] JitterParams m_earthquakeJitterParams;
        float m_initTouchDistanceSqr;

        /// <summary>
        /// Each pair holds the minimum in x and the maximum in y, in world units; the zoom pair
        /// bounds orthographicSize.
        /// </summary>
        [SerializeField] public Vector2 m_horizontalLimits;
        [SerializeField] public Vector2 m_verticalLimits;
        [SerializeField] public Vector2 m_zoomLimits;

        [SerializeField] Vector2 m_parallaxPivot;
        LinkedList<ParallaxEffect> m_parallaxObjects = new LinkedList<ParallaxEffect>();
    
        Transform m_transform;
		Camera m_camera;

        /// <summary>
        /// Look-at state: m_lookAtAnimPos moves toward m_lookAtTargetPos and is copied into
        /// m_originalPos on each step, while the zoom moves toward m_lookAtTargetZoom.
        /// </summary>
        bool m_lookAtAnimEnabled;
        [SerializeField] float m_lookAtAnimDefaultSpeed = 3.0f;
        float m_lookAtAnimSpeed;
        Vector3 m_lookAtTargetPos;
        float m_lookAtTargetZoom;

        Vector3 m_lookAtAnimPos;
        /// <summary>
        /// Transform position last written by LateUpdate; it shows when a shake has ended and the
        /// camera must return to m_originalPos.
        /// </summary>
        Vector3 m_lastPos;

        /// <summary>
        /// True from the second frame in a row with two touches; the first such frame only records
        /// the pivot and the distance.
        /// </summary>
        bool m_dragEnabled = false;
        Vector2 m_dragPivot;
        float m_zoomStartDistance;

		/// <summary>
		/// Serializable snapshot of the unshaken position, the zoom and the look-at state; z is not
		/// stored and comes back as kCameraZ.
		/// </summary>
		[System.Serializable]
		public class SavingData
		{
			public float m_posX;
			public float m_posY;
			public float m_size;
            public bool m_lookAtAnimEnabled;
            public float m_lookAtAnimSpeed;
            public float m_lookAtTargetPosX;
            public float m_lookAtTargetPosY;
            public float m_lookAtTargetZoom;
			public float m_lookAtAnimPosX;
			public float m_lookAtAnimPosY;
		}
			
        /// <summary>
        /// Starts an animated move toward pos from the current unshaken position. A zero targetZoom
        /// keeps the current zoom and a zero animSpeed uses m_lookAtAnimDefaultSpeed; any other
        /// zoom is first clamped to m_zoomLimits.
        /// </summary>
        public void LookAt(Vector2 pos, float targetZoom = 0, float animSpeed = 0)
        {
            m_lookAtAnimEnabled = true;
            m_lookAtTargetPos.Set(pos.x, pos.y, m_originalPos.z);
            m_lookAtAnimPos = m_originalPos;
            if (targetZoom == 0)
            {
                m_lookAtTargetZoom = m_camera.orthographicSize;
            }
            else
            {
                m_lookAtTargetZoom = Mathf.Clamp(targetZoom, m_zoomLimits.x, m_zoomLimits.y);
            }

            if (animSpeed == 0)
            {
                m_lookAtAnimSpeed = m_lookAtAnimDefaultSpeed;
            }
            else
            {
                m_lookAtAnimSpeed = animSpeed;
            }
        }

        void Start()
        {
            m_camera = GetComponent<Camera>();
            m_transform = GetComponent<Transform>();

            LevelConfig cfg = MonoSingleton<LevelConfig>.Instance;
            // The camera starts where the level config says, at the fixed depth; ApplyCameraLimits
            // below may still push it inside the allowed area.
            m_originalPos = new Vector3(cfg.m_cameraStartPos.x, cfg.m_cameraStartPos.y, kCameraZ);
            m_camera.orthographicSize = cfg.m_cameraStartZoom;
            m_JitterController = new FLJitter2D();
            m_JitterController.Start();

            ApplyCameraLimits();
        }

        /// <summary>
        /// Runs in LateUpdate so the shake is applied after this frame's movement. When the shown
        /// position differs from the unshaken one without jitter, as when a shake ends, the
        /// transform goes back to it with one more parallax refresh.
        /// </summary>
        void LateUpdate()
        {
            Vector2 deltaPos = m_JitterController.Update(Time.deltaTime);
            bool posUpdated = false;
            if (deltaPos.sqrMagnitude != 0)
            {
                //jitter
                m_transform.position = m_originalPos + new Vector3(deltaPos.x, deltaPos.y, 0);
                m_lastPos = m_transform.position;
                posUpdated = true;
            }
            else if (m_lastPos != m_originalPos)
            {
                m_transform.position = m_originalPos;
                m_lastPos = m_originalPos;
                posUpdated = true;
            }

			if(posUpdated)
			{
				UpdateParallaxObjects();
			}
        }

        void Update()
        {
            // Touch pan and zoom only run while MainLoop is enabled and the level allows camera
            // movement; the look-at animation below runs either way.
            if (MonoSingleton<MainLoop>.Instance.enabled && MonoSingleton<LevelConfig>.Instance.m_cameraMovementEnabled)
            {
                if (CameraPanAndZoom(MonoSingleton<LevelConfig>.Instance.m_limitCameraHorizontally,
                        MonoSingleton<LevelConfig>.Instance.m_limitCameraVertically))
                {
                    ApplyCameraLimits();

                    //stop anim after user manipulation
                    m_lookAtAnimEnabled = false;
                }
            }

            // Limits are applied again after each animation step because the animation writes
            // m_originalPos without checking them.
            if (m_lookAtAnimEnabled)
            {
                UpdateLookAtAnim();
                ApplyCameraLimits();
            }
        }

        /// <summary>
        /// Moves a fraction of the remaining distance each frame, so the move slows near the
        /// target: 10 units away at speed 3 with a 0.02 s frame gives a 0.6-unit step. The position
        /// stops changing within 0.1 units and the zoom within 0.1; the animation is over once both
        /// are close (under 0.5 and 0.2).
        /// </summary>
        void UpdateLookAtAnim()
        {
            //lerp position
            Vector3 distVec = m_lookAtTargetPos - m_lookAtAnimPos;
            float dist = distVec.magnitude;
            if (dist > 0.1f)
            {
                Vector3 dir = distVec.normalized;
                float distIncrement = dist * m_lookAtAnimSpeed;

                m_lookAtAnimPos = m_lookAtAnimPos + dir * distIncrement * Time.deltaTime;
                m_originalPos = m_lookAtAnimPos;
            }

            //lerp zoom
            float zoomDist = m_lookAtTargetZoom - m_camera.orthographicSize;
            float absZoomDist = Mathf.Abs(zoomDist);
            if (absZoomDist > 0.1)
            {
                float zoomIncrement = zoomDist * m_lookAtAnimSpeed;
                m_camera.orthographicSize = m_camera.orthographicSize + zoomIncrement * Time.deltaTime;
            }

            //End of anim
            if (dist < 0.5f && absZoomDist < 0.2f)
            {
                m_lookAtAnimEnabled = false;
            }

            //ignore Jitter
            m_transform.position = m_originalPos;
        }

        public float GetCurrentZoom()
        {
            return m_camera.orthographicSize;
        }

        public Vector2 GetVerticalLimits()
        {
            return m_verticalLimits;
        }

        /// <summary>
        /// Only raises the top limit: with a top of 20, a value of 15 leaves it at 20 and 25 makes
        /// it 25.
        /// </summary>
        public void ExtendVerticalLimit(float limit)
        {
            m_verticalLimits.y = Mathf.Max(m_verticalLimits.y, limit);
        }

        /// <summary>
        /// Clamps the unshaken position so the visible area stays inside the limits. Half the view
        /// width is orthographicSize times aspect: size 5 with aspect 2 gives 10, so horizontal
        /// limits of -20 to 20 keep camX within -10 to 10. When the view is wider than the limits
        /// the right-edge check runs last and wins; vertically the bottom check wins. The transform
        /// is written only when something was clamped.
        /// </summary>
        void ApplyCameraLimits()
        {
            float widescreenX = m_camera.orthographicSize * m_camera.aspect;
            float screenY = m_camera.orthographicSize;
            float camX = m_originalPos.x;
            float camY = m_originalPos.y;
            bool cameraModified = false;
            
            //Clamp Camera within Limits
            if ((camX - widescreenX) < m_horizontalLimits.x)
            {
                camX = m_horizontalLimits.x + widescreenX;
                cameraModified = true;
            }
            if ((camX + widescreenX) > m_horizontalLimits.y)
            {
                camX = m_horizontalLimits.y - widescreenX;
                cameraModified = true;
            }
            if ((camY + screenY) > m_verticalLimits.y)
            {
                camY = m_verticalLimits.y - screenY;
                cameraModified = true;
            }
            if ((camY - screenY) < m_verticalLimits.x)
            {
                camY = m_verticalLimits.x + screenY;
                cameraModified = true;
            }

            if(cameraModified)
            {
                m_originalPos = new Vector3(camX, camY, m_originalPos.z);
                m_transform.position = m_originalPos;
            }
        }

        /// <summary>
        /// Needs exactly two touches; any other count ends the gesture. Each frame compares the
        /// fingers' midpoint and spacing with the previous frame's values, so pan and zoom build up
        /// step by step.
        /// </summary>
        bool CameraPanAndZoom(bool limitHorizontally = false, bool limitVertically = false)
        {
            bool cameraMoved = false;
            

            if (MonoSingleton<GameInput>.Instance.TouchCount == 2)
            {
                MonoSingleton<HudBuildButtons>.Instance.HideBuildButtons(false);
                var touch1 = MonoSingleton<GameInput>.Instance.GetTouchState(0);
                var touch2 = MonoSingleton<GameInput>.Instance.GetTouchState(1);

                Vector2 midpoint = (touch1.UIPos + touch2.UIPos) * 0.5f;
                float distance = (touch1.UIPos - touch2.UIPos).magnitude;

                if (m_dragEnabled == false)
                {
                    m_dragEnabled = true;
                }
                else
                {
                    if (midpoint != m_dragPivot)
                    {
                        // Converts both midpoints to world space and moves the camera the opposite
                        // way, so the world point under the fingers stays under them.
                        Vector3 moveVec = m_camera.ScreenToWorldPoint(midpoint) - m_camera.ScreenToWorldPoint(m_dragPivot);
                        m_originalPos -= moveVec;
                        // Locking an axis sets it to 0 rather than keeping its old value.
                        if (limitVertically)
                        {
                            m_originalPos.y = 0f;
                        }
                        if (limitHorizontally)
                        {
                            m_originalPos.x = 0f;
                        }
                        m_transform.position = m_originalPos;
                        cameraMoved = true;
                    }

                    if (distance != m_zoomStartDistance)
                    {
                        // Previous spacing over current spacing: fingers spreading from 100 to 200
                        // pixels give 0.5, so a size of 6 becomes 3 (zoomed in) before the clamp
                        // to m_zoomLimits.
                        float zoomScale = m_zoomStartDistance / distance;
                        float newZoom = m_camera.orthographicSize * zoomScale;
                        newZoom = Mathf.Clamp(newZoom, m_zoomLimits.x, m_zoomLimits.y);
                        m_camera.orthographicSize = newZoom;
                        cameraMoved = true;
                    }
                }

                m_dragPivot = midpoint;
                m_zoomStartDistance = distance;
            }
            else
            {
                m_dragEnabled = false;
            }

            return cameraMoved;
        }

        public void GameOverShake()
        {
            Debug.Log("GameOverShake");
            // insideUnitCircle gives a random direction with a length of up to 1, so the strength
            // varies between calls, up to the configured amplitude.
            m_JitterController.Initialize(m_gameOverJitterParams, Random.insideUnitCircle);
        }

        public void BuildingHitSHake(float kineticEnergy)
        {
            Debug.Log("BuildingHitSHake " + kineticEnergy);

            // Energy over the full-amplitude energy, capped at 1: 50 against 200 gives 0.25. This
            // shake is purely vertical.
            float amplitude = kineticEnergy / m_kineticForFullAmplitude;
            if (amplitude > 1)
            {
                amplitude = 1;
            }
            m_JitterController.Initialize(m_collisionJitterParams, new Vector2(0.0f, amplitude));
        }

        public void DrillBlockShake()
        {
            Debug.Log("DrillBlockShake ");
            m_JitterController.Initialize(m_drillBlockJitterParams, Random.insideUnitCircle);
        }

        public void StopDrillJitter()
        {
            Debug.Log("StopDrillJitter ");
            // Cuts the running shake short only when the drill's priority is at least that of the
            // running shake.
            m_JitterController.Abort(m_drillBlockJitterParams.m_priority);
        }

        public void DestroyBlockShake()
        {
            Debug.Log("DestroyBlockShake");
            m_JitterController.Initialize(m_destroyBlockJitterParams, Random.insideUnitCircle);
        }

        public void EarthquakeShake(float intensity)
        {
            Debug.Log("EarthquakeShake " + intensity);
            // Horizontal shake, with intensity multiplying the configured amplitude.
            m_JitterController.Initialize(m_earthquakeJitterParams, new Vector2(intensity, 0.0f));
        }

        private void UpdateParallaxObjects()
        {
            // Uses the shown position, jitter included, so parallax layers shake along with the
            // camera.
            Vector3 pos = transform.position;
            float x = pos.x - m_parallaxPivot.x;
            float y = pos.y - m_parallaxPivot.y;

            foreach (ParallaxEffect obj in m_parallaxObjects)
            {
                obj.UpdateParallax(x, y);
            }
        }

        public void RegisterParallaxObject(ParallaxEffect obj)
        {
            m_parallaxObjects.AddLast(obj);
        }

        public void UnregisterParallaxObject(ParallaxEffect obj)
        {
            m_parallaxObjects.Remove(obj);
        }

		/// <summary>
		/// Saves m_originalPos rather than the transform, so a shake in progress is not stored.
		/// </summary>
		public SavingData Save()
		{
            return new SavingData()
            {
                m_posX = m_originalPos.x,
                m_posY = m_originalPos.y,
                m_size = m_camera.orthographicSize,
                m_lookAtAnimEnabled = m_lookAtAnimEnabled,
                m_lookAtAnimSpeed = m_lookAtAnimSpeed,
                m_lookAtTargetPosX = m_lookAtTargetPos.x,
                m_lookAtTargetPosY = m_lookAtTargetPos.y,
                m_lookAtTargetZoom = m_lookAtTargetZoom,
                m_lookAtAnimPosX = m_lookAtAnimPos.x,
                m_lookAtAnimPosY = m_lookAtAnimPos.y
            };
		}

		/// <summary>
		/// Needs m_transform and m_camera, which Start assigns. The position is clamped to the
		/// current limits before the look-at state is restored, so a saved animation carries on
		/// toward its saved target.
		/// </summary>
		public void Load(SavingData fsd)
		{
			m_originalPos = new Vector3(fsd.m_posX, fsd.m_posY, kCameraZ);
			m_transform.position = m_originalPos;
			m_camera.orthographicSize = fsd.m_size;
            ApplyCameraLimits();

            m_lookAtAnimEnabled = fsd.m_lookAtAnimEnabled;
            m_lookAtAnimSpeed = fsd.m_lookAtAnimSpeed;
            m_lookAtTargetPos = new Vector3(fsd.m_lookAtTargetPosX, fsd.m_lookAtTargetPosY, m_originalPos.z);
            m_lookAtTargetZoom = fsd.m_lookAtTargetZoom;
            m_lookAtAnimPos = new Vector3(fsd.m_lookAtAnimPosX, fsd.m_lookAtAnimPosY, m_originalPos.z);
		}
    };
} // namespace Balancity
