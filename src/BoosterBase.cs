/*
 * Base data asset for a booster: its icons, the block type and level it concerns, a string id, and
 * a game-start hook that subclasses override.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Basic_new", menuName = "BalancityBoosters/BoosterBasic")]
    public class BoosterBase : ScriptableObject
    {
        [Header("Booster Basics")]
        public string m_boosterId;
        public Sprite m_selectedIcon;
        public Sprite m_icon;
        public BlockType m_blockType;
        public int m_level;

        /// <summary>
        /// A null or empty id is filled once from BoosterVault.GetNewBoosterId, which starts from
        /// the asset name; an id that is already set is never replaced.
        /// </summary>
        public void ValidateBoosterId()
        {
            if (m_boosterId == null || m_boosterId.Length < 1)
            {
                m_boosterId = BoosterVault.Instance.GetNewBoosterId(this);
            }
        }

        virtual public void onStartGame()
        {

        }
    }
}
