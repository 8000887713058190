/*
 * Checks two paths through the level menus. Pressing Play on the splash screen should resume an
 * autosaved free-build city. The first test builds a terrace, autosaves, returns to the main menu
 * and presses Play. It then checks that the FreeBuild scene loaded before the game state and that
 * the single block came back at its old position. The second test follows time scale, the pause
 * flag and the autosave file through the pause menu and app pause events.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class LevelMenuTests : MenuTest
    {
        [Fact]
        public void SplashPlayLoadsTheAutosavedCityBackForItsSavedState()
        {
            LevelScene.Start();
            Vector3 where = LevelScene.Build(BlockType.Terrace, new Vector2(1.0f, 0.0f)).transform.position;
            Assert.NotNull(LevelScene.MainLoop.AutoSave());
            Progression.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            MainMenuScene menu = new MainMenuScene();
            LoadScene(MainMenuManager.SceneName);
            EngineDriver.RunSeconds(0.5f);

            menu.Splash.Play();
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));

            Assert.Equal(LevelScene.FreeBuild, Loading.Instance.GetLastLoadedSceneName());
            // InRange needs the scene-loaded entry at index 0 or later and no later than the
            // load-state entry, so the scene exists before its state is applied.
            Assert.InRange(LastLogIndex("Scene loaded: Scenes/FreeBuild"), 0, LastLogIndex("Load game state"));
            BaseBlock block = Assert.Single(LevelScene.Blocks());
            Assert.Equal(BlockType.Terrace, block.GetBlockType());
            Assert.Equal(where, block.transform.position);
            Assert.Empty(Errors());
        }

        [Fact]
        public void PauseMenuAndAppPausePauseAndAutosaveAndTheGameResumesWhenThePanelsClose()
        {
            GameObject pausePanel = EngineDriver.CreatePrefab("PauseMenu");
            pausePanel.AddComponent<BaseMenuPanel>();
            LevelScene.Start(scene => scene.HudPrefab.GetComponent<HudMenuManager>().m_pauseMenuPanelPrefab = pausePanel);
            string autosave = Path.Combine(m_dataPath, "balance_autosave");
            // Deleted first, so File.Exists below shows that opening the pause menu wrote the
            // save.
            File.Delete(autosave);

            LevelScene.Hud.ShowPauseMenu();
            EngineDriver.Frames(2);
            Assert.True(LevelScene.MainLoop.IsPaused());
            Assert.Equal(0.0f, Time.timeScale);
            Assert.True(File.Exists(autosave));

            LevelScene.Hud.CurrentPanel.ClosePanel();
            EngineDriver.Frames(2);
            Assert.False(LevelScene.MainLoop.IsPaused());
            Assert.Equal(1.0f, Time.timeScale);

            EngineDriver.SendApplicationPause(true);
            EngineDriver.Frames(2);
            // A second pause event while already paused still leaves a single menu panel under the
            // HUD.
            EngineDriver.SendApplicationPause(true);
            EngineDriver.Frames(2);
            Assert.True(LevelScene.MainLoop.IsPaused());
            Assert.Single(LevelScene.Hud.GetComponentsInChildren<BaseMenuPanel>());
            Assert.Empty(Errors());
        }
    }
}
