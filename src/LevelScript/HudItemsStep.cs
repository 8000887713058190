/*
 * Shows or hides the HUD scroll helper according to m_scrollHelper; the active menu manager must
 * be a HudMenuManager, or the as-cast yields null.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity.LevelScript
{
	class HudItemsStep : BaseStep
	{
		public bool m_scrollHelper = false;

		public override IEnumerator Run()
		{
			Camera camera = Camera.main;
			HudMenuManager hmm = MonoSingleton<BaseMenuManager>.Instance as HudMenuManager;
			hmm.m_scrollHelper.SetActive(m_scrollHelper);

			yield return null;
		}
	}
}
