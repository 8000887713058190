/*
 * Checks that the main loop's autosave brings a city back as it was, that a bad save file is
 * refused or replaced, and that rewind goes back to an older snapshot only when enough snapshots
 * exist. Each test starts a level, drives the engine in simulated seconds, then reloads. It
 * compares a sorted text listing of the blocks taken before and after the reload. The data folder
 * (m_dataPath) and the logged errors (Errors) come from the EngineTest base.
 */
using System.IO;
using System.Linq;
using Balancity.Host;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class AutosaveTests : EngineTest
    {
        /// <summary>
        /// One line per block: its id, type, level, position, and the ids of the blocks it takes
        /// power and work from. The lines are sorted, so the order in which a load recreates blocks
        /// does not change the result.
        /// </summary>
        private static string[] City()
        {
            return LevelScene.Blocks()
                .Select(b => $"{b.BlockID} {b.GetBlockType()} {b.BlockLevel} {b.transform.position} power {b.GetEnergyBlockID()} work {b.GetOfficeBlockID()}")
                .OrderBy(line => line).ToArray();
        }

        [Fact]
        public void AutosaveIsLoadedFromTheSplashScreenAndTheSameCityStandsAgain()
        {
            LevelScene level = LevelScene.Start();
            LevelScene.Build(BlockType.PowerPlant, new Vector2(-1.0f, 0.0f));
            LevelScene.Build(BlockType.Office, new Vector2(1.0f, 0.0f));
            BaseBlock home = LevelScene.Build(BlockType.Residential, new Vector2(3.0f, 0.0f));
            LevelScene.Build(BlockType.FireStation, new Vector2(1.0f, 1.5f));
            // The platform is tilted 3 degrees so that the restored rotation can be told apart
            // from an untouched platform.
            level.Platform.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 3.0f);
            ProgressionManager.Instance.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            ProgressionManager.Instance.AddTemporalPowerups(Powerup.EPowerupType.SlowDown, 2);
            CameraController.Instance.LookAt(new Vector2(2.0f, 8.0f));
            // Three seconds let the home link to the power plant and the office before saving; the
            // two -1 checks below confirm both links exist.
            EngineDriver.RunSeconds(3.0f);
            LevelScene.MainLoop.AutoSave();
            string[] city = City();
            Vector3 camera = Camera.main.transform.position;
            Assert.NotEqual(-1, home.GetEnergyBlockID());
            Assert.NotEqual(-1, home.GetOfficeBlockID());
            // LookAt must have moved the camera off its start, or the restored position would
            // prove nothing.
            Assert.True(camera.x > 1.0f);
            Assert.True(File.Exists(Path.Combine(m_dataPath, "balance_autosave")));

            // Reset drops the whole running game and only the free-build level is registered
            // again. Whatever matches afterwards must have come from the autosave file.
            EngineDriver.Reset();
            LevelScene.Boot();
            level = LevelScene.Register(LevelScene.FreeBuild);
            // A splash panel is built by hand, and its play and connect buttons are written into
            // its private fields. Its Play is then expected to load the autosave.
            GameObject splash = new GameObject("SplashPanel");
            SplashPanel panel = splash.AddComponent<SplashPanel>();
            SceneData.Set(panel, "m_playButton", LevelScene.Child(splash, "Play"));
            SceneData.Set(panel, "m_connectButton", LevelScene.Child(splash, "Connect"));
            panel.Play();
            // RunUntil returns false if the level is not playing within 30 simulated seconds.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));

            Assert.Equal(city, City());
            Assert.Equal(camera, Camera.main.transform.position);
            // The angle is compared to 3 decimal places, since it comes back through a rotation.
            Assert.Equal(3.0f, level.Platform.transform.eulerAngles.z, 3);
            Assert.Equal(2, ProgressionManager.Instance.GetPowerupCount(Powerup.EPowerupType.SlowDown));
            Assert.Empty(Errors());

            // A power plant the level can no longer make is skipped; the rest of the city loads.
            LevelScene.Register(LevelScene.FreeBuild, s => s.Config.m_blocksSetup.GetBlockSetupLevels(BlockType.PowerPlant, 0).m_prefab = null);
            GameState saved = new GameState();
            saved.LoadAutoSave();
            Loading.Instance.LoadSceneForGameState(saved, true);
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));
            // Only the power plant is missing from the listing, and the camera position is still
            // restored.
            Assert.Equal(city.Length - 1, City().Length);
            Assert.Equal(camera, Camera.main.transform.position);
        }

        [Fact]
        public void AnAutosaveOfAnUnsupportedVersionIsRefusedAndADamagedOneIsReplacedByTheNextAutosave()
        {
            LevelScene.Start();
            string file = Path.Combine(m_dataPath, "balance_autosave");
            // After the file's version is rewritten to 12, loading gives VersionNotSupported and
            // exactly one logged error.
            SaveFile.SetVersion(file, 12);

            Assert.Equal(GameState.LoadResult.VersionNotSupported, new GameState().LoadAutoSave());
            Assert.Equal(new[] { "[Error] Save not supported any more" }, Errors());

            // Four arbitrary bytes are not a readable save, so loading gives OtherError. The next
            // AutoSave overwrites the damaged file, and that file loads.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
            Assert.Equal(GameState.LoadResult.OtherError, new GameState().LoadAutoSave());
            LevelScene.MainLoop.AutoSave();
            Assert.Equal(GameState.LoadResult.Sucessfull, new GameState().LoadAutoSave());
        }

        [Fact]
        public void RewindRestoresTheNewestSnapshotAtLeastTenSecondsOld()
        {
            LevelScene.Start();
            LevelScene.Build(BlockType.PowerPlant, new Vector2(-1.0f, 0.0f));
            // After 11 seconds a snapshot older than ten seconds exists, and it holds the power
            // plant alone. At 13 seconds, a snapshot at least ten seconds old was taken at 3
            // seconds or earlier, so the rewound listing must not contain the office.
            EngineDriver.RunSeconds(11.0f);
            string[] city = City();
            LevelScene.Build(BlockType.Office, new Vector2(1.0f, 0.0f));
            EngineDriver.RunSeconds(2.0f);
            Assert.True(LevelScene.MainLoop.CanRewind());

            Assert.True(LevelScene.MainLoop.RestoreRewind());
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));

            Assert.Equal(city, City());
            Assert.Empty(Errors());
        }

        [Fact]
        public void RewindBeforeFiveSecondsOfSnapshotsIsRefused()
        {
            LevelScene.Start();
            // Three seconds is short of the five seconds of snapshots that rewind needs. The test
            // expects a refusal, no load started, and one logged error.
            EngineDriver.RunSeconds(3.0f);

            Assert.False(LevelScene.MainLoop.RestoreRewind());
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(new[] { "[Error] not enough snapshots to rewind" }, Errors());
        }
    }
}
