using System.IO;
using System.Linq;
using Balancity.Host;
using DeltaDNA;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class MenuTests : MenuTest
    {
        private static MissionsConfig.ChallengeInfo Challenge(string uid, bool available = true, bool showNew = false)
        {
            return new MissionsConfig.ChallengeInfo { m_levelUID = uid, m_levelFileName = "Level" + uid, m_isAvailable = available, m_showNew = showNew };
        }

        private static ScenariosMenuPanel.ScenarioInfo Scenario(string scene, bool available, bool showNew)
        {
            return new ScenariosMenuPanel.ScenarioInfo { m_scenarioSceneName = scene, m_isAvailable = available, m_showNew = showNew };
        }

        [Fact]
        public void SplashImageRequestWithNoEngagementGoesOnToTheSplashThenStraightToTheMainMenu()
        {
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();

            Assert.InRange(LogIndex("Requesting image message:splashMessage"), 0, LogIndex("RequestSplashMessage Error:Could not create image message"));
            Assert.InRange(LogIndex("RequestSplashMessage Error"), 0, LogIndex("SHOW THE SPLASH PANEL!"));
            Assert.True(scene.Splash.gameObject.activeSelf);

            LoadScene(MainMenuManager.SceneName);
            EngineDriver.RunSeconds(0.5f);
            Assert.False(scene.Splash.gameObject.activeSelf);
            Assert.Same(scene.Main, scene.Manager.CurrentPanel);
            Assert.True(scene.IntroAnimation.isPlaying);
            Assert.Empty(Errors());
        }

        [Fact]
        public void SplashImageEngagementIsShownAndTheSplashWaitsUntilItIsDismissed()
        {
            DeltaDNAStandIn.ImageDecisionPoints.Add("splashMessage");
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();

            Assert.InRange(LogIndex("RequestSplashMessage displayed!"), 0, LogIndex("SHOW THE SPLASH PANEL!"));
            Assert.True(scene.Splash.gameObject.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void SplashPlayLoadsFreeBuildBeforeTheTutorialIsDone()
        {
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();

            scene.Splash.Play();
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));

            Assert.Equal("FreeBuild", Loading.Instance.GetLastLoadedSceneName());
            Assert.True(LogIndex("Scene loaded: Scenes/FreeBuild") > LogIndex("Scene loaded: Scenes/Empty"));
            Assert.Null(MonoSingleton<BaseMenuManager>.Instance);
            Assert.Empty(Errors());
        }

        [Fact]
        public void SplashPlayAfterTheTutorialGoesToTheMainMenuWhenTheAutosaveDoesNotLoad()
        {
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();
            Progression.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            File.WriteAllText(Path.Combine(m_dataPath, "balance_autosave"), "not a save");

            scene.Splash.Play();
            EngineDriver.RunSeconds(0.5f);

            Assert.Same(scene.Main, scene.Manager.CurrentPanel);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(new[] { "[Error] Fatal error loading file:balance_autosave" }, Errors());
        }

        [Fact]
        public void UpdatePanelOpensWithoutContinueBelowTheMandatoryVersionAndOpensTheStoreAddress()
        {
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();

            Assert.Same(scene.UpdatePanel, scene.Manager.CurrentPanel);
            Assert.False(scene.UpdatePanel.m_continue_button.activeSelf);
            scene.UpdatePanel.PressContinue();
            EngineDriver.Frames(2);
            Assert.Same(scene.UpdatePanel, scene.Manager.CurrentPanel);

            scene.UpdatePanel.OpenUpdate();
            Assert.Equal(Progression.GetGlobalConfig().GetStoreConfig().m_googlePlayUpdateUrl, EngineDriver.LastOpenedUrl);
        }

        [Theory]
        [InlineData(111, 100, true)]
        [InlineData(100, 100, false)]
        public void UpdatePanelOffersContinueAtTheMandatoryVersionAndStaysShutAtTheLatest(int latest, int mandatory, bool opens)
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            config.GooglePlayLatestVersion = latest;
            config.GooglePlayMandatoryVersion = mandatory;
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu(config);

            Assert.Equal(opens, scene.UpdatePanel.gameObject.activeSelf);
            if (opens)
            {
                Assert.True(scene.UpdatePanel.m_continue_button.activeSelf);
                scene.UpdatePanel.PressContinue();
                EngineDriver.Frames(2);
            }
            Assert.Same(scene.Splash, scene.Manager.CurrentPanel);
        }

        [Fact]
        public void MainMenuShowsMaxHeightChallengeCountAndNewBadges()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            config.MissionsConfiguration.m_challenges = new[] { Challenge(ProgressionManager.OldFTUELevelUID), Challenge("T02", showNew: true), Challenge("T03") };
            MainMenuScene scene = new MainMenuScene { ScenarioInfos = new[] { Scenario("CityA", true, true), Scenario("CityB", true, false) } };
            BootToMainMenu(config);
            Progression.MaxHeight = 42;
            Progression.AddFinishedLevel(ProgressionManager.OldFTUELevelUID);

            scene.Splash.Play();
            EngineDriver.RunSeconds(0.5f);

            Assert.Same(scene.Main, scene.Manager.CurrentPanel);
            Assert.Equal("Max height 42 m", scene.MaxHeight.text);
            Assert.Equal("1/3", scene.ChallengesCount.text);
            Assert.True(scene.NewChallenges.activeSelf);
            Assert.True(scene.NewScenarios.activeSelf);

            Progression.AddFinishedLevel("_T02_NEW");
            Progression.UnlockScenario("CityA");
            scene.Main.OnEnterPanel();
            Assert.False(scene.NewChallenges.activeSelf);
            Assert.False(scene.NewScenarios.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ScenariosListShowsLocksAndNewMarksBuysWithCreditsAndOpensTheStoreWhenShort()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            StoreConfig store = config.GetStoreConfig();
            store.m_startFreeCredits = 1500;
            store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
            MainMenuScene scene = new MainMenuScene
            {
                ScenarioInfos = new[] { Scenario("CityA", true, true), Scenario("CityB", true, false), Scenario("CityC", false, true) },
            };
            BootToMainMenu(config);

            scene.Manager.OpenPanel(scene.Scenarios);
            ScenariosMenuPanel.ScenarioInfo[] infos = scene.ScenarioInfos;
            Assert.All(infos, info => Assert.True(info.m_lockedImage.activeSelf));
            Assert.Equal(new[] { true, false, false }, infos.Select(info => info.m_newIcon.activeSelf));

            scene.Scenarios.SelectScenario(2);
            Assert.True(Progression.HasFinishedLevel("_SN_CityC_NEW"));
            Assert.False(Loading.Instance.GetIsLoading());

            scene.Scenarios.SelectScenario(0);
            Assert.Equal(400, Progression.GetCreditsCount());
            Assert.True(Progression.HasUnlockedScenario("CityA"));
            Assert.Contains(DeltaDNAStandIn.Events, e => e.Name == "game_buyScenario" && (string)e.Parameters["scenarioName"] == "CityA");

            scene.Scenarios.SelectScenario(1);
            Assert.Equal(400, Progression.GetCreditsCount());
            Assert.False(Progression.HasUnlockedScenario("CityB"));
            Assert.Equal("StoreMenuPanel(Clone)", scene.Manager.CurrentPanel.name);

            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
            Assert.Equal("CityA", Loading.Instance.GetLastLoadedSceneName());
            Assert.Empty(Errors());
        }
    }
}
