using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// The HUD's info block with the credits counter; coin pickups fly to its coin icon.
    /// </summary>
    public class HudInfo : MonoSingleton<HudInfo>
    {
        [SerializeField] private Transform m_coinIcon = null;

        /// <summary>
        /// Screen position of the coin icon: the HUD canvas draws in screen space, so the icon's
        /// position is in pixels.
        /// </summary>
        public Vector3 CoinUIPos
        {
            get { return m_coinIcon.position; }
        }
    }
}
