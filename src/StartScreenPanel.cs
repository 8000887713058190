/*
 * Panel whose only action, Close, closes itself through the base panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class StartScreenPanel : BaseMenuPanel
	{
        public void Close()
        {
            ClosePanel();
        }
	}
}
