using System.IO;
using System.Linq;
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
        /// A windmill and an office that power and employ the homes built within 5 units of x = 0.
        /// </summary>
        private static void PowerAndJobs()
        {
            LevelScene.Build(BlockType.Windmill, new Vector2(-2.0f, 0.0f));
            LevelScene.Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
        }

        private static int PopulationAfterCheck()
        {
            EngineDriver.RunSeconds(1.1f);
            return ResidentialManager.Instance.TotalPopulationReal;
        }

        [Fact]
        public void LevelStartPlaysWithManagersStartedAutosaveWrittenAndLevelScriptRunning()
        {
            LevelScene.Start(scene => LevelScene.Child(scene.Level, "Wait").AddComponent<WaitStep>().m_waitSeconds = 2.0f);

            string autosave = Path.Combine(m_dataPath, "balance_autosave");
            Assert.True(File.Exists(autosave));
            Assert.True(LogIndex("Next riot scheduled at") >= 0);
            Assert.True(LogIndex("Next robbery scheduled at") >= 0);
            Assert.True(LogIndex("Next earthquake scheduled at") >= 0);
            Assert.True(LogIndex("Run step Wait") >= 0);
            Assert.Equal(0, LevelScene.MainLoop.CurrentMilestone);
            Assert.True(LevelScene.Button(BlockType.Residential).gameObject.activeSelf);
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Finished Level Script!") >= 0, 3.0f));

            File.Delete(autosave);
            LevelScene.Register("NoAutosave", scene => scene.Config.m_autoSave = false);
            Loading.Instance.LoadScene("NoAutosave");
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying && LevelConfig.Instance.name == "NoAutosave", 10.0f));
            Assert.False(File.Exists(autosave));
            Assert.Empty(Errors());
        }

        [Fact]
        public void BuildingThroughTheHudCreatesTheBlockAtTheSnappedSpotAndADeniedSpotBuildsNothing()
        {
            LevelScene.Start();

            BaseBlock first = LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            BaseBlock second = LevelScene.Build(BlockType.Residential, new Vector2(1.05f, 0.0f));
            Assert.Equal(new Vector3(0.0f, 0.0f, 0.0f), first.transform.position);
            Assert.Equal(1.009f, second.transform.position.x, 3);
            Assert.Same(second, LevelScene.MainLoop.GetBlockByID(second.BlockID));
            Assert.Equal(2, LevelScene.MainLoop.GetBlockCount(BlockType.Residential));

            Assert.Null(LevelScene.Build(BlockType.Residential, new Vector2(-3.0f, 10.5f)));

            GameInput input = GameInput.Instance;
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
                BlockType.Basic, BlockType.Residential, BlockType.Office, BlockType.Terrace, BlockType.PowerPlant,
                BlockType.Windmill, BlockType.SolarPlant, BlockType.Tree, BlockType.Elevator, BlockType.FireStation,
                BlockType.PoliceStation, BlockType.Hospital, BlockType.TrainStation, BlockType.Highway, BlockType.PlaneTunnel,
            };

            Assert.Null(LevelScene.Button(BlockType.Basic));
            Assert.False(LevelScene.Button(BlockType.ControlTower).Enabled);
            for (int i = 1; i < kinds.Length; i++)
            {
                Vector2 pos = new Vector2(-6.0f + 2.0f * (i % 7), 3.0f * (i / 7));
                BaseBlock block = LevelScene.Build(kinds[i], pos);
                Assert.Equal(kinds[i], block.GetBlockType());
                Assert.Equal(1, LevelScene.MainLoop.GetBlockCount(kinds[i]));
            }
            BaseBlock tower = LevelScene.Build(BlockType.ControlTower, new Vector2(4.0f, 6.0f));

            Assert.Equal(BlockType.ControlTower, tower.GetBlockType());
            Assert.Equal(15, LevelScene.Blocks().Count);
            Assert.All(new[] { BlockType.FireStation, BlockType.PoliceStation, BlockType.Hospital, BlockType.TrainStation,
                BlockType.PlaneTunnel, BlockType.ControlTower }, t => Assert.False(LevelScene.Button(t).Enabled));
            Assert.True(LevelScene.Button(BlockType.Residential).Enabled);
            Assert.Empty(Errors());
        }

        [Fact]
        public void PowerJobsAndNearbyTreesRoadsTrainsAndPlaneTunnelsRaiseAHomesPopulation()
        {
            LevelScene.Start();
            PowerAndJobs();
            Residential home = Home(new Vector2(0.0f, 0.0f));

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
            scene.Prefab(BlockType.Residential).GetComponent<Residential>().m_needsElevatorDistance = 3.0f;
            PowerAndJobs();
            Residential home = Home(new Vector2(0.0f, 0.0f));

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
        public void RoadsTrainStationsAndElevatorsRunTheirVehiclesAndStationsKeepAChopper()
        {
            LevelScene.Start();
            Highway road = (Highway)LevelScene.Build(BlockType.Highway, new Vector2(0.0f, 0.0f));
            LevelScene.Build(BlockType.TrainStation, new Vector2(3.0f, 0.0f));
            LevelScene.Build(BlockType.Elevator, new Vector2(-3.0f, 0.0f));
            BasicStation[] stations =
            {
                (BasicStation)LevelScene.Build(BlockType.FireStation, new Vector2(-3.0f, 4.0f)),
                (BasicStation)LevelScene.Build(BlockType.PoliceStation, new Vector2(0.0f, 4.0f)),
                (BasicStation)LevelScene.Build(BlockType.Hospital, new Vector2(3.0f, 4.0f)),
            };
            Transform[] vehicles = Resources.FindObjectsOfTypeAll<SpriteRenderer>()
                .Where(r => r.name == "Car(Clone)" || r.name == "Train(Clone)" || r.name == "ElevatorBox(Clone)")
                .Select(r => r.transform).ToArray();
            Vector3[] before = vehicles.Select(v => v.position).ToArray();
            Vector3[] choppersBefore = stations.Select(s => s.GetChopper().transform.position).ToArray();

            EngineDriver.RunSeconds(0.5f);

            Assert.Equal(4, vehicles.Length);
            Assert.All(Enumerable.Range(0, 4), i => Assert.NotEqual(before[i], vehicles[i].position));
            Assert.All(Enumerable.Range(0, 3), i => Assert.NotEqual(choppersBefore[i], stations[i].GetChopper().transform.position));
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
            windmill.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 20.0f);
            EngineDriver.Frame();
            Assert.Same(windmill.transform, wheel.parent);
            windmill.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 45.0f);
            EngineDriver.Frame();

            Assert.Null(wheel.parent);
            Assert.Equal(0, PopulationAfterCheck());
            Assert.Empty(Errors());
        }
    }
}
