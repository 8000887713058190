/*
 * Exercises the core city simulation in a running level: building through the HUD and touch input,
 * population rules, merging, destroying, per-second linking of power and jobs, height rewards,
 * milestones, the camera and the advisor. Each test starts a level through LevelScene.Start,
 * places blocks with LevelScene.Build and advances simulated time with EngineDriver. It then
 * checks blocks, managers, the camera and the HUD. PopulationAfterCheck is the shared way to let
 * population update before reading it. Each test ends with Errors() empty.
 */
using System.IO;
using System.Linq;
using Balancity.Host;
using Balancity.LevelScript;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class LevelTests : EngineTest
    {
        private static Residential Home(Vector2 pos)
        {
            return (Residential)LevelScene.Build(BlockType.Residential, pos);
        }

        /// <summary>
        /// It runs 1.1 seconds, just over one second, so population has updated before it is read.
        /// </summary>
        private static int PopulationAfterCheck()
        {
            EngineDriver.RunSeconds(1.1f);
            return ResidentialManager.Instance.TotalPopulationReal;
        }

        [Fact]
        public void LevelStartPlaysWithManagersStartedAutosaveWrittenAndLevelScriptRunning()
        {
            // A 2-second wait keeps the script running while the start-up checks below are made,
            // and it finishes within the 3-second wait.
            LevelScene.Start(scene => LevelScene.Child(scene.Level, "Wait").AddComponent<WaitStep>().m_waitSeconds = 2.0f);

            string autosave = Path.Combine(m_dataPath, "balance_autosave");
            Assert.True(File.Exists(autosave));
            // These "scheduled" lines show the riot, robbery and earthquake managers started with
            // the level.
            Assert.True(LogIndex("Next riot scheduled at") >= 0);
            Assert.True(LogIndex("Next robbery scheduled at") >= 0);
            Assert.True(LogIndex("Next earthquake scheduled at") >= 0);
            Assert.True(LogIndex("Run step Wait") >= 0);
            Assert.Equal(0, LevelScene.MainLoop.CurrentMilestone);
            Assert.True(LevelScene.Button(BlockType.Residential).gameObject.activeSelf);
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Finished Level Script!") >= 0, 3.0f));

            // The autosave is deleted first, so any file found afterwards must come from the
            // second scene, which has autosave off.
            File.Delete(autosave);
            LevelScene.Register("NoAutosave", scene => scene.Config.m_autoSave = false);
            Loading.Instance.LoadScene("NoAutosave");
            // The wait also checks the config name, so the check can't pass on the level that was
            // already loaded.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying && LevelConfig.Instance.name == "NoAutosave", 10.0f));
            Assert.False(File.Exists(autosave));
            Assert.Empty(Errors());
        }

        [Fact]
        public void BuildingThroughTheHudCreatesTheBlockAtTheSnappedSpotAndADeniedSpotBuildsNothing()
        {
            LevelScene.Start();

            BaseBlock first = LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            // Built 1.05 units to the right, the block snaps to x 1.009 (to three decimals) beside
            // the first home.
            BaseBlock second = LevelScene.Build(BlockType.Residential, new Vector2(1.05f, 0.0f));
            Assert.Equal(new Vector3(0.0f, 0.0f, 0.0f), first.transform.position);
            Assert.Equal(1.009f, second.transform.position.x, 3);
            Assert.Same(second, LevelScene.MainLoop.GetBlockByID(second.BlockID));
            Assert.Equal(2, LevelScene.MainLoop.GetBlockCount(BlockType.Residential));

            // A spot at height 10.5 is refused, and Build returns null.
            Assert.Null(LevelScene.Build(BlockType.Residential, new Vector2(-3.0f, 10.5f)));

            GameInput input = GameInput.Instance;
            // This is a drag through GameInput: press at (-3, 0), move to (0, 0.5), release there.
            // The refusal is logged and no third block appears.
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(-3.0f, 0.0f)));
            EngineDriver.Frame();
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(0.0f, 0.5f)));
            EngineDriver.Frame();
            input.TestInput(0, false, LevelScene.ToScreen(new Vector2(0.0f, 0.5f)));
            EngineDriver.Frames(2);
            Assert.True(LogIndex("Coudnt build cb:False") >= 0);
            Assert.Equal(2, LevelScene.Blocks().Count);
            Assert.Empty(Errors());
        }

        [Fact]
        public void EveryBlockKindBuildsThroughItsOwnToolButtonWithinItsButtonRules()
        {
            LevelScene.Start();
            BlockType[] kinds =
            {
                BlockType.Residential, BlockType.Office, BlockType.Terrace, BlockType.PowerPlant, BlockType.Windmill,
                BlockType.SolarPlant, BlockType.Tree, BlockType.Elevator, BlockType.FireStation, BlockType.PoliceStation,
                BlockType.Hospital, BlockType.TrainStation, BlockType.Highway, BlockType.PlaneTunnel,
            };

            // Basic has no tool button, and ControlTower is disabled until the other buildings
            // exist.
            Assert.Null(LevelScene.Button(BlockType.Basic));
            Assert.False(LevelScene.Button(BlockType.ControlTower).Enabled);
            for (int i = 0; i < kinds.Length; i++)
            {
                // i % 5 picks columns x = -4, -2, 0, 2, 4 and i / 5 picks rows y = 0, 3, 6. For
                // example, i = 13 lands at (2, 6), so the 14 kinds fill the slots before (4, 6).
                BaseBlock block = LevelScene.Build(kinds[i], new Vector2(-4.0f + 2.0f * (i % 5), 3.0f * (i / 5)));
                Assert.Equal(kinds[i], block.GetBlockType());
                Assert.Equal(1, LevelScene.MainLoop.GetBlockCount(kinds[i]));
            }
            // The tower takes the next free slot (4, 6), and a second tower is refused.
            BaseBlock tower = LevelScene.Build(BlockType.ControlTower, new Vector2(4.0f, 6.0f));
            Assert.Null(LevelScene.Build(BlockType.ControlTower, new Vector2(-4.0f, 9.0f)));

            Assert.Equal(BlockType.ControlTower, tower.GetBlockType());
            // 14 kinds plus the tower make 15 blocks.
            Assert.Equal(15, LevelScene.Blocks().Count);
            // Once built, these buildings have their buttons disabled, while Residential stays
            // enabled.
            Assert.All(new[] { BlockType.FireStation, BlockType.PoliceStation, BlockType.Hospital, BlockType.TrainStation,
                BlockType.PlaneTunnel, BlockType.ControlTower }, t => Assert.False(LevelScene.Button(t).Enabled));
            Assert.True(LevelScene.Button(BlockType.Residential).Enabled);
            Assert.Empty(Errors());
        }

        [Fact]
        public void PowerJobsAndNearbyTreesRoadsTrainsAndPlaneTunnelsRaiseAHomesPopulation()
        {
            LevelScene.Start();
            LevelScene.PowerAndJobs();
            Residential home = Home(new Vector2(0.0f, 0.0f));

            // 10 with power and jobs. Then the Tree adds 2 (12), the Highway 1 (13), the
            // TrainStation 1 (14) and the PlaneTunnel 4 (18).
            Assert.Equal(10, PopulationAfterCheck());
            LevelScene.Build(BlockType.Tree, new Vector2(2.0f, 0.0f));
            Assert.Equal(12, PopulationAfterCheck());
            LevelScene.Build(BlockType.Highway, new Vector2(4.0f, 0.0f));
            Assert.Equal(13, PopulationAfterCheck());
            LevelScene.Build(BlockType.TrainStation, new Vector2(-6.0f, 0.0f));
            Assert.Equal(14, PopulationAfterCheck());
            LevelScene.Build(BlockType.PlaneTunnel, new Vector2(6.0f, 0.0f));
            Assert.Equal(18, PopulationAfterCheck());
            Assert.Equal(18, home.GetPopulation());
            Assert.Empty(Errors());
        }

        [Fact]
        public void AHomeNeedsAnElevatorNearbyAndAFireStationTakesBlocksOutOfFireHazard()
        {
            LevelScene scene = LevelScene.Start();
            // With an elevator distance of 3, the Elevator at x 2 is close enough to the home at x
            // 0.
            scene.Prefab(BlockType.Residential).GetComponent<Residential>().m_needsElevatorDistance = 3.0f;
            LevelScene.PowerAndJobs();
            Residential home = Home(new Vector2(0.0f, 0.0f));

            // With no elevator yet, the home stays empty and is reported abandoned.
            Assert.Equal(0, PopulationAfterCheck());
            Assert.True(home.Abandoned());
            Assert.True(home.IsInFireHazard());
            LevelScene.Build(BlockType.Elevator, new Vector2(2.0f, 0.0f));
            LevelScene.Build(BlockType.FireStation, new Vector2(4.0f, 3.0f));

            Assert.Equal(10, PopulationAfterCheck());
            Assert.True(home.GotElevator);
            Assert.False(home.IsInFireHazard());
            Assert.Empty(Errors());
        }

        [Fact]
        public void ATreeBuiltOverAnOlderTreeFadesAwayAndLeavesTheCity()
        {
            LevelScene.Start();
            BaseBlock older = LevelScene.Build(BlockType.Tree, new Vector2(0.0f, 0.0f));
            // This tree overlaps the first, so it is removed at once and the older one stays.
            BaseBlock younger = LevelScene.Build(BlockType.Tree, new Vector2(1.2f, 0.0f));
            // Counting by renderer name includes the fading sprite that the removed tree leaves
            // behind.
            int Trees() => Resources.FindObjectsOfTypeAll<SpriteRenderer>().Count(r => r.name == "Tree_0(Clone)");

            Assert.True(younger == null);
            Assert.Same(older, LevelScene.Blocks().Single());
            // Two sprites: the kept tree and the fading one, which is gone after a second.
            Assert.Equal(2, Trees());
            EngineDriver.RunSeconds(1.0f);
            Assert.Equal(1, Trees());
            Assert.Empty(Errors());
        }

        [Fact]
        public void RoadsTrainStationsAndElevatorsRunTheirVehiclesAndStationsKeepAChopper()
        {
            LevelScene.Start();
            LevelScene.Build(BlockType.Highway, new Vector2(0.0f, 0.0f));
            LevelScene.Build(BlockType.TrainStation, new Vector2(3.0f, 0.0f));
            LevelScene.Build(BlockType.Elevator, new Vector2(-3.0f, 0.0f));
            BasicStation[] stations =
            {
                (BasicStation)LevelScene.Build(BlockType.FireStation, new Vector2(-3.0f, 4.0f)),
                (BasicStation)LevelScene.Build(BlockType.PoliceStation, new Vector2(0.0f, 4.0f)),
                (BasicStation)LevelScene.Build(BlockType.Hospital, new Vector2(3.0f, 4.0f)),
            };
            // Vehicles are found by their clone names, and four are expected in total.
            Transform[] vehicles = Resources.FindObjectsOfTypeAll<SpriteRenderer>()
                .Where(r => r.name == "Car(Clone)" || r.name == "Train(Clone)" || r.name == "ElevatorBox(Clone)")
                .Select(r => r.transform).ToArray();
            Vector3[] before = vehicles.Select(v => v.position).ToArray();
            Vector3[] choppersBefore = stations.Select(s => s.GetChopper().transform.position).ToArray();

            EngineDriver.RunSeconds(0.5f);

            Assert.Equal(4, vehicles.Length);
            Assert.All(Enumerable.Range(0, 4), i => Assert.NotEqual(before[i], vehicles[i].position));
            Assert.All(Enumerable.Range(0, 3), i => Assert.NotEqual(choppersBefore[i], stations[i].GetChopper().transform.position));
            // The car stays within half a unit of the highway at x 0.
            Assert.InRange(vehicles.First(v => v.name == "Car(Clone)").position.x, -0.5f, 0.5f);
            Assert.Empty(Errors());
        }

        [Fact]
        public void WindmillsRegisteredAsWindTurnAndBreakWhenTiltedLeavingHomesWithoutPower()
        {
            LevelScene.Start();
            Windmill windmill = (Windmill)LevelScene.Build(BlockType.Windmill, new Vector2(-2.0f, 0.0f));
            LevelScene.Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
            Home(new Vector2(0.0f, 0.0f));
            Transform wheel = windmill.m_wheelTransform;

            Assert.Equal(10, PopulationAfterCheck());
            Assert.NotEqual(Quaternion.identity, wheel.rotation);
            // At 20 degrees the wheel stays attached. At 45 it loses its parent and stops powering
            // the home.
            windmill.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 20.0f);
            EngineDriver.Frame();
            Assert.Same(windmill.transform, wheel.parent);
            windmill.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 45.0f);
            EngineDriver.Frame();

            Assert.Null(wheel.parent);
            Assert.Equal(0, PopulationAfterCheck());
            Assert.Empty(Errors());
        }

        [Fact]
        public void TwoPopulatedNeighbourHomesMergeIntoOneNextLevelHomeButAHomeBesideAnOfficeDoesNot()
        {
            LevelScene.Start();
            LevelScene.PowerAndJobs();
            Home(new Vector2(0.0f, 0.0f));
            // With an Office beside it at 1.05, the home does not merge.
            LevelScene.Build(BlockType.Office, new Vector2(1.05f, 0.0f));

            Assert.Equal(10, PopulationAfterCheck());
            Assert.Equal(1, LevelScene.MainLoop.GetBlockCount(BlockType.Residential));
            Home(new Vector2(-1.05f, 0.0f));
            EngineDriver.RunSeconds(1.1f);

            // No level-0 homes remain. A single level-1 home lies between the two former positions
            // and keeps population 10.
            Assert.Equal(0, LevelScene.MainLoop.GetBlockCount(BlockType.Residential, 0));
            BaseBlock merged = LevelScene.Blocks().Single(b => b.GetBlockType() == BlockType.Residential);
            Assert.Equal(1, merged.BlockLevel);
            Assert.Equal(-0.509f, merged.transform.position.x, 3);
            Assert.Equal(10, PopulationAfterCheck());
            Assert.Empty(Errors());
        }

        [Fact]
        public void HoldingTheDestroyToolOnABlockForASecondDestroysAndUnregistersIt()
        {
            LevelScene.Start();
            BaseBlock terrace = LevelScene.Build(BlockType.Terrace, new Vector2(0.0f, 0.0f));
            LevelScene.Build(BlockType.Terrace, new Vector2(2.0f, 0.0f));
            LevelScene.Select(LevelScene.DestroyButton);

            // The first 40-frame hold is on empty ground. A 15-frame hold on the terrace leaves it
            // untouched and white, and the 32-frame hold that follows destroys it.
            LevelScene.Touch(new Vector2(4.0f, 0.5f), 40);
            LevelScene.Touch(new Vector2(0.0f, 0.5f), 15);
            Assert.True(terrace != null);
            Assert.Equal(Color.white, terrace.GetComponent<SpriteRenderer>().color);
            LevelScene.Touch(new Vector2(0.0f, 0.5f), 32);

            Assert.True(terrace == null);
            Assert.Single(LevelScene.Blocks());
            Assert.Equal(1, LevelScene.MainLoop.GetBlockCount(BlockType.Terrace));
            Assert.Contains(Resources.FindObjectsOfTypeAll<ParticleSystem>(), p => p.name == "BlockExplosion(Clone)");
            Assert.Empty(Errors());
        }

        [Fact]
        public void EachSecondTheCityLinksPowerAndJobsAndPollutionLowersHappinessPopulationAndApproval()
        {
            // A work consumption of 1 makes a terrace take a job, which is used below to watch it
            // link to an office.
            LevelScene.Start(scene => scene.Prefab(BlockType.Terrace).GetComponent<BaseBlock>().m_workConsumption = 1);
            LevelScene.PowerAndJobs();
            Residential home = Home(new Vector2(0.0f, 0.0f));

            Assert.Equal(10, PopulationAfterCheck());
            Assert.IsType<Windmill>(home.EnergyBlock);
            Assert.IsType<Office>(home.OfficeBlock);
            // The rating starts at 70 with no pollution.
            Assert.Equal(70, ApprovalRatingManager.Instance.GetRating());
            LevelScene.Build(BlockType.PowerPlant, new Vector2(3.0f, 0.0f));

            // The PowerPlant cuts the home from 10 to 8, which gives an average happiness factor
            // of 0.8.
            Assert.Equal(8, PopulationAfterCheck());
            Assert.Equal(0.8f, ResidentialManager.Instance.AverageHappinessFactor, 3);
            EngineDriver.RunSeconds(3.0f);
            // Three more seconds of pollution pull the rating into 56–67.
            Assert.InRange(ApprovalRatingManager.Instance.GetRating(), 56, 67);

            // Moved to (4.5, 6), the home loses its power link, and with it all population.
            home.transform.position = new Vector3(4.5f, 6.0f, 0.0f);
            Assert.Equal(0, PopulationAfterCheck());
            Assert.Null(home.EnergyBlock);

            BaseBlock worker = LevelScene.Build(BlockType.Terrace, new Vector2(1.5f, 0.0f));
            EngineDriver.RunSeconds(1.1f);
            Assert.IsType<Office>(worker.OfficeBlock);
            // Moving the terrace away breaks its office link on the next update.
            worker.transform.position = new Vector3(4.5f, 12.0f, 0.0f);
            EngineDriver.RunSeconds(1.1f);
            Assert.Null(worker.OfficeBlock);
            Assert.Empty(Errors());
        }

        [Fact]
        public void APopulatedHomeRaisesTheMaxHeightAndEachHeightStepPaysItsCoinsOnce()
        {
            LevelScene.Start();
            int credits = ProgressionManager.Instance.GetCreditsCount();
            LevelScene.PowerAndJobs();
            Home(new Vector2(6.0f, 4.0f));
            Home(new Vector2(0.0f, 0.5f));

            // The height reward of 10 credits arrives first, and the max height then reaches 15.
            Assert.True(EngineDriver.RunUntil(() => ProgressionManager.Instance.GetCreditsCount() == credits + 10, 8.0f));
            Assert.True(EngineDriver.RunUntil(() => LevelScene.MainLoop.MaxHeight == 15, 3.0f));
            Assert.Equal(15, ProgressionManager.Instance.MaxHeight);
            // Five more seconds add no credits, which shows each height step pays only once.
            EngineDriver.RunSeconds(5.0f);
            Assert.Equal(credits + 10, ProgressionManager.Instance.GetCreditsCount());
            Assert.Equal(10, LevelScene.MainLoop.CreditsWon);
            Assert.Equal(15, LevelScene.MainLoop.MaxHeight);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ReachingTheMilestonePopulationUnlocksTheSpecialBuildingWhichAdvancesTheMilestoneWithACelebration()
        {
            LevelScene.Start();
            GameObject fireworksPrefab = ProgressionManager.Instance.GetGlobalConfig().GetUIReferences().m_fireworksPrefab;
            // The celebration uses these components on the fireworks prefab.
            fireworksPrefab.AddComponent<ParticleSystem>();
            fireworksPrefab.AddComponent<UnscaledParticleSystem>();
            LevelScene.PowerAndJobs();
            Home(new Vector2(0.0f, 0.0f));

            Assert.Equal(10, PopulationAfterCheck());
            // The button cannot be selected before the milestone population is reached.
            LevelScene.Select(LevelScene.Button(BlockType.SpecialBuilding));
            Assert.False(LevelScene.Button(BlockType.SpecialBuilding).Selected);
            Home(new Vector2(2.0f, 0.0f));
            // At 20 people the special building unlocks and homes are blocked, so the next home
            // returns null.
            Assert.Equal(20, PopulationAfterCheck());
            Assert.True(LevelScene.Button(BlockType.SpecialBuilding).Enabled);
            Assert.False(LevelScene.Button(BlockType.Residential).Enabled);
            Assert.Null(Home(new Vector2(4.0f, 0.0f)));
            // Building it moves to milestone 1, raises the height limit to 20 and marks
            // "FreeBuild_1" finished.
            LevelScene.Build(BlockType.SpecialBuilding, new Vector2(0.0f, 3.0f));

            Assert.Equal(1, LevelScene.MainLoop.CurrentMilestone);
            Assert.Equal(20.0f, LevelScene.MainLoop.HeightLimit);
            Assert.True(ProgressionManager.Instance.HasFinishedLevel("FreeBuild_1"));
            ParticleSystem fireworks = Resources.FindObjectsOfTypeAll<Transform>().Single(t => t.name == "Fireworks(Clone)").GetComponent<ParticleSystem>();
            Assert.True(EngineDriver.RunUntil(() => LevelScene.Hud.CurrentPanel != null, 1.0f));
            MilestoneCelebration celebration = Assert.IsType<MilestoneCelebration>(LevelScene.Hud.CurrentPanel);
            Assert.Equal("100", celebration.GetComponentsInChildren<UnityEngine.UI.Text>()[0].text);
            // The celebration pauses the main loop, and its fireworks are paused a frame later.
            // Closing it resumes both.
            Assert.True(LevelScene.MainLoop.IsPaused());
            EngineDriver.Frame();
            Assert.True(fireworks.isPaused);
            celebration.ClosePanel();
            EngineDriver.Frame();
            Assert.False(LevelScene.MainLoop.IsPaused());
            Assert.False(fireworks.isPaused);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TwoFingersPanAndZoomTheCameraWithinItsLimitsAndLookAtMovesItThere()
        {
            // A jitter time of 0.51 lets the shake settle well before the 1-second wait below.
            LevelScene.Start(scene => SceneData.Set(scene.Camera.GetComponent<CameraController>(), "m_earthquakeJitterParams",
                new JitterParams { m_time = 0.51f, m_amplitude = 0.5f, m_frequency = 0.15f, m_priority = 1 }));
            Camera camera = Camera.main;
            // Moves two touches at screen height 900 to the given x positions and holds them for 3
            // frames.
            void Fingers(float left, float right)
            {
                EngineDriver.SetTouches(EngineDriver.MakeTouch(0, new Vector2(left, 900.0f), TouchPhase.Moved),
                    EngineDriver.MakeTouch(1, new Vector2(right, 900.0f), TouchPhase.Moved));
                EngineDriver.Frames(3);
            }

            Fingers(400.0f, 680.0f);
            // Moving both fingers right by 1920 / 14 ≈ 137 pixels pans the camera to x -1.
            Fingers(400.0f + 1920.0f / 14.0f, 680.0f + 1920.0f / 14.0f);
            Assert.Equal(-1.0f, camera.transform.position.x, 3);
            // Widening the gap to 560 pixels zooms to size 3.5. A 50-pixel gap reaches the limit
            // of 20.
            Fingers(397.0f, 957.0f);
            Assert.Equal(3.5f, camera.orthographicSize, 3);
            Fingers(652.0f, 702.0f);
            Assert.Equal(20.0f, camera.orthographicSize, 3);
            EngineDriver.SetTouches();
            EngineDriver.Frames(2);

            // The x target of 100 is beyond the limit, so the camera stops with its right edge at
            // x 20, that is x = 20 − size × aspect.
            CameraController.Instance.LookAt(new Vector2(100.0f, 8.0f), 5.0f);
            EngineDriver.RunSeconds(3.0f);
            Assert.InRange(camera.orthographicSize, 4.8f, 5.2f);
            Assert.Equal(20.0f - camera.orthographicSize * camera.aspect, camera.transform.position.x, 3);
            Assert.InRange(camera.transform.position.y, 7.5f, 8.5f);

            Vector3 still = camera.transform.position;
            // The shake moves the camera, and after a second it returns exactly to where it was.
            CameraController.Instance.EarthquakeShake(1.0f);
            EngineDriver.Frames(2);
            Assert.NotEqual(still, camera.transform.position);
            EngineDriver.RunSeconds(1.0f);
            Assert.Equal(still, camera.transform.position);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TheAdvisorTypesItsTextAndIsDismissedTheAlertsFollowTheDisastersAndTheCounterShowsCredits()
        {
            // The alert is active in the prefab, but the HUD hides it at start, and clicking it
            // with no fire leaves the camera where it is.
            LevelScene.Start(scene => scene.HudPrefab.GetComponent<HudMenuManager>().m_alertFire.SetActive(true));
            HudMenuManager hud = LevelScene.Hud;
            Advisor advisor = Advisor.Instance;

            Assert.False(hud.m_alertFire.activeSelf);
            Vector3 cameraPos = Camera.main.transform.position;
            hud.OnClickAlertFire();
            EngineDriver.Frame();
            Assert.Equal(cameraPos, Camera.main.transform.position);

            // A second text is refused while the first one is still showing.
            Assert.True(advisor.ShowText("Build homes"));
            Assert.False(advisor.ShowText("Too soon"));
            Assert.True(EngineDriver.RunUntil(() => advisor.m_advisorTextNoImage.text == "Build homes", 2.0f));
            Assert.True(advisor.m_advisorPanel.activeSelf);
            advisor.OnAdvisorTap();
            Assert.True(EngineDriver.RunUntil(() => !advisor.m_advisorPanel.activeSelf, 1.0f));
            // After a dismissal a new text is accepted at once.
            Assert.True(advisor.ShowText("Bye"));
            EngineDriver.RunSeconds(4.0f); // past the dismissed tip's own wait
            Assert.Equal("Bye", advisor.m_advisorTextNoImage.text);
            // An undismissed text closes by itself, leaving the advisor idle.
            Assert.True(EngineDriver.RunUntil(() => !advisor.m_advisorPanel.activeSelf && advisor.IsIdle(), 6.0f));

            Assert.Equal("0", hud.m_hudCreditsText.text);
            ProgressionManager.Instance.AddCredits(1234);
            EngineDriver.Frame();
            // The counter shows thousands with a separator, so 1234 appears as "1,234".
            Assert.Equal("1,234", hud.m_hudCreditsText.text);
            Assert.Empty(Errors());
        }
    }
}
