using System.IO;
using System.Linq;
using Balancity.Host;
using Balancity.LevelScript;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    public class EndLevelTests : EngineTest
    {
        private const int RewindCost = 50;

        private string Autosave => Path.Combine(m_dataPath, "balance_autosave");

        /// <summary>
        /// The game-over parts a level holds: the grayscale effect on the camera, the sequence
        /// prefab the trigger names with its tally screen, a rewind cost and a store panel.
        /// </summary>
        private static void GameOverParts(LevelScene scene)
        {
            scene.Camera.gameObject.AddComponent<GameOverGrayscale>();
            GameObject prefab = EngineDriver.CreatePrefab("GameOverSequence");
            GameOverSequence sequence = prefab.AddComponent<GameOverSequence>();
            sequence.m_gameOverMusicSlowdownTine = 1.0f;
            sequence.m_gameOverPanel = LevelScene.Child(prefab, "Panel");
            sequence.m_gameOverPanel.SetActive(false);
            sequence.m_newspaper = LevelScene.Child(prefab, "Newspaper");
            sequence.m_newspaper.SetActive(false);
            Text News(string name, string text)
            {
                Text t = LevelScene.Child(sequence.m_newspaper, name).AddComponent<Text>();
                t.text = text;
                return t;
            }
            sequence.m_textDate = News("Date", "");
            sequence.m_textTitle = News("Title", "");
            sequence.m_textHeadline = News("Headline", "");
            sequence.m_textMaxHeight = News("MaxHeight", GameOverSequence.tagMaxHeight);
            sequence.m_textCitizens = News("Citizens", GameOverSequence.tagPopulation);
            sequence.m_textRandom = News("Random", "");

            GameObject tally = EngineDriver.CreatePrefab("TallyScreen");
            TallyScreenPanel panel = tally.AddComponent<TallyScreenPanel>();
            panel.m_rewindCoinsButton = LevelScene.Child(tally, "RewindCoins").AddComponent<Button>();
            panel.m_rewindVideoButton = LevelScene.Child(tally, "RewindVideo").AddComponent<Button>();
            panel.m_rewindPowerupButton = LevelScene.Child(tally, "RewindPowerup").AddComponent<Button>();
            panel.m_rewindCostsText = LevelScene.Child(tally, "Cost").AddComponent<Text>();
            panel.m_rewindPowerupAmount = LevelScene.Child(tally, "PowerupAmount").AddComponent<Text>();
            sequence.m_tallyScreenPrefab = tally;
            SceneData.Set(scene.GameOverTrigger, "m_gameOverSequencePrefab", prefab);

            StoreConfig store = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();
            store.m_rewindCost = RewindCost;
            if (store.m_storeMenuPanelPrefab.GetComponent<BaseMenuPanel>() == null)
            {
                store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
            }
        }

        private static void FallIntoTheTrigger(LevelScene scene)
        {
            scene.Platform.transform.position = new Vector3(0.0f, -30.0f, 0.0f);
            EngineDriver.Frames(2);
        }

        private static TallyScreenPanel GameOverToTally(LevelScene scene)
        {
            ProgressionManager.Instance.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            FallIntoTheTrigger(scene);
            Assert.True(EngineDriver.RunUntil(() => LevelScene.Hud.CurrentPanel is TallyScreenPanel, 10.0f));
            return (TallyScreenPanel)LevelScene.Hud.CurrentPanel;
        }

        private static bool Replayed(MainLoop old) => LevelScene.IsPlaying && LevelScene.MainLoop != old;

        [Fact]
        public void ThePlatformInTheGameOverTriggerEndsTheGamePostsTheHeightAndOpensTheTallyScreen()
        {
            LevelScene scene = LevelScene.Start(GameOverParts);
            LevelScene.Build(BlockType.Windmill, new Vector2(-2.0f, 0.0f));
            LevelScene.Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            BaseBlock block = LevelScene.Build(BlockType.Terrace, new Vector2(3.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => LevelScene.MainLoop.MaxHeight >= 5, 5.0f));
            block.transform.position = new Vector3(3.0f, -30.0f, 0.0f);
            EngineDriver.Frames(2);

            Assert.True(block == null);
            Assert.Equal(3, LevelScene.Blocks().Count);
            Assert.Equal(MainLoop.MainLoopState.Playing, LevelScene.MainLoop.State);
            Assert.True(File.Exists(Autosave));

            TallyScreenPanel tally = GameOverToTally(scene);

            Assert.Equal(MainLoop.MainLoopState.GameOver, LevelScene.MainLoop.State);
            Assert.False(File.Exists(Autosave));
            int height = LevelScene.MainLoop.MaxHeight;
            Assert.Equal(height, PlayFabStandIn.Statistics[PlayFabStandIn.PlayerId]["FreeBuildMaxHeight"]);
            Assert.True(HudBuildButtons.Instance == null);
            Assert.True(HudInfo.Instance == null);
            Assert.True(Advisor.Instance == null);
            Assert.True(LogIndex("Error:Could not create image message from response") >= 0);
            Assert.Equal(height.ToString(), NewspaperHeight());
            Assert.Equal(1.0f, Camera.main.GetComponent<GameOverGrayscale>().m_magnitude);
            Assert.Equal(RewindCost.ToString(), tally.m_rewindCostsText.text);
            Assert.Empty(Errors());
        }

        private static string NewspaperHeight()
        {
            return Resources.FindObjectsOfTypeAll<GameOverSequence>().Single(s => s.name == "GameOverSequence(Clone)").m_textMaxHeight.text;
        }

        [Fact]
        public void BeforeTheTutorialIsDoneGameOverWaitsForATapAndThenReloadsTheLevel()
        {
            LevelScene scene = LevelScene.Start(GameOverParts);
            MainLoop old = LevelScene.MainLoop;
            FallIntoTheTrigger(scene);
            GameOverSequence sequence = Resources.FindObjectsOfTypeAll<GameOverSequence>().Single(s => s.name == "GameOverSequence(Clone)");

            sequence.OnButtonClicked();
            EngineDriver.RunSeconds(6.0f);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.Equal(MainLoop.MainLoopState.GameOver, old.State);

            sequence.OnButtonClicked();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.True(HudBuildButtons.Instance != null);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TallyRewindForCoinsRestoresTheCityOfTenSecondsBeforeAndTooFewCoinsOpenTheStore()
        {
            LevelScene scene = LevelScene.Start(GameOverParts);
            LevelScene.Build(BlockType.Terrace, new Vector2(-2.0f, 0.0f));
            EngineDriver.RunSeconds(11.0f);
            LevelScene.Build(BlockType.Terrace, new Vector2(2.0f, 0.0f));
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;
            int credits = ProgressionManager.Instance.GetCreditsCount();
            Assert.True(tally.m_rewindCoinsButton.interactable);
            Assert.False(tally.m_rewindPowerupButton.gameObject.activeSelf);

            tally.Rewind();
            EngineDriver.Frames(2);
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(credits, ProgressionManager.Instance.GetCreditsCount());

            ProgressionManager.Instance.AddCredits(RewindCost + 30);
            tally.Rewind();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.Equal(credits + 30, ProgressionManager.Instance.GetCreditsCount());
            BaseBlock kept = Assert.Single(LevelScene.Blocks());
            Assert.Equal(-2.0f, kept.transform.position.x, 3);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TallyRewindPowerupIsSpentOnARewindWhileAVideoRewindWithNoAdReadyIsRefused()
        {
            LevelScene scene = LevelScene.Start(GameOverParts);
            ProgressionManager.Instance.AddPowerups(Powerup.EPowerupType.Rewind, 2);
            EngineDriver.RunSeconds(6.0f);
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;

            Assert.False(tally.m_rewindCoinsButton.gameObject.activeSelf);
            Assert.True(tally.m_rewindPowerupButton.interactable);
            Assert.Equal("2", tally.m_rewindPowerupAmount.text);
            Assert.False(tally.m_rewindVideoButton.interactable);
            tally.RewindVideo();
            EngineDriver.Frames(2);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(new[] { "[Error] Calling Ads.Show but not ready yet! zone: gameOverRewind" }, Errors());

            tally.UseRewindPowerup();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.Equal(1, ProgressionManager.Instance.GetPowerupCount(Powerup.EPowerupType.Rewind));
            Assert.Single(Errors());
        }

        [Fact]
        public void TallyWithNoCheckpointCannotRewindButRetryReplaysTheStoreOpensAndMainMenuLeavesEachCountingAGameOverAd()
        {
            LevelScene scene = LevelScene.Start(s =>
            {
                GameOverParts(s);
                s.Config.m_manualRewindCheckpoints = true;
            });
            LevelScene.Build(BlockType.Terrace, new Vector2(0.0f, 0.0f));
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;
            Assert.False(tally.m_rewindCoinsButton.interactable);
            Assert.False(tally.m_rewindPowerupButton.interactable);

            tally.ShowStoreDialog();
            EngineDriver.Frame();
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            tally.RetryLevel();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.Empty(LevelScene.Blocks());
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.Equal(1, ProgressionManager.Instance.GetGameOverAdsCounter());

            GameOverToTally(scene).GoToMainMenu();
            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 10.0f));
            Assert.Equal(2, ProgressionManager.Instance.GetGameOverAdsCounter());
            Assert.Empty(Errors());
        }
    }
}
