/*
 * Booster that, at game start, registers its prefab in the level's block setup as the override for
 * its block type and level; with no prefab assigned it does nothing.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Override_new", menuName = "BalancityBoosters/BoosterOverrideBlock")]
    public class BoosterOverrideBlock : BoosterBase
    {
        public GameObject m_prefab;

        public override void onStartGame()
        {
            if (m_prefab != null)
            {
                MonoSingleton<Balancity.LevelConfig>.Instance.GetBlocksSetup().AddBlockOverride(m_blockType, m_level, m_prefab);
            }
        }
    }
}
