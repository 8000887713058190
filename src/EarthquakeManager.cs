/*
 * Schedules and runs earthquakes as a singleton driven from FixedUpdate. Each physics step,
 * CheckNewEarthquake starts a quake once three conditions hold: the residential population reaches
 * the minimum, the scheduled timestamp has passed, and the level enables earthquakes.
 * StartEarthquake fixes absolute timestamps for the end of the warm-up, the midpoint and the end,
 * then schedules the next quake. UpdateActiveEarthquake does nothing through the warm-up. After
 * that it shakes the camera and pushes the platforms once a second with alternating sign, and at
 * the midpoint it spawns fires and falling citizens and starts the siren. Save and Load store
 * every timestamp as an offset from Time.time.
 */
using UnityEngine;

namespace Balancity
{
    public class EarthquakeManager : MonoSingleton<EarthquakeManager>
    {
        public AudioClip m_sirenSound;

        public float m_earthquakeWarmTime = 10f;
        public int m_minPopulationForEarthquakes = 100;

        /// <summary>
        /// Each vector is used as a min/max pair for Random.Range; the wait is divided by the
        /// level's frequency factor, while intensity and duration are multiplied by their level
        /// factors.
        /// </summary>
        public Vector2 m_earthquakeWaitTime;
        public Vector2 m_earthquakeIntensity;
        public Vector2 m_earthquakeDuration;

        public float m_torqueOnPlatformIntensityFactor = 1f;

        /// <summary>
        /// Multiplies only the warm-up time, not the wait between quakes or the duration.
        /// </summary>
        public float m_waitTimeOverrideFactor = 1f;

        public bool m_hideAdvisorText = false;

        /// <summary>
        /// Absolute Time.time; until Init or Load sets it, the value 0 means the first check that
        /// passes the population and enabled tests starts a quake at once.
        /// </summary>
        private float m_nextEarthquakeTimeStamp = 0f;
        private bool m_activeEarthquake = false;
        /// <summary>
        /// Nonzero while the warm-up is still pending; UpdateActiveEarthquake sets it to 0 when the
        /// warm-up ends, and Save and Load keep that 0 as a sentinel.
        /// </summary>
        private float m_activeStartTime;
        private float m_activeEndTime;
        private float m_activeIntensity;
        /// <summary>
        /// Midpoint of the quake: fires and citizens spawn here, and the shake intensity starts
        /// fading from this time on.
        /// </summary>
        private float m_activeFiresTime = 0;
        private int m_activeFiresToSpawn = 0;
        private int m_activeCitizensToSpawn = 0;

        private float m_activeShakeTime = 0;

        /// <summary>
        /// Flips after every pulse, so consecutive pushes on the platforms alternate direction.
        /// </summary>
        private float m_activeTorqueSign = 1f;
        /// <summary>
        /// Non-null while a siren is held, so StartAlarmSound never starts a second one.
        /// </summary>
        private AudioSource m_alarmSFX;

        [System.Serializable]
        public class SavingData
        {
            /// <summary>
            /// Load treats -1 as "no schedule stored" and draws a fresh wait; a newly constructed
            /// SavingData therefore reschedules.
            /// </summary>
            public float m_nextEarthquakeTimeStamp = -1f;
            public bool m_activeEarthquake;
            public float m_activeStartTime;
            public float m_activeEndTime;
            public float m_activeIntensity;
            public float m_activeFiresTime;
            public int m_activeFiresToSpawn;
            public int m_activeCitizensToSpawn;
            public float m_activeShakeTime;

            public float m_activeTorqueSign = 1f;
        }

        protected override void SingletonAwake()
        {
        }

        public bool IsEarthquakeActive()
        {
            return m_activeEarthquake;
        }

        private void CalculateNextEarthquakeTime()
        {
            float now = Time.time;
            // Example: wait range (20, 40) and frequency factor 2 give a quake 10 to 20 seconds
            // from now; a factor of 0 makes the float division yield positive infinity, so no
            // quake ever falls due.
            m_nextEarthquakeTimeStamp = now + (Random.Range(m_earthquakeWaitTime.x, m_earthquakeWaitTime.y) / MonoSingleton<LevelConfig>.Instance.m_earthquakesFrequencyFactor);

            Debug.Log("Next earthquake scheduled at: " + m_nextEarthquakeTimeStamp);
        }

        public void Init()
        {
            CalculateNextEarthquakeTime();
        }

        void FixedUpdate()
        {
            // The check runs before the update, so a quake started this step is also updated this
            // step, which returns early because its warm-up has just begun.
            CheckNewEarthquake();

            if (m_activeEarthquake)
            {
                UpdateActiveEarthquake();
            }
        }

        private void UpdateActiveEarthquake()
        {
            float now = Time.time;

            // While the warm-up runs, the method returns here; on the first step past it, the
            // sentinel is cleared and the advisor text is shown with true.
            if (m_activeStartTime != 0)
            {
                if (now < m_activeStartTime)
                {
                    return;
                }
                else
                {
                    m_activeStartTime = 0;

                    if (!m_hideAdvisorText)
                    {
                        MonoSingleton<Advisor>.Instance.ShowEarthquakeText(true);
                    }
                }
            }

            // Ending only clears the flag; leftover fire or citizen counts are not spawned.
            if (now >= m_activeEndTime)
            {
                m_activeEarthquake = false;
                return;
            }

            float intensityAdjust = 1f; 

            // From the midpoint on, every pending fire and citizen spawns in a single step; the
            // counters then sit at zero, so later steps only recompute the fade.
            if (now >= m_activeFiresTime)
            {
                if (m_activeFiresToSpawn != 0)
                {
                    while (m_activeFiresToSpawn > 0)
                    {
                        MonoSingleton<FireMgr>.Instance.StartFire();
                        m_activeFiresToSpawn--;
                    }

                    StartAlarmSound();
                }

                if (m_activeCitizensToSpawn != 0)
                {
                    while (m_activeCitizensToSpawn > 0)
                    {
                        // If no residential block is returned, the counter still decrements, so
                        // that citizen is simply not spawned.
                        BaseBlock block = MonoSingleton<MainLoop>.Instance.GetRandomBlock(BlockType.Residential);
                        if (block != null)
                        {
                            MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenAtPos(block.transform.position, block.GetVelocity(), null);
                        }
                        m_activeCitizensToSpawn--;
                    }
                }

                // Linear fade from 1 at the midpoint to 0 at the end, e.g. midpoint 20, end 30,
                // now 25 gives (30-25)/(30-20) = 0.5.
                intensityAdjust = (m_activeEndTime - now) / (m_activeEndTime - m_activeFiresTime);
            }

            // Limits shake and force to one pulse per second of game time.
            if (now >= m_activeShakeTime)
            {
                m_activeShakeTime = now + 1f;
                MonoSingleton<CameraController>.Instance.EarthquakeShake(m_activeIntensity * intensityAdjust);

                MonoSingleton<MainLoop>.Instance.ApplyForceToPlatforms(m_activeIntensity * intensityAdjust * m_torqueOnPlatformIntensityFactor * m_activeTorqueSign);
                m_activeTorqueSign = -m_activeTorqueSign;
            }
            
        }

        private void CheckNewEarthquake()
        {
            if (MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_minPopulationForEarthquakes)
            {
                return;
            }

            if (m_nextEarthquakeTimeStamp > Time.time)
            {
                return;
            }

            if (!MonoSingleton<LevelConfig>.Instance.m_earthquakesEnabled)
            {
                return;
            }

            StartEarthquake();
        }

        public void StartEarthquake()
        {
            float now = Time.time;
            // Example: now 100, warm time 10, override 1, duration 20 give start 110, fires 120,
            // end 130, and 10 fires plus 10 citizens.
            float duration = Random.Range(m_earthquakeDuration.x, m_earthquakeDuration.y) * MonoSingleton<LevelConfig>.Instance.m_earthquakesDurationFactor;

            m_activeEarthquake = true;
            float warmTime = m_earthquakeWarmTime * m_waitTimeOverrideFactor;
            m_activeStartTime = now + warmTime;
            m_activeEndTime = now + warmTime +  duration;

            m_activeFiresTime = now + warmTime + duration * 0.5f;

            m_activeIntensity = Random.Range(m_earthquakeIntensity.x, m_earthquakeIntensity.y) * MonoSingleton<LevelConfig>.Instance.m_earthquakesIntensityFactor;
            // The casts truncate, so a duration of 7.9 yields 3 fires and 3 citizens.
            m_activeFiresToSpawn = (int)(duration*0.5f);
            m_activeCitizensToSpawn = (int)(duration*0.5f);

            // The shake is due immediately, but the warm-up return means the first pulse lands on
            // the step the warm-up ends.
            m_activeShakeTime = now;

            Debug.Log("EARTHQUAKE! duration=" + duration + " intensity=" + m_activeIntensity);

            if (!m_hideAdvisorText)
            {
                // Passes false at the quake's start, while the warm-up end passes true.
                MonoSingleton<Advisor>.Instance.ShowEarthquakeText(false);
            }

            // The next wait is measured from the start of this quake, not from its end.
            CalculateNextEarthquakeTime();
        }

        protected override void SingletonDestroy()
        {
            // The only place the siren is destroyed, so it keeps playing after the quake ends
            // until this singleton is torn down.
            StopAlarmSound();
        }

        private void StartAlarmSound()
        {
            if (m_alarmSFX == null)
            {
                m_alarmSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_sirenSound, false);
            }
        }

        private void StopAlarmSound()
        {
            if (m_alarmSFX != null)
            {
                GameObject.Destroy(m_alarmSFX.gameObject);

                m_alarmSFX = null;
            }
        }

        public EarthquakeManager.SavingData Save()
        {
            SavingData fsd = new SavingData();
            // Each timestamp is stored relative to now so Load can re-anchor it on the current
            // Time.time.
            fsd.m_nextEarthquakeTimeStamp = m_nextEarthquakeTimeStamp - Time.time;
            fsd.m_activeEarthquake = m_activeEarthquake;
            // Zero marks a warm-up that has already ended and is kept as zero.
            fsd.m_activeStartTime = m_activeStartTime == 0 ? 0 : m_activeStartTime - Time.time;
            fsd.m_activeEndTime = m_activeEndTime - Time.time;
            fsd.m_activeIntensity = m_activeIntensity;
            fsd.m_activeFiresTime = m_activeFiresTime - Time.time;
            fsd.m_activeFiresToSpawn = m_activeFiresToSpawn;
            fsd.m_activeCitizensToSpawn = m_activeCitizensToSpawn;
            fsd.m_activeShakeTime = m_activeShakeTime - Time.time;

            fsd.m_activeTorqueSign = m_activeTorqueSign;

            return fsd;
        }

        public void Load(EarthquakeManager.SavingData fsd)
        {
            // Saves older than the earthquake format get a default SavingData from GameState, so
            // its -1 lands here and triggers a fresh schedule.
            if (fsd.m_nextEarthquakeTimeStamp == -1)
            {
                CalculateNextEarthquakeTime();
            }
            else
            {
                m_nextEarthquakeTimeStamp = Time.time + fsd.m_nextEarthquakeTimeStamp;
            }

            m_activeEarthquake = fsd.m_activeEarthquake;
            // Keeps the zero sentinel rather than turning it into a real timestamp, which would
            // restart the warm-up.
            m_activeStartTime = fsd.m_activeStartTime == 0 ? 0 : Time.time + fsd.m_activeStartTime;
            m_activeEndTime = Time.time + fsd.m_activeEndTime;
            m_activeIntensity = fsd.m_activeIntensity;
            m_activeFiresTime = Time.time + fsd.m_activeFiresTime;
            m_activeFiresToSpawn = fsd.m_activeFiresToSpawn;
            m_activeCitizensToSpawn = fsd.m_activeCitizensToSpawn;
            m_activeShakeTime = Time.time + fsd.m_activeShakeTime;
            m_activeTorqueSign = fsd.m_activeTorqueSign;
        }
        
    }
}
