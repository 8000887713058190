/*
 * Drives the end-of-level flows through the engine: a free-build game over with its tally screen
 * and rewind choices, and a mission finish with its panel and prize. Each test builds a scene
 * through LevelScene.Start or Missions. Their setup callbacks add the game-over sequence, tally
 * screen, store panel or mission-finish prefab that the flow needs. The test then advances frames
 * with EngineDriver until a panel or state appears. GameOverToTally marks the tutorial level
 * finished first, because the tutorial test shows that without this a game over waits for taps and
 * reloads. Assertions check credits, powerups, the autosave file, logged errors and whether
 * MainLoop was replaced by a reload.
 */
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
        /// <summary>
        /// GameOverParts writes this into the store config, and tests compare the tally's cost text
        /// with it. The coin test grants 30 more than it, so the change left after paying for a
        /// rewind is exactly 30.
        /// </summary>
        private const int RewindCost = 50;

        /// <summary>
        /// The autosave exists while a level is playing. It is gone after a free-build game over,
        /// and after leaving a finished mission for the main menu.
        /// </summary>
        private string Autosave => Path.Combine(m_dataPath, "balance_autosave");

        /// <summary>
        /// The game-over parts a level holds: the grayscale effect on the camera, the sequence
        /// prefab the trigger names with its tally screen, a rewind cost and a store panel.
        /// </summary>
        private static void GameOverParts(LevelScene scene)
        {
            // After game over the first test reads m_magnitude of this component on Camera.main
            // and expects 1.
            scene.Camera.gameObject.AddComponent<GameOverGrayscale>();
            GameObject prefab = EngineDriver.CreatePrefab("GameOverSequence");
            GameOverSequence sequence = prefab.AddComponent<GameOverSequence>();
            sequence.m_gameOverMusicSlowdownTine = 1.0f;
            sequence.m_gameOverPanel = LevelScene.Child(prefab, "Panel");
            sequence.m_gameOverPanel.SetActive(false);
            sequence.m_newspaper = LevelScene.Child(prefab, "Newspaper");
            sequence.m_newspaper.SetActive(false);
            // Adds a Text under the newspaper with a starting text. MaxHeight and Citizens start
            // out holding the sequence's tag strings, and the first test expects the MaxHeight tag
            // replaced by the height number.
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
            // The tally tests read these five parts: whether each rewind button is interactable or
            // active, the cost text and the powerup amount.
            panel.m_rewindCoinsButton = LevelScene.Child(tally, "RewindCoins").AddComponent<Button>();
            panel.m_rewindVideoButton = LevelScene.Child(tally, "RewindVideo").AddComponent<Button>();
            panel.m_rewindPowerupButton = LevelScene.Child(tally, "RewindPowerup").AddComponent<Button>();
            panel.m_rewindCostsText = LevelScene.Child(tally, "Cost").AddComponent<Text>();
            panel.m_rewindPowerupAmount = LevelScene.Child(tally, "PowerupAmount").AddComponent<Text>();
            sequence.m_tallyScreenPrefab = tally;
            // The prefab field is set by name on the trigger, so falling into the trigger yields a
            // clone of this prefab. Sequence finds that clone later by its "(Clone)" name.
            SceneData.Set(scene.GameOverTrigger, "m_gameOverSequencePrefab", prefab);

            // This store config belongs to the global config reached through
            // ProgressionManager.Instance, so the cost set here is the one Rewind charges.
            StoreConfig store = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();
            store.m_rewindCost = RewindCost;
            // The component is added only when missing, so the store panel prefab ends up with
            // exactly one BaseMenuPanel.
            if (store.m_storeMenuPanelPrefab.GetComponent<BaseMenuPanel>() == null)
            {
                store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
            }
        }

        private static void FallIntoTheTrigger(LevelScene scene)
        {
            // A y of -30 is inside the game-over trigger, since the first test's terrace is
            // destroyed at that height. The two frames give the engine time to register the
            // overlap.
            scene.Platform.transform.position = new Vector3(0.0f, -30.0f, 0.0f);
            EngineDriver.Frames(2);
        }

        private static TallyScreenPanel GameOverToTally(LevelScene scene)
        {
            // Finishing the tutorial level first makes game over lead to the tally screen. The
            // sequence gets up to 10 seconds to reach it.
            ProgressionManager.Instance.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            FallIntoTheTrigger(scene);
            Assert.True(EngineDriver.RunUntil(() => LevelScene.Hud.CurrentPanel is TallyScreenPanel, 10.0f));
            return (TallyScreenPanel)LevelScene.Hud.CurrentPanel;
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns the prefab itself and inactive objects, so the name
        /// filter keeps only the instance. Single throws unless exactly one clone exists.
        /// </summary>
        private static GameOverSequence Sequence() =>
            Resources.FindObjectsOfTypeAll<GameOverSequence>().Single(s => s.name == "GameOverSequence(Clone)");

        /// <summary>
        /// A reload counts as done once a level is playing with a MainLoop other than the one saved
        /// beforehand. The old loop stays in GameOver, as the tutorial test checks.
        /// </summary>
        private static bool Replayed(MainLoop old) => LevelScene.IsPlaying && LevelScene.MainLoop != old;

        [Fact]
        public void ThePlatformInTheGameOverTriggerEndsTheGamePostsTheHeightAndOpensTheTallyScreen()
        {
            // PowerAndJobs, a residential block and a terrace at x = 3 must raise MaxHeight to at
            // least 5 within 5 seconds.
            LevelScene scene = LevelScene.Start(GameOverParts);
            LevelScene.PowerAndJobs();
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            BaseBlock block = LevelScene.Build(BlockType.Terrace, new Vector2(3.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => LevelScene.MainLoop.MaxHeight >= 5, 5.0f));
            // Dropping only the terrace into the trigger destroys that block but leaves the game
            // playing. Unity's equality makes a destroyed object compare equal to null.
            block.transform.position = new Vector3(3.0f, -30.0f, 0.0f);
            EngineDriver.Frames(2);

            Assert.True(block == null);
            Assert.Equal(3, LevelScene.Blocks().Count);
            Assert.Equal(MainLoop.MainLoopState.Playing, LevelScene.MainLoop.State);
            Assert.True(File.Exists(Autosave));

            // Only the platform reaching the trigger ends the game, which removes the autosave.
            TallyScreenPanel tally = GameOverToTally(scene);

            Assert.Equal(MainLoop.MainLoopState.GameOver, LevelScene.MainLoop.State);
            Assert.False(File.Exists(Autosave));
            int height = LevelScene.MainLoop.MaxHeight;
            // The height posted as the player's FreeBuildMaxHeight statistic must equal MaxHeight
            // at game over.
            Assert.Equal(height, PlayFabStandIn.Statistics[PlayFabStandIn.PlayerId]["FreeBuildMaxHeight"]);
            Assert.True(HudBuildButtons.Instance == null);
            Assert.True(HudInfo.Instance == null);
            Assert.True(Advisor.Instance == null);
            // This line is found with LogIndex rather than Errors, because it does not start with
            // "[Error]". That is why the Errors list can still be empty.
            Assert.True(LogIndex("Error:Could not create image message from response") >= 0);
            Assert.Equal(height.ToString(), Sequence().m_textMaxHeight.text);
            Assert.Equal(1.0f, Camera.main.GetComponent<GameOverGrayscale>().m_magnitude);
            Assert.Equal(RewindCost.ToString(), tally.m_rewindCostsText.text);
            Assert.Empty(Errors());
        }

        [Fact]
        public void BeforeTheTutorialIsDoneGameOverWaitsForATapAndThenReloadsTheLevel()
        {
            // No finished tutorial level is added here, so game over waits for taps instead of
            // opening the tally.
            LevelScene scene = LevelScene.Start(GameOverParts);
            MainLoop old = LevelScene.MainLoop;
            FallIntoTheTrigger(scene);
            GameOverSequence sequence = Sequence();

            // After the first tap and 6 seconds there is still no loading and no panel, and the
            // old loop stays in GameOver. Only the second tap reloads the level.
            sequence.OnButtonClicked();
            EngineDriver.RunSeconds(6.0f);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.Equal(MainLoop.MainLoopState.GameOver, old.State);

            sequence.OnButtonClicked();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            // The build buttons, which are gone during game over, return with the reloaded level.
            Assert.True(HudBuildButtons.Instance != null);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TallyRewindForCoinsRestoresTheCityOfTenSecondsBeforeAndTooFewCoinsOpenTheStore()
        {
            // The first terrace is placed 11 seconds before the second. A rewind to ten seconds
            // before the end therefore keeps only the terrace at x = -2.
            LevelScene scene = LevelScene.Start(GameOverParts);
            LevelScene.Build(BlockType.Terrace, new Vector2(-2.0f, 0.0f));
            EngineDriver.RunSeconds(11.0f);
            LevelScene.Build(BlockType.Terrace, new Vector2(2.0f, 0.0f));
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;
            int credits = ProgressionManager.Instance.GetCreditsCount();
            Assert.True(tally.m_rewindCoinsButton.interactable);
            Assert.False(tally.m_rewindPowerupButton.gameObject.activeSelf);

            // With too few credits, Rewind opens the store without loading, and no credits are
            // spent.
            tally.Rewind();
            EngineDriver.Frames(2);
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(credits, ProgressionManager.Instance.GetCreditsCount());

            // Adding 50 + 30 = 80 credits lets this Rewind pay 50 and reload, leaving the starting
            // credits plus 30.
            ProgressionManager.Instance.AddCredits(RewindCost + 30);
            tally.Rewind();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.Equal(credits + 30, ProgressionManager.Instance.GetCreditsCount());
            BaseBlock kept = Assert.Single(LevelScene.Blocks());
            // The comparison uses 3 decimal places.
            Assert.Equal(-2.0f, kept.transform.position.x, 3);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TallyRewindPowerupIsSpentOnARewindWhileAVideoRewindWithNoAdReadyIsRefused()
        {
            LevelScene scene = LevelScene.Start(GameOverParts);
            // Holding 2 rewind powerups hides the coin button and shows the powerup button, whose
            // amount text reads "2".
            ProgressionManager.Instance.AddPowerups(Powerup.EPowerupType.Rewind, 2);
            EngineDriver.RunSeconds(6.0f);
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;

            Assert.False(tally.m_rewindCoinsButton.gameObject.activeSelf);
            Assert.True(tally.m_rewindPowerupButton.interactable);
            Assert.Equal("2", tally.m_rewindPowerupAmount.text);
            Assert.False(tally.m_rewindVideoButton.interactable);
            // No ad is ready, so the video button is disabled. Calling RewindVideo anyway logs
            // exactly this error and loads nothing.
            tally.RewindVideo();
            EngineDriver.Frames(2);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(new[] { "[Error] Calling Ads.Show but not ready yet! zone: gameOverRewind" }, Errors());

            // The powerup rewind reloads and leaves 1 of the 2. Single confirms that no error
            // other than the ad one was logged.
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
                // With manual rewind checkpoints no checkpoint exists when the level ends, so
                // neither rewind button is interactable.
                s.Config.m_manualRewindCheckpoints = true;
            });
            LevelScene.Build(BlockType.Terrace, new Vector2(0.0f, 0.0f));
            TallyScreenPanel tally = GameOverToTally(scene);
            MainLoop old = LevelScene.MainLoop;
            Assert.False(tally.m_rewindCoinsButton.interactable);
            Assert.False(tally.m_rewindPowerupButton.interactable);

            // The store opens over the tally. RetryLevel still reloads, clearing the terrace and
            // the open panel, and counts one game-over ad.
            tally.ShowStoreDialog();
            EngineDriver.Frame();
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            tally.RetryLevel();
            Assert.True(EngineDriver.RunUntil(() => Replayed(old), 10.0f));
            Assert.Empty(LevelScene.Blocks());
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.Equal(1, ProgressionManager.Instance.GetGameOverAdsCounter());

            // A second game over from the reloaded level, followed by GoToMainMenu, raises the ad
            // counter to 2.
            GameOverToTally(scene).GoToMainMenu();
            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 10.0f));
            Assert.Equal(2, ProgressionManager.Instance.GetGameOverAdsCounter());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Two missions, M1 (scene Mission1, prize 500) then M2 (scene Mission2, prize 300); the
        /// finish panel's animations send StartCoinsCount and AnimationFinished as events.
        /// </summary>
        private static void Missions(params string[] finishing)
        {
            // Boot loads the global config. The challenge list and prizes are then replaced before
            // any mission scene loads, and Register attaches each scene's setup.
            LevelScene.Boot();
            GlobalConfig config = ProgressionManager.Instance.GetGlobalConfig();
            config.MissionsConfiguration.m_challenges = new[] { Challenge("M1", "Mission1"), Challenge("M2", "Mission2") };
            config.GetStoreConfig().m_challengesPrizes = new[] { Prize("M1", 500), Prize("M2", 300) };
            foreach ((string scene, string uid) in new[] { ("Mission1", "M1"), ("Mission2", "M2") })
            {
                LevelScene.Register(scene, level =>
                {
                    level.Config.m_levelUID = uid;
                    level.Config.m_isFreeBuildLevel = false;
                    level.HudPrefab.GetComponent<HudMenuManager>().m_missionFinishPrefab = MissionFinishPrefab();
                    // Only the listed scenes get a 0.5 second wait step, added before the finish
                    // step, so those missions end shortly after starting.
                    if (finishing.Contains(scene))
                    {
                        LevelScene.Child(level.Level, "Wait").AddComponent<WaitStep>().m_waitSeconds = 0.5f;
                        LevelScene.Child(level.Level, "Finish").AddComponent<FinishMissionStep>();
                    }
                });
            }
        }

        private static MissionsConfig.ChallengeInfo Challenge(string uid, string scene) =>
            new MissionsConfig.ChallengeInfo { m_levelUID = uid, m_levelFileName = scene, m_isAvailable = true };

        private static StoreConfig.ChallengesPrizes Prize(string uid, int coins) =>
            new StoreConfig.ChallengesPrizes { m_levelUID = uid, m_coinsToWin = coins };

        private static GameObject MissionFinishPrefab()
        {
            GameObject prefab = EngineDriver.CreatePrefab("MissionFinish");
            MissionFinishPanel panel = prefab.AddComponent<MissionFinishPanel>();
            panel.m_coinsCounter = LevelScene.Child(prefab, "Coins").AddComponent<Text>();
            panel.m_nextMissionButton = LevelScene.Child(prefab, "Next").AddComponent<Button>();
            panel.m_canvasGroup = prefab.AddComponent<CanvasGroup>();
            panel.m_myAnimator = prefab.AddComponent<Animator>();
            // Unscaled time keeps the animations running while Time.timeScale is 0 during a
            // mission finish. The open clip fires StartCoinsCount at 0.5 s and AnimationFinished
            // at 1.9 s of its 2 s.
            panel.m_myAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
            panel.m_openAnimation = EngineDriver.CreateClip("Open", 2.0f, (0.5f, "StartCoinsCount"), (1.9f, "AnimationFinished"));
            panel.m_closeAnimation = EngineDriver.CreateClip("Close", 1.0f, (0.9f, "AnimationFinished"));
            panel.m_openAnimationNoCoins = EngineDriver.CreateClip("OpenNoCoins", 1.0f, (0.9f, "AnimationFinished"));
            panel.m_closeAnimationNoCoins = EngineDriver.CreateClip("CloseNoCoins", 1.0f, (0.9f, "AnimationFinished"));
            foreach (AnimationClip clip in new[] { panel.m_openAnimation, panel.m_closeAnimation, panel.m_openAnimationNoCoins, panel.m_closeAnimationNoCoins })
            {
                EngineDriver.AddClip(panel.m_myAnimator, clip);
            }
            return prefab;
        }

        private static MissionFinishPanel FinishPanel()
        {
            // Allows 30 seconds for the scene to load, the wait step to pass and the panel to
            // open. One extra frame runs before the panel is returned.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.Hud != null && LevelScene.Hud.CurrentPanel is MissionFinishPanel, 30.0f));
            EngineDriver.Frame();
            return (MissionFinishPanel)LevelScene.Hud.CurrentPanel;
        }

        [Fact]
        public void FinishingAMissionTheFirstTimeCreditsItsPrizeOnceAfterTheOpenAnimationThenLoadsTheNextMission()
        {
            Missions("Mission1");
            int credits = ProgressionManager.Instance.GetCreditsCount();
            Loading.Instance.LoadScene("Mission1");
            MissionFinishPanel panel = FinishPanel();

            Assert.Equal(MainLoop.MainLoopState.GameOver, LevelScene.MainLoop.State);
            Assert.Equal(0.0f, Time.timeScale);
            Assert.True(ProgressionManager.Instance.HasFinishedLevel("M1"));
            Assert.True(panel.m_nextMissionButton.interactable);
            Assert.True(HudBuildButtons.Instance == null);
            // After 1 second the count has started, since StartCoinsCount fires at 0.5 s. Credits
            // are unchanged and the counter shows something between 1 and 499. The 500 prize is
            // credited within 2 more seconds, and running 2 more seconds adds nothing.
            EngineDriver.RunSeconds(1.0f);
            Assert.Equal(credits, ProgressionManager.Instance.GetCreditsCount());
            Assert.InRange(int.Parse(panel.m_coinsCounter.text), 1, 499);
            Assert.True(EngineDriver.RunUntil(() => ProgressionManager.Instance.GetCreditsCount() != credits, 2.0f));
            Assert.Equal("500", panel.m_coinsCounter.text);
            EngineDriver.RunSeconds(2.0f);
            Assert.Equal(credits + 500, ProgressionManager.Instance.GetCreditsCount());

            // Moving on loads Mission2 and pays nothing further.
            panel.GoToNextMission();
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying && LevelConfig.Instance.m_levelUID == "M2", 10.0f));
            Assert.Equal("Mission2", Loading.Instance.GetLastLoadedSceneName());
            Assert.Equal(credits + 500, ProgressionManager.Instance.GetCreditsCount());
            Assert.Empty(Errors());
        }

        [Fact]
        public void AFinishedLastMissionPaysNoPrizeHasNoNextMissionAndItsFirstChoiceTakesItToTheMainMenu()
        {
            // M2 is already finished and is the last challenge, so the panel shows no prize and no
            // next mission, and the coin counter stays empty.
            Missions("Mission2");
            ProgressionManager.Instance.AddFinishedLevel("M2");
            int credits = ProgressionManager.Instance.GetCreditsCount();
            Loading.Instance.LoadScene("Mission2");
            MissionFinishPanel panel = FinishPanel();

            Assert.False(panel.m_nextMissionButton.interactable);
            Assert.True(File.Exists(Autosave));
            EngineDriver.RunSeconds(2.0f);
            Assert.Equal("", panel.m_coinsCounter.text);
            // GoToMainMenu is called before GoToNextMission. The main menu loads, credits are
            // unchanged and the autosave is removed, so the first choice is the one that takes
            // effect.
            panel.GoToMainMenu();
            panel.GoToNextMission();

            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 10.0f));
            Assert.Equal(credits, ProgressionManager.Instance.GetCreditsCount());
            Assert.False(File.Exists(Autosave));
            Assert.Empty(Errors());
        }
    }
}
