/*
 * Counts down to a launch, then flies the object upward with growing thrust until it passes a
 * height limit, where it unlocks an achievement, reports level completion and destroys itself.
 * Update switches on a two-state field: waiting compares Time.time with a deadline set in Start,
 * and flying integrates a damped velocity each frame. Engine power also sets how fast the rocket
 * turns upright and how strong the attached 2D point effector is, so nearby bodies are pushed
 * harder as thrust builds.
 */
namespace Balancity
{
    using UnityEngine;

    public class Rocket : MonoBehaviour
    {
        private enum State { WaitToLaunch, Flying }

        public float m_timeToLaunch = 10f;
        public GameObject m_particles;
        public GameObject m_audio;
        public float m_enginePowerAccel = 0.1f;
        public float m_rotationSpeed = 10f;
        public float m_velocityDampingFactor = 0.3f;
        public float m_destroyHeight = 1000f;
        public float m_forceMagnitude = 10f;

        public Achievement m_rocketAchievement;

        private float m_launchTimer = 0;
        private State m_state = State.WaitToLaunch;
        private Transform m_transform;
        private float m_enginePower = 0f;
        private Vector3 m_velocityVec = Vector3.zero;
        private Vector3 m_enginePowerVec = Vector3.zero;
        private PointEffector2D m_effector;
        
        protected void Start()
        {
            // This is an absolute deadline, so with the default of 10 the launch comes ten seconds
            // after Start.
            this.m_launchTimer = Time.time + this.m_timeToLaunch;

            this.m_transform = this.transform;

            this.m_effector = this.GetComponent<PointEffector2D>();
        }

        protected void Update()
        {
            switch (this.m_state)
            {
                case State.WaitToLaunch:
                    if (this.m_launchTimer <= Time.time)
                    {
                        // Detaching from the parent lets the rocket move in world space,
                        // independent of whatever it sat on.
                        this.m_transform.parent = null;

                        this.m_state = State.Flying;

                        this.m_particles.SetActive(true);
                        this.m_audio.SetActive(true);
                        this.m_effector.enabled = true;
                    }
                    break;
                case State.Flying:
                    this.m_enginePower += this.m_enginePowerAccel * Time.deltaTime;

                    this.m_transform.rotation = Quaternion.RotateTowards(this.m_transform.rotation, Quaternion.identity, this.m_rotationSpeed * this.m_enginePower * Time.deltaTime);

                    this.m_enginePowerVec.Set(0, this.m_enginePower, 0);
                    // Damping scales with frame time: with a factor of 0.3 and a 0.02 s frame, the
                    // velocity keeps 99.4% of its value.
                    this.m_velocityVec *= (1f - (this.m_velocityDampingFactor * Time.deltaTime));
                    // Thrust acts along the rocket's local up axis, so any tilt redirects it until
                    // the rotation reaches upright.
                    this.m_velocityVec += this.m_transform.TransformDirection(this.m_enginePowerVec) * Time.deltaTime;

                    this.m_transform.position += (this.m_velocityVec * Time.deltaTime);

                    this.m_effector.forceMagnitude = this.m_enginePower * this.m_forceMagnitude;

                    if (this.m_transform.position.y >= this.m_destroyHeight)
                    {
                        MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(this.m_rocketAchievement);
                        
                        Services.Telemetry.LevelCompleted(0);
                        Destroy(this.gameObject);
                    }
                    break;
            }

        }

        protected void OnDestroy()
        {

        }
    }
}
