using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Lists the scenarios (cities) to play. A scenario is bought once with credits and then opens
    /// its scene; each entry shows a lock until bought and a "new" marker until first selected.
    /// </summary>
    public class ScenariosMenuPanel : BaseMenuPanel
    {
        [Serializable]
        public class ScenarioInfo
        {
            public string m_scenarioSceneName;
            public bool m_isAvailable;
            public bool m_showNew;
            public GameObject m_lockedImage;
            public GameObject m_newIcon;
        }

        [SerializeField] private ScenarioInfo[] m_scenariosInfo = null;

        public ScenarioInfo[] ScenariosInfo
        {
            get { return m_scenariosInfo; }
        }

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;
            foreach (var scenarioInfo in m_scenariosInfo)
            {
                bool unlocked = progression.HasUnlockedScenario(scenarioInfo.m_scenarioSceneName);
                scenarioInfo.m_lockedImage.SetActive(!unlocked);
                // Same rule as the main menu's marker: flagged, available, not bought and its
                // "_SN_<scene>_NEW" key not recorded.
                scenarioInfo.m_newIcon.SetActive(scenarioInfo.m_isAvailable && scenarioInfo.m_showNew && !unlocked
                    && !progression.HasFinishedLevel(GetNewKey(scenarioInfo)));
            }
        }

        /// <summary>
        /// Bound to each entry's button with the entry's index. Any press clears the entry's "new"
        /// marker for good; an unavailable scenario does nothing more. A locked one is bought at
        /// StoreConfig.m_defaultScenarioCoinsValue and opened; too few credits opens the coin
        /// store instead.
        /// </summary>
        public void SelectScenario(int index)
        {
            ScenarioInfo scenarioInfo = m_scenariosInfo[index];
            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;

            progression.AddFinishedLevel(GetNewKey(scenarioInfo));
            scenarioInfo.m_newIcon.SetActive(false);

            if (!scenarioInfo.m_isAvailable)
            {
                return;
            }

            string sceneName = scenarioInfo.m_scenarioSceneName;
            if (!progression.HasUnlockedScenario(sceneName))
            {
                StoreConfig storeConfig = progression.GetGlobalConfig().GetStoreConfig();
                int cost = storeConfig.m_defaultScenarioCoinsValue;
                if (!progression.UseCredits(cost))
                {
                    MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(storeConfig.m_storeMenuPanelPrefab);
                    return;
                }
                progression.UnlockScenario(sceneName);
                Services.Telemetry.BuyScenario(sceneName, cost);
            }

            Loading.Instance.LoadScene(sceneName);
        }

        private static string GetNewKey(ScenarioInfo scenarioInfo)
        {
            return "_SN_" + scenarioInfo.m_scenarioSceneName + "_NEW";
        }
    }
}
