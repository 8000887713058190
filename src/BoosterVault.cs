using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Editor-created asset holding every booster. Boosters are looked up by their m_boosterId.
    /// </summary>
    [CreateAssetMenu(fileName = "ScriptableData/Boosters/NewVault", menuName = "BalancityBoosters/BoosterValut")]
    public class BoosterVault : ScriptableObject
    {
        private const string ASSET_PATH = "ScriptableData/Boosters";

        private static BoosterVault s_instance = null;
        private static bool s_loaded = false;

        /// <summary>
        /// Lazily locates the vault. The first access loads the assets under ASSET_PATH (a path
        /// inside a Resources folder) once, and later accesses only search the loaded objects. If
        /// no vault asset is loaded, this logs an error and returns null.
        /// </summary>
        public static BoosterVault Instance
        {
            get
            {
                if (s_instance == null)
                {
                    if (s_loaded == false)
                    {
                        Debug.Log("Loading assets");
                        Resources.LoadAll(ASSET_PATH);
                        // When several vaults are loaded, the first one found is used, so keep
                        // only one vault asset.
                        BoosterVault[] vaults = Resources.FindObjectsOfTypeAll<BoosterVault>();
                        if (vaults.Length > 0)
                        {
                            s_instance = vaults[0];
                        }
                        // Set even when no vault was found, so the load is never retried.
                        s_loaded = true;
                    }
                    else
                    {
                        Debug.Log("Finding assets");
                        BoosterVault[] vaults = Resources.FindObjectsOfTypeAll<BoosterVault>();
                        if (vaults.Length > 0)
                        {
                            s_instance = vaults[0];
                        }
                    }
                }

                if (s_instance == null)
                {
                    Debug.LogError("Booster vault instance is still null");
                }

                return s_instance;

            }
        }

        public BoosterBase[] m_boosts;
        public int m_maxBoosts;

        /// <summary>
        /// Builds a name-based ID that avoids an exact clash with existing boosters. It checks only
        /// once, so the suffixed name is not rechecked and could still collide.
        /// </summary>
        public string GetNewBoosterId(BoosterBase bb)
        {
            string id = bb.name;

            if (id == null || id.Length < 1)
            {
                id = "NewBooster";
            }

            for (int i = 0; i < m_boosts.Length; i++)
            {
                if (m_boosts[i] != null && m_boosts[i].name != null && m_boosts[i].name.Equals(id))
                {
                    // Example: "Speed" becomes something like "Speed_48213". Random.Range with
                    // ints excludes 200000.
                    id += "_" + Random.Range(1, 200000);
                    break;
                }
            }

            return id;
        }

        /// <summary>
        /// Compares against m_boosterId, the id SelectedBoosters stores. Returns null when nothing
        /// matches, and throws if m_boosts is null.
        /// </summary>
        public BoosterBase GetBoosterById(string bid)
        {
            for (int i = 0; i < m_boosts.Length; i++)
            {
                if (m_boosts[i] != null && m_boosts[i].m_boosterId != null && m_boosts[i].m_boosterId.Equals(bid))
                {
                    return m_boosts[i];
                }
            }
            return null;
        }
    }
}
