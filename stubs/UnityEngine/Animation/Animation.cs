// Stand-in for the engine's legacy animation component (UnityEngine.Animation): plays clips for their
// length in scaled time and sends their animation events by name; it moves no property.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        private AnimationClip m_clip;
        private List<AnimationClip> m_clips = new List<AnimationClip>();
        private bool m_playAutomatically = true;
        [NonSerialized] private List<AnimationState> m_states = new List<AnimationState>();
        [NonSerialized] private bool m_started;

        /// <summary>The default clip, played by Play() and automatically.</summary>
        public AnimationClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public bool playAutomatically
        {
            get { return m_playAutomatically; }
            set { m_playAutomatically = value; }
        }

        public bool isPlaying
        {
            get { return m_states.Exists(s => s.Playing); }
        }

        /// <summary>The state of the clip of that name among the default clip and the clips given or played; null if none.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state = m_states.Find(s => s.Clip != null && s.Clip.name == name);
                if (state != null)
                {
                    return state;
                }
                AnimationClip found = m_clip != null && m_clip.name == name ? m_clip : m_clips.Find(c => c != null && c.name == name);
                if (found == null)
                {
                    return null;
                }
                state = new AnimationState(this, found);
                m_states.Add(state);
                return state;
            }
        }

        public bool Play()
        {
            if (m_clip == null)
            {
                return false;
            }
            AddClip(m_clip);
            return Play(m_clip.name);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// Stops the other clips (one layer here, so both modes stop all) and plays this one from its
        /// state's time: 0 unless code set it since the state last stopped. A clip already playing
        /// goes on. Nothing plays on an inactive or disabled component.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            if (!isActiveAndEnabled)
            {
                return false;
            }
            foreach (AnimationState other in m_states.ToArray())
            {
                if (other != state && other.Playing)
                {
                    other.End();
                }
            }
            if (!state.Playing)
            {
                state.Begin();
            }
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_states)
            {
                state.End();
            }
        }

        /// <summary>Adds a clip to those this component can play by name.</summary>
        internal void AddClip(AnimationClip clip)
        {
            if (!m_clips.Contains(clip))
            {
                m_clips.Add(clip);
            }
        }

        private void Start()
        {
            m_started = true;
            PlayAutomatically();
        }

        private void OnEnable()
        {
            if (m_started)
            {
                PlayAutomatically();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            foreach (AnimationState state in m_states.ToArray())
            {
                if (state.Playing)
                {
                    state.Advance(Time.deltaTime);
                }
            }
        }

        private void PlayAutomatically()
        {
            if (m_playAutomatically && m_clip != null)
            {
                Play();
            }
        }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }
}
