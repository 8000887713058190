/*
 * Keeps a single GoalsVault asset that holds the list of goal assets, found lazily in memory. The
 * first use of Instance loads everything under the goals resources folder and takes the first
 * GoalsVault found among loaded objects. Once that load has been tried, later calls only search
 * the objects already in memory. The vault can also give a goal asset a fresh id, and look up a
 * goal by its m_goalId.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenuAttribute(fileName = "ScriptableData/Goals/NewVault", menuName = "BalancityGoals/GoalsVault")]
    public class GoalsVault : ScriptableObject
    {
        private static GoalsVault s_instance = null;
        /// <summary>
        /// Set after the first folder load so that the folder is not loaded again, even when no
        /// vault turned up.
        /// </summary>
        private static bool s_loaded = false;

        public static GoalsVault Instance
        {
            get
            {
                if (s_instance == null)
                {
                    if (!s_loaded)
                    {
                        Debug.Log("Loading assets");
                        // Loading the folder brings its assets into memory, which is what lets
                        // FindObjectsOfTypeAll see them on the next line.
                        Resources.LoadAll("ScriptableData/Goals");
                        // When several vaults are loaded, only the first in the returned array is
                        // used.
                        GoalsVault[] vaults = Resources.FindObjectsOfTypeAll<GoalsVault>();
                        if (vaults.Length > 0)
                        {
                            s_instance = vaults[0];
                        }
                        s_loaded = true;
                    }
                    else
                    {
                        Debug.Log("Finding assets");

                        GoalsVault[] vaults = Resources.FindObjectsOfTypeAll<GoalsVault>();
                        if (vaults.Length > 0)
                        {
                            s_instance = vaults[0];
                        }
                    }
                }
                // Instance can still return null after logging this error, so callers must handle
                // a missing vault.
                if (s_instance == null)
                {
                    Debug.LogError("Booster vault instance is still null");
                }
                return s_instance;
            }
        }

        public GoalBase[] m_goals;
        public int m_maxGoals;


        /// <summary>
        /// Starts from the asset's name, or "NewGoal" when the name is empty. If any listed goal
        /// already has that name, one random suffix from 1 to 199999 is added, and the new id is
        /// not checked again. A goal that is already in m_goals matches its own name and so always
        /// gets a suffix.
        /// </summary>
        public string GetNewGoalsId(GoalBase bb)
        {
            string goalId = bb.name;
            if (goalId == null || goalId.Length < 1)
            {
                goalId = "NewGoal";
            }

            foreach( GoalBase b in m_goals)
            {
                if( b != null && b.name != null && b.name.Equals(goalId))
                {
                    goalId = goalId + "_" + UnityEngine.Random.Range(1, 200000);
                    break;
                }
            }
            return goalId;
        }

        /// <summary>
        /// Matches on m_goalId, not on the asset name. It skips null entries, returns the first
        /// match, and returns null when none matches.
        /// </summary>
        public GoalBase GetGoalById(string bid)
        {
            foreach (GoalBase b in m_goals)
            {
                if (b != null && b.m_goalId != null && b.m_goalId.Equals(bid))
                {
                    return b;
                }
            }
            return null;
        }
    }
}
