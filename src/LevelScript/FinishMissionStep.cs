/*
 * Opens the mission finish screen on the HUD menu manager unless the main loop is already in
 * GameOver, in which case the step ends at once.
 */
using System.Collections;
using UnityEngine;

namespace Balancity.LevelScript
{
	public class FinishMissionStep : BaseStep
	{
        public override IEnumerator Run()
		{
            if( MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.GameOver )
            {
                HudMenuManager hmm = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
                hmm.ShowMissionFinishScreen();
                yield return null;
            }
		}
    }
}
