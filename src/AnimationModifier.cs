/*
 * On Start, applies an inspector-set playback speed and an optional wrap mode to the state of the
 * Animation component's default clip. If the component, the clip or its state is missing, it logs
 * an error naming the GameObject and changes nothing.
 */
using UnityEngine;

namespace Balancity
{
	[RequireComponent(typeof(Animation))]
	public class AnimationModifier : MonoBehaviour
	{
		[SerializeField]
		private WrapMode m_animationWrapMode;

		[SerializeField]
		private float m_animationSpeed = 1f;

		/// <summary>
		/// Unity function: Start
		/// </summary>
		private void Start()
		{
			Animation animationComponent = GetComponent<Animation>();
			if (animationComponent == null)
			{
				Debug.LogError("Animation component not found! " + gameObject.name);
				return;
			}

			AnimationClip animationClip = animationComponent.clip;
			if (animationClip == null)
			{
				Debug.LogError("Animation clip not found! " + gameObject.name);
				return;
			}

			AnimationState animationState = animationComponent[animationClip.name];
			if (animationState == null)
			{
				Debug.LogError("Animation state not found! " + gameObject.name);
				return;
			}

			animationState.speed = m_animationSpeed;
			// WrapMode.Default means no override, so the clip keeps its own wrap mode.
			if (m_animationWrapMode != WrapMode.Default)
			{
				animationState.wrapMode = m_animationWrapMode;
			}
		}
	}
}
