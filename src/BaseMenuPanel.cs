/*
 * Base class for menu panels that the BaseMenuManager singleton opens and closes. Entering and
 * exiting only switch the panel's GameObject on and off. The transition coroutines play a clip
 * through the Animator if one is assigned, or otherwise through an UnscaledAnimation. They wait
 * until the clip has finished and then call the matching finished hook, which subclasses can
 * override. A back press is forwarded to the panel's back button, but only while that button can
 * be clicked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    [RequireComponent(typeof(Canvas))]
    public class BaseMenuPanel : MonoBehaviour
    {   
        [Header("MenuPanel Basics")]
        [SerializeField] protected Button m_backButton;

        [Header("MenuPanel Animations")]
        [SerializeField] private UnscaledAnimation m_animationTarget;
        [SerializeField] private Animator m_animator;
        [SerializeField] private AnimationClip m_enterTransition;
        [SerializeField] private AnimationClip m_exitTransition;

        public void OpenPanel()
        {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanel(this);
        }

        public virtual void OnEnterPanel()
        {
            gameObject.SetActive(true);
        }

        public virtual void OnExitPanel()
        {
            gameObject.SetActive(false);
        }

        public virtual void OnEnterTransitionFinished() { }

        public virtual void OnExitTransitionFinished() { }

        /// <summary>
        /// A missing, inactive, disabled or non-interactable back button makes the press do
        /// nothing. This lets a subclass hide or lock the button to block back navigation.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            if (m_backButton != null && m_backButton.isActiveAndEnabled && m_backButton.interactable)
            {
                m_backButton.onClick.Invoke();
            }
        }

        public void ClosePanel()
        {
            MonoSingleton<BaseMenuManager>.Instance.ClosePanel(this);
        }

        /// <summary>
        /// When no enter clip is assigned, the coroutine ends at once and OnEnterTransitionFinished
        /// is never called. The exit coroutine below follows the same rule.
        /// </summary>
        public IEnumerator EnterTransitionCoroutine()
        {
            if(m_enterTransition != null)
            {
                yield return PlayTransitionCoroutine(m_enterTransition);
                OnEnterTransitionFinished();
            }
        }

        public IEnumerator ExitTransitionCoroutine()
        {
            if (m_exitTransition != null)
            {
                yield return PlayTransitionCoroutine(m_exitTransition);
                OnExitTransitionFinished();
            }
        }

        private IEnumerator PlayTransitionCoroutine(AnimationClip clip)
        {
            if (m_animator != null)
            {
                // The Animator state is looked up by the clip's name on layer 0, so the controller
                // needs a state with exactly that name.
                m_animator.Play(clip.name);
                // The loop waits at least one frame so the Play call takes effect. It then waits
                // until normalized time reaches 1, which is one full pass of the state.
                do { yield return null; } while (m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
            }
            else
            {
                // Without an Animator, the UnscaledAnimation is looked up on this object once and
                // cached. If it is missing, the error is logged and this coroutine ends, but the
                // caller still runs its finished hook.
                if(m_animationTarget == null)
                {
                    m_animationTarget = GetComponent<UnscaledAnimation>();
                    if (m_animationTarget == null)
                    {
                        Debug.LogError("Missing UnscaledAnimation component for transitions!");
                        yield break;
                    }
                }

                m_animationTarget.Play(clip);
                do { yield return null; } while (m_animationTarget.IsPlaying());
            }
        }
    }
}
