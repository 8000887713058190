/*
 * Polls the main loop each frame and closes the panel as soon as CloseInGameImageMessage returns
 * true.
 */
using Balancity;
using UnityEngine;

namespace Balancity
{
    public class InGameImageMessagePanel : BaseMenuPanel
    {

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

        }

        void Update()
        {
            if (MonoSingleton<MainLoop>.Instance.CloseInGameImageMessage())
            {
                ClosePanel();
            }
        }

    }
}
