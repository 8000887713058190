/*
 * Cycles a SpriteRenderer through an array of frames at a fixed rate. The frame is derived from
 * Time.time, so it follows absolute game time rather than the moment the component started.
 */
using UnityEngine;

namespace Balancity
{
    public class SpriteFlipbook : MonoBehaviour
    {
        public float m_animationFPS = 10.0f;
        public Sprite[] m_animationFrames;

        private SpriteRenderer m_spriteRenderer;
        private int m_lastFrame = -1;

        void Start()
        {
            m_spriteRenderer = GetComponent<SpriteRenderer>();

            if (m_spriteRenderer == null)
            {
                Debug.LogError("Sprite Renderer component not found! " + gameObject.name);
                return;
            }
        }

        void FixedUpdate()
        {
            // At least two frames are needed; with one frame the renderer keeps its current
            // sprite.
            if (m_spriteRenderer != null && m_animationFrames.Length > 1 && m_animationFPS > 0)
            {
                // At 10 fps and Time.time 2.35 this gives 23, which is index 3 with 4 frames. The
                // sprite is assigned only when the index changes.
                int currentFrame = (int)(Time.time * m_animationFPS);
                int frame = currentFrame % m_animationFrames.Length;
                if (frame != m_lastFrame)
                {
                    m_spriteRenderer.sprite = m_animationFrames[frame];
                    m_lastFrame = frame;
                }
            }
        }
    }
}
