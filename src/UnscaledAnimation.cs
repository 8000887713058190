/*
 * Plays an Animation clip on real time, so it keeps moving when Time.timeScale changes. Play
 * starts the clip and stores its AnimationState. Each Update then writes the accumulated unscaled
 * time into that state while the Animation reports that it is playing.
 */
using UnityEngine;

namespace Balancity
{
    [RequireComponent(typeof(Animation))]
    public class UnscaledAnimation : MonoBehaviour
    {
        private Animation m_animation;
        private AnimationState m_state;
        private float m_time;

        void Awake()
        {
            m_animation = GetComponent<Animation>();

            if (m_animation == null)
            {
                Debug.LogError("Animation component not found! " + gameObject.name);
                return;
            }
            
            // Turned off so that nothing plays until Play is called with a clip.
            m_animation.playAutomatically = false;
        }

        public void Play(AnimationClip clip)
        {
            m_animation.clip = clip;
            m_animation.Play();
            m_time = 0.0f;
            // The state is looked up by clip name after playback starts. m_time is reset so each
            // Play starts from the beginning of the clip.
            m_state = m_animation[clip.name];
        }

        public bool IsPlaying()
        {
            return m_animation.isPlaying;
        }

        void Update()
        {
            if (m_state != null)
            {
                if (m_animation.isPlaying)
                {
                    m_time += Time.unscaledDeltaTime;
                    m_state.time = m_time;
                }
            }
        }
    }
}
