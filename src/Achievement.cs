/*
 * Data asset for one achievement: how many steps it takes to earn and its per-store ids. Only the
 * Google Play id is exposed, as ID, which GlobalConfig.GetAchievement matches against.
 */
using UnityEngine;
using CodeTitans.JSon;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Achievement", menuName = "BalancityData/Achievement")]
    public class Achievement : ScriptableObject
    {
        public string ID
        {
            get
            {
                return m_googlePlayId;
            }
        }

        public int m_stepsToGet;

        [Header("Platform specific IDs")]
        [SerializeField]
        private string m_googlePlayId;
        [SerializeField] private string m_itunesStoreId;
    }
}
