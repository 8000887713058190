// Stand-in for the engine's animator (UnityEngine.Animator): its states are clips looked up by name; the
// playing state advances in scaled or unscaled time (updateMode) and sends its clip's events; no
// controller, no blending.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private List<AnimationClip> m_clips = new List<AnimationClip>();
        [NonSerialized] private AnimationState m_state;

        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>Plays the state (clip) of that name from its start; an unknown name leaves no state playing.</summary>
        public void Play(string stateName)
        {
            m_state?.End();
            AnimationClip clip = m_clips.Find(c => c != null && c.name == stateName);
            m_state = clip == null ? null : new AnimationState(this, clip);
            if (m_state == null)
            {
                return;
            }
            // A state holds its last pose at the end unless its clip loops.
            m_state.wrapMode = clip.WrapMode == WrapMode.Loop ? WrapMode.Loop : WrapMode.ClampForever;
            m_state.Begin();
        }

        /// <summary>Progress of the current state in clip lengths; 1 with no state or a clip without length.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            bool timed = m_state != null && m_state.Clip.Length > 0f;
            return new AnimatorStateInfo(timed ? m_state.time / m_state.Clip.Length : 1f);
        }

        /// <summary>Adds a clip as a state this animator can play by name.</summary>
        internal void AddClip(AnimationClip clip)
        {
            if (!m_clips.Contains(clip))
            {
                m_clips.Add(clip);
            }
        }

        private void Update()
        {
            if (m_state != null && m_state.Playing)
            {
                m_state.Advance(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2,
    }

    public struct AnimatorStateInfo
    {
        private readonly float m_normalizedTime;

        internal AnimatorStateInfo(float normalizedTime)
        {
            m_normalizedTime = normalizedTime;
        }

        public float normalizedTime
        {
            get { return m_normalizedTime; }
        }
    }
}
