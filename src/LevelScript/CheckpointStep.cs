/*
 * Saves a rewind snapshot when reached, first logging an error if the level neither uses manual
 * rewind checkpoints nor is a free-build level; LevelConfig counts these steps to resume scripts.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class CheckpointStep : BaseStep
	{
		public override IEnumerator Run()
		{
            if ( !MonoSingleton<LevelConfig>.Instance.m_manualRewindCheckpoints && !MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel )
                Debug.LogError ("For checkpoints to work in challenges, you need to set Manual Rewind Checkpoints in Level Config");

            MonoSingleton<MainLoop>.Instance.SaveRewindSnapshot();

			yield return null;
		}
    }
}
