/*
 * Plays looping music and one-shot or looping sound effects by spawning AudioSource objects from a
 * prefab under this persistent singleton. It routes them to the music or effects mixer group and
 * mutes or unmutes each group. It keeps one current music source: new music destroys the old one,
 * and FadeOutMusic fades it out and then destroys it. SlowDownMusic eases the current music's
 * pitch each frame through an interpolator, and PlayMusic stops that easing. Mute flags are read
 * from PlayerProfile and saved back to it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

namespace Balancity
{
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public GameObject m_audioSourcePrefab;
        public AudioMixer m_audioMixer;
        public AudioMixerGroup m_musicMixerGroup;
        public AudioMixerGroup m_soundFxMixerGroup;

        private AudioSource m_currentMusic;

        private SmoothInterpolator m_pitchInterpolator;

        public void SlowDownMusic(float targetSpeed, float transitionTime)
        {
            // The easing always starts from a pitch of 1.0, so a second slowdown first jumps back
            // to normal speed.
            m_pitchInterpolator.Start(1.0f, targetSpeed, transitionTime);
        }

        public void Update()
        {
            if (m_currentMusic != null && m_pitchInterpolator.IsValid())
            {
                m_currentMusic.pitch = m_pitchInterpolator.Update(Time.deltaTime);
            }
        }

        protected override void SingletonAwake()
        {
            // DontDestroyOnLoad only works on root objects, so the manager is detached from its
            // parent first.
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            m_pitchInterpolator = new SmoothInterpolator();
        }

        private void Start()
        {
            // Start runs after Awake, and the setters push the saved flags into the mixer.
            MusicEnabled = PlayerProfile.MusicEnabled;
            SoundFxEnabled = PlayerProfile.SoundFxEnabled;
        }

        private bool m_musicEnabled = true;
        public bool MusicEnabled
        {
            get { return m_musicEnabled; }
            set
            {
                m_musicEnabled = value;
                // 0 dB leaves the group at full level and -80 dB is the mixer's floor, so the
                // group is silent; the parameter name must match an exposed mixer parameter.
                m_audioMixer.SetFloat("MusicVolume", value ? 0 : -80f);
                PlayerProfile.MusicEnabled = value;
            }
        }

        private bool m_soundEnabled = true;
        public bool SoundFxEnabled
        {
            get { return m_soundEnabled; }
            set
            {
                m_soundEnabled = value;
                m_audioMixer.SetFloat("SoundFxVolume", value ? 0 : -80f);
                PlayerProfile.SoundFxEnabled = value;
            }
        }

        public void FadeOutMusic(float fadeOutTime)
        {
            if (m_currentMusic != null)
            {
                StartCoroutine(FadeOutMusicCoroutine(m_currentMusic, fadeOutTime));
            }
        }

        private IEnumerator FadeOutMusicCoroutine(AudioSource music, float fadeOutTime)
        {
            if (fadeOutTime > 0.0f)
            {
                // The fade counts down in unscaled time, so it still runs when Time.timeScale is
                // slowed or zero. For example, with fadeOutTime 2, after 0.5 s the volume is 1.5 /
                // 2 = 0.75; the fade always starts from full volume.
                float fadeOutProgress = fadeOutTime;

                while (music != null && fadeOutProgress > 0.0f)
                {
                    fadeOutProgress -= Time.unscaledDeltaTime;
                    float newVolume = fadeOutProgress / fadeOutTime;
                    music.volume = newVolume;

                    yield return null;
                }
            }

            // A zero or negative time skips the fade and destroys the source at once; the null
            // check guards against a source that was already destroyed elsewhere.
            if (music != null)
            {
                GameObject.Destroy(music.gameObject);
            }
        }

        public AudioSource PlayMusic(AudioClip music)
        {
            // The new source is spawned before the old one is removed, so a null clip or a failed
            // spawn leaves the current music playing.
            AudioSource src = SpawnAudioSource(music);
            if (src == null)
            {
                return null;
            }

            if (m_currentMusic != null)
            {
                m_currentMusic.Stop();
                GameObject.Destroy(m_currentMusic.gameObject);
            }

            // The new source gets its pitch from the prefab, so stopping the interpolator keeps
            // the easing from changing the new track.
            m_pitchInterpolator.Stop();
            src.spatialBlend = 0.0f;
            src.loop = true;
            src.outputAudioMixerGroup = m_musicMixerGroup;

            src.Play();

            m_currentMusic = src;

            return m_currentMusic;
        }

        public AudioSource PlayClip2d(AudioClip clip, bool loop = false)
        {
            return PlayClip(clip, loop, false, defaultPos);
        }

        public AudioSource PlayClip3d(AudioClip clip, Vector3 pos, bool loop = false)
        {
            return PlayClip(clip, loop, true, pos);
        }


        private AudioSource PlayClip(AudioClip clip, bool loop, bool is3d, Vector3 pos)
        {
            AudioSource src = SpawnAudioSource(clip);
            if (src == null)
            {
                return null;
            }

            if (is3d)
            {
                src.transform.position = pos;
                src.spatialBlend = 1.0f;
            }
            else
            {
                src.spatialBlend = 0.0f;
            }

            src.loop = loop;
            src.outputAudioMixerGroup = m_soundFxMixerGroup;

            src.Play();

            if (!loop)
            {
                // Looping effects are never destroyed here; the caller owns the returned source.
                StartCoroutine(KillSound(src));
            }

            return src;
        }

        private IEnumerator KillSound(AudioSource src)
        {
            // WaitForSeconds uses scaled time, so slowed time keeps the object alive longer than
            // the clip.
            yield return new WaitForSeconds(src.clip.length);
            GameObject.Destroy(src.gameObject);
        }

        private AudioSource SpawnAudioSource(AudioClip clip)
        {
            if (clip == null)
            {
                return null;
            }

            var spawnedObject = Instantiate(m_audioSourcePrefab);
            if (spawnedObject == null)
            {
                Debug.LogError("Failed to spawn audio source!");
                return null;
            }

            var aSrc = spawnedObject.GetComponent<AudioSource>();
            if (aSrc == null)
            {
                Debug.LogError("no audio source component!");
                return null;
            }

            // Parenting to the manager keeps spawned sources alive across scene loads.
            spawnedObject.transform.parent = transform;

            aSrc.clip = clip;
            return aSrc;
        }

        /// <summary>
        /// Used for 2D clips, where position has no effect because spatialBlend is 0.
        /// </summary>
        static private Vector3 defaultPos = new Vector3(0.0f, 0.0f, 0.0f);
    }
}
