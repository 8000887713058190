/*
 * Booster that multiplies the current game's pollution perk by m_polutionFactor at game start.
 * With the default 0.8, a factor of 1.0 becomes 0.8, and two such boosters compound to 0.64.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "PolutionFactor_New", menuName = "BalancityBoosters/BoosterPolutionFactor")]
    public class BoosterPolutionFactor : BoosterBase
    {
        public float m_polutionFactor = 0.8f;

        public override void onStartGame()
        {
            MonoSingleton<MainLoop>.Instance.CurrentPerks.PolutionFactor = MonoSingleton<MainLoop>.Instance.CurrentPerks.PolutionFactor * m_polutionFactor;
        }
    }
}
