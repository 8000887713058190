/*
 * Records tutorial progress. Run stores a finished-level key built as "FTUE_" plus m_analyticsKey,
 * such as "FTUE_Build", and sends telemetry only when AddFinishedLevel returns true. With
 * m_finishFTUE it also records "T01" and autosaves. Start destroys the step's object when the step
 * is tutorial-only and the tutorial is already complete.
 */
using UnityEngine;
using System.Collections;
using Balancity.Services;

namespace Balancity.LevelScript
{
	public class FTUEStep : BaseStep
	{
		[SerializeField] bool m_finishFTUE;
		[SerializeField] bool m_onlyOnFTUE;
		[SerializeField] [Tooltip("Key value to send to telemetry system")] string m_analyticsKey;

		void Start()
		{
			if(m_onlyOnFTUE && MonoSingleton<ProgressionManager>.Instance.HasCompletedFTUE() )
				Destroy(gameObject);
		}

		public override IEnumerator Run()
		{
			string ftueKey = "FTUE_" + m_analyticsKey;
			if( MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(ftueKey) )
			{
				Telemetry.FTUEProgress(m_analyticsKey);
			}

			if( m_finishFTUE ) 
			{
				MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel("T01");
				MonoSingleton<MainLoop>.Instance.AutoSave();
			}
			yield return null;
		}
    }
}
