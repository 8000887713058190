/*
 * Keeps a mission index that persists across scene loads and looks up the file path of the mission
 * after it in an inspector-assigned array.
 */
using UnityEngine;

namespace Balancity
{
    public class MissionManager : MonoSingleton<MissionManager> {
        public MissionData[] m_missions;

        private int m_currentMission = 0;

        public string GetNextMission()
        {
            if ((m_currentMission + 1) < m_missions.Length)
            {
                return m_missions[m_currentMission+1].m_filePath;
            }                
            // Reached when the current mission is the last one, e.g. index 2 of three missions.
            return string.Empty;
        }
        
        // Use this for initialization
        void Start () {
            DontDestroyOnLoad(this.gameObject);
        }

        public void UpdateNextMission()
        {
            m_currentMission++;
        }
    }
}
