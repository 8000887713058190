// Stand-in for the engine's audio source (UnityEngine.AudioSource): keeps its settings and plays for the
// clip's length (forever when looping) in real time, making no sound.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private float m_volume = 1f;
        private float m_pitch = 1f;
        private bool m_loop;
        private float m_spatialBlend;
        private AudioMixerGroup m_outputAudioMixerGroup;
        [NonSerialized] private bool m_playing;
        [NonSerialized] private float m_played;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        public float spatialBlend
        {
            get { return m_spatialBlend; }
            set { m_spatialBlend = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_outputAudioMixerGroup; }
            set { m_outputAudioMixerGroup = value; }
        }

        /// <summary>True from Play until the clip's length has played (pitch-scaled) or Stop.</summary>
        internal bool isPlaying
        {
            get { return m_playing; }
        }

        /// <summary>Plays the clip from its start; with no clip, or a clip without length that does not loop, nothing plays.</summary>
        public void Play()
        {
            m_played = 0f;
            m_playing = m_clip != null && (m_loop || m_clip.length > 0f);
        }

        public void Stop()
        {
            m_playing = false;
        }

        private void Update()
        {
            if (!m_playing || m_loop)
            {
                return;
            }
            m_played += Time.unscaledDeltaTime * Math.Abs(m_pitch);
            if (m_clip == null || m_played >= m_clip.length)
            {
                m_playing = false;
            }
        }
    }
}
