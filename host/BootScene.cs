using UnityEngine;

namespace Balancity.Host
{
    /// <summary>
    /// What the first scene holds for the scripts that run at boot: the engine would load these
    /// objects with their serialized fields set, then send Awake.
    /// </summary>
    public static class BootScene
    {
        /// <summary>
        /// The global config and its sub-configs, made with the code's own defaults.
        /// </summary>
        public static GlobalConfig CreateGlobalConfig()
        {
            GlobalConfig config = EngineDriver.CreateAsset<GlobalConfig>();
            config.m_expiredScreen = EngineDriver.CreatePrefab("ExpiredScreen");
            StoreConfig store = EngineDriver.CreateAsset<StoreConfig>();
            store.m_storeMenuPanelPrefab = EngineDriver.CreatePrefab("StoreMenuPanel");
            store.m_purchaseScenarioPanelPrefab = EngineDriver.CreatePrefab("PurchaseScenarioPanel");
            store.m_majorTipsPanelPrefab = EngineDriver.CreatePrefab("MayorTipsPanel");
            SceneData.Set(config, "m_missionsConfig", EngineDriver.CreateAsset<MissionsConfig>());
            SceneData.Set(config, "m_uiReferences", EngineDriver.CreateAsset<UIReferences>());
            SceneData.Set(config, "m_storeConfig", store);
            SceneData.Set(config, "m_boosterVault", EngineDriver.CreateAsset<BoosterVault>());
            SceneData.Set(config, "m_goalsVault", EngineDriver.CreateAsset<GoalsVault>());
            return config;
        }

        /// <summary>
        /// Builds the boot scene's objects inactive, binds their fields, then activates them in
        /// scene order so that Awake runs with the data in place.
        /// </summary>
        public static Boot Build(GlobalConfig config = null)
        {
            GameObject progression = new GameObject("ProgressionManager");
            // An inactive object gets no Awake from AddComponent. Awake waits for SetActive(true)
            // below, after the fields are bound.
            progression.SetActive(false);
            // A null config gets a fresh one from CreateGlobalConfig, so each build without an
            // argument has its own set of assets.
            SceneData.Set(progression.AddComponent<ProgressionManager>(), "m_globalConfig", config ?? CreateGlobalConfig());

            GameObject audio = new GameObject("AudioManager");
            audio.SetActive(false);
            AudioManager audioManager = audio.AddComponent<AudioManager>();
            audioManager.m_audioMixer = EngineDriver.CreateAudioMixer("Mixer");
            audioManager.m_audioSourcePrefab = EngineDriver.CreatePrefab("AudioSource");
            // The AudioSource goes on the prefab itself, so instances made from it carry one.
            audioManager.m_audioSourcePrefab.AddComponent<AudioSource>();

            GameObject missions = new GameObject("MissionManager");
            missions.SetActive(false);
            missions.AddComponent<MissionManager>();

            GameObject loadingObject = new GameObject("Loading");
            loadingObject.SetActive(false);
            GameObject panel = new GameObject("LoadingPanel");
            panel.transform.SetParent(loadingObject.transform);
            // The panel stays inactive when its parent is turned on below, so Hint and
            // UnscaledAnimation on it do not wake until something activates the panel.
            panel.SetActive(false);
            panel.AddComponent<UnscaledAnimation>();
            SceneData.Set(panel.AddComponent<Hint>(), "m_text", panel.AddComponent<UnityEngine.UI.Text>());
            Loading loading = loadingObject.AddComponent<Loading>();
            SceneData.Set(loading, "AnimStart", EngineDriver.CreateClip("LoadingStart", 0.5f));
            SceneData.Set(loading, "AnimWait", EngineDriver.CreateClip("LoadingWait", 1.0f));
            SceneData.Set(loading, "AnimEnd", EngineDriver.CreateClip("LoadingEnd", 0.5f));
            SceneData.Set(loading, "m_loadingPanel", panel);
            SceneData.Set(loading, "m_loadingAnimation", loadingObject.AddComponent<UnscaledAnimation>());

            GameObject bootObject = new GameObject("Boot");
            bootObject.SetActive(false);
            Boot boot = bootObject.AddComponent<Boot>();

            // Awake runs in this order as each object turns active. Boot goes last, so the
            // managers are awake before its Awake runs.
            progression.SetActive(true);
            audio.SetActive(true);
            missions.SetActive(true);
            loadingObject.SetActive(true);
            bootObject.SetActive(true);
            return boot;
        }
    }
}
