/*
 * Plays a clip by name on the actor's legacy Animation component, which must exist; with
 * m_waitForFinish, the step waits until that component stops playing.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	internal class PlayAnimationStep : BaseStep 
	{
		public GameObject m_actorToPlay;
		public AnimationClip m_animationToPlay;
		public bool m_waitForFinish;

		public override IEnumerator Run()
		{
			Animation anim = m_actorToPlay.GetComponent<Animation>();


			anim.Play(m_animationToPlay.name);

			while (m_waitForFinish && anim.isPlaying) {
				yield return null;
			}

		}
	}
}
