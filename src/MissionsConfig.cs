/*
 * Keeps the ordered list of challenge levels and answers lookups on it by level UID. Each lookup
 * walks the array and compares UIDs with ordinal string equality. The array order defines which
 * mission comes next, and the finished count asks ProgressionManager about each entry.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "MissionsConfig", menuName = "BalancityData/MissionsConfig")]
    public class MissionsConfig : ScriptableObject
    {
        public ChallengeInfo[] m_challenges;

        [Serializable]
        public class ChallengeInfo
        {
            public string m_levelUID;
            public string m_levelFileName;
            public Sprite m_icon;
            public bool m_isAvailable;
            public bool m_showNew;
            public bool m_isTutorial = true;
        }


        public ChallengeInfo[] GetChallengesInfo()
        {
            return m_challenges;
        }

        /// <summary>
        /// Returns on the first match; a null UID matches an entry whose UID is also null.
        /// </summary>
        public bool IsMission(string levelUID)
        {
            foreach (var challenge in m_challenges)
            {
                if (string.Equals(levelUID, challenge.m_levelUID))
                {
                    return true;
                }
            }
            return false;
        }

        public ChallengeInfo GetChallengeInfo(string levelUID)
        {
            for (int i = 0; i < m_challenges.Length; i++)
            {
                if (string.Equals(levelUID, m_challenges[i].m_levelUID))
                {
                    return m_challenges[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The loop stops one short of the end, so the last entry has no next mission. With three
        /// entries, the second entry's UID returns the third entry's file name, while the third
        /// entry's UID, or an unknown one, returns an empty string.
        /// </summary>
        public string GetNextMissionFileName(string levelUID)
        {
            for (int i = 0; i < m_challenges.Length - 1; i++)
            {
                if (string.Equals(levelUID, m_challenges[i].m_levelUID))
                {
                    return m_challenges[i + 1].m_levelFileName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Counts the entries that ProgressionManager marks as finished, checking one UID at a
        /// time.
        /// </summary>
        public int GetFinishedChallengesCount()
        {
            int finishedChallenges = 0;
            foreach (var challenge in m_challenges)
            {
                if (ProgressionManager.Instance.HasFinishedLevel(challenge.m_levelUID))
                {
                    finishedChallenges++;
                }
            }
            return finishedChallenges;
        }

        /// <summary>
        /// Counts every entry in the array, whatever its m_isAvailable flag says.
        /// </summary>
        public int GetAvailableChallengesCount()
        {
            return m_challenges.Length;
        }
    }
}
