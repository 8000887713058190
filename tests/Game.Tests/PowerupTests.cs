using System.Linq;
using System.Reflection;
using DeltaDNA;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    public class PowerupTests : EngineTest
    {
        public PowerupTests()
        {
            SetStatic(typeof(GoalsManager), "s_instance", null);
            SetStatic(typeof(BoosterVault), "s_instance", null);
            SetStatic(typeof(BoosterVault), "s_loaded", false);
        }

        private static void SetStatic(System.Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        private static ProgressionManager Progression => ProgressionManager.Instance;

        private static StoreConfig Store => Progression.GetGlobalConfig().GetStoreConfig();

        /// <summary>
        /// A power-up button under the HUD's power-up buttons, with its count label.
        /// </summary>
        private static T Button<T>(LevelScene scene, float life = 2.0f) where T : Powerup
        {
            GameObject go = LevelScene.Child(scene.HudPrefab.GetComponent<HudMenuManager>().m_powerupButtons, typeof(T).Name);
            GameObject label = LevelScene.Child(go, "Label");
            label.AddComponent<Text>();
            T powerup = go.AddComponent<T>();
            powerup.m_labelObject = label;
            powerup.m_totalLife = life;
            return powerup;
        }

        private static GameObject Fill(Powerup powerup)
        {
            GameObject fill = LevelScene.Child(powerup.gameObject, "Fill");
            fill.AddComponent<Image>();
            return fill;
        }

        private static T Live<T>() where T : Powerup
        {
            return LevelScene.Hud.m_powerupButtons.GetComponentInChildren<T>();
        }

        /// <summary>
        /// The live button once count of its power-up are in the stored progression.
        /// </summary>
        private static T Stocked<T>(int count) where T : Powerup
        {
            T powerup = Live<T>();
            Progression.AddPowerups(powerup.GetPowerupType(), count);
            powerup.UpdateValues();
            return powerup;
        }

        private static string Label(Powerup powerup)
        {
            return powerup.m_labelObject.GetComponent<Text>().text;
        }

        private static int Count(Powerup.EPowerupType type)
        {
            return Progression.GetPowerupCount(type);
        }

        private static void CoinStorePanel()
        {
            Store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
        }

        [Fact]
        public void SlowDownSlowsSceneTimeForItsLifeAndASecondTapStopsItKeepingTheCountAndTheLifeLeft()
        {
            LevelScene.Start(scene =>
            {
                PwrpSlowdown prefab = Button<PwrpSlowdown>(scene);
                prefab.m_fill = Fill(prefab);
            });
            PwrpSlowdown slow = Stocked<PwrpSlowdown>(3);
            Assert.Equal("3", Label(slow));

            slow.OnClick();
            EngineDriver.RunSeconds(0.5f);
            Assert.Equal(0.05f, Time.timeScale, 3);
            Assert.True(PwrpSlowdown.sUsingSlowDown);
            Assert.True(LevelScene.MainLoop.IsStateSaveLocked());
            slow.OnClick();
            Assert.Equal(1.0f, Time.timeScale);
            Assert.Equal(3, Count(Powerup.EPowerupType.SlowDown));
            Assert.Equal(1.5f, Progression.GetPowerupRemainingLife(Powerup.EPowerupType.SlowDown), 1);

            slow.OnClick();
            EngineDriver.RunSeconds(1.3f);
            Assert.Equal(0.05f, Time.timeScale, 3);
            EngineDriver.RunSeconds(0.3f);
            Assert.Equal(1.0f, Time.timeScale);
            Assert.False(LevelScene.MainLoop.IsStateSaveLocked());
            Assert.Equal(2, Count(Powerup.EPowerupType.SlowDown));
            Assert.Equal("2", Label(slow));
            Assert.Equal(1, LevelScene.MainLoop.PowerupsUsed);
            Assert.Contains(DeltaDNAStandIn.Events, e => e.Name == "game_usePowerup");
            Assert.Empty(Errors());
        }
        [Fact]
        public void HeavyChainsThePlatformWithExtraMassAndATapEndsItEarlyKeepingTheCountUntilItsLifeRunsOut()
        {
            LevelScene scene = LevelScene.Start(s =>
            {
                PwrpHeavy prefab = Button<PwrpHeavy>(s, 3.0f);
                prefab.m_fill = Fill(prefab);
                prefab.m_chainsPrefab = EngineDriver.CreatePrefab("Chain");
                prefab.m_chainsPrefab.AddComponent<SpriteRenderer>();
            });
            PwrpHeavy heavy = Stocked<PwrpHeavy>(1);
            Rigidbody2D platform = LevelScene.MainLoop.GetRandomPlatform().GetComponent<Rigidbody2D>();
            int Chains() => platform.GetComponentsInChildren<SpriteRenderer>().Length;

            heavy.OnClick();
            EngineDriver.RunSeconds(0.8f);
            Assert.Equal(20001.0f, platform.mass);
            Assert.False(platform.useAutoMass);
            Assert.Equal(4, Chains());
            heavy.OnClick();
            EngineDriver.RunSeconds(1.1f);
            Assert.Equal(1.0f, platform.mass);
            Assert.Equal(0, Chains());
            Assert.Equal(1, Count(Powerup.EPowerupType.Heavy));

            heavy.OnClick();
            EngineDriver.Frame();
            Assert.Equal(20001.0f, platform.mass);
            Assert.True(LevelScene.MainLoop.IsStateSaveLocked());
            EngineDriver.RunSeconds(2.5f);
            Assert.Equal(1.0f, platform.mass);
            Assert.Equal(0, Count(Powerup.EPowerupType.Heavy));
            Assert.Equal("+", Label(heavy));
            Assert.False(LevelScene.MainLoop.IsStateSaveLocked());
            Assert.Empty(Errors());
        }

        [Fact]
        public void MovePicksTheBlockHeldForASecondCarriesItWithTheTouchAndPutsItBackToPhysics()
        {
            LevelScene.Start(scene =>
            {
                PwrpMove prefab = Button<PwrpMove>(scene);
                prefab.m_cursor = LevelScene.Child(prefab.gameObject, "Cursor");
                prefab.m_cursorClawRef = LevelScene.Child(prefab.m_cursor, "Claw");
                prefab.m_cursorClawRef.AddComponent<Animator>();
                prefab.m_soundChopperRef = prefab.gameObject.AddComponent<AudioSource>();
                prefab.m_soundMovingRef = prefab.gameObject.AddComponent<AudioSource>();
                prefab.m_soundOpenHook = prefab.gameObject.AddComponent<AudioSource>();
                prefab.m_chopperSpeed = 100000.0f;
            });
            BaseBlock block = LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            Rigidbody2D body = block.GetComponent<Rigidbody2D>();
            PwrpMove move = Stocked<PwrpMove>(2);
            GameInput input = GameInput.Instance;

            move.OnClick();
            EngineDriver.RunSeconds(0.3f);
            LevelScene.Touch(new Vector2(-4.0f, 4.0f), 30);
            Assert.True(move.IsPowerupActive());
            Assert.False(body.isKinematic);
            move.OnClick();
            Assert.False(move.IsPowerupActive());
            Assert.Equal(2, Count(Powerup.EPowerupType.Move));

            move.OnClick();
            EngineDriver.RunSeconds(0.3f);
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(2.0f, 0.5f)));
            EngineDriver.RunSeconds(1.2f);
            Assert.True(body.isKinematic);
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(-2.0f, 3.0f)));
            EngineDriver.Frames(3);
            input.TestInput(0, false, LevelScene.ToScreen(new Vector2(-2.0f, 3.0f)));
            EngineDriver.Frames(2);

            Assert.Equal(-2.0f, block.transform.position.x, 2);
            Assert.Equal(2.5f, block.transform.position.y, 2);
            Assert.False(body.isKinematic);
            Assert.False(move.IsPowerupActive());
            Assert.Equal(1, Count(Powerup.EPowerupType.Move));
            Assert.Equal("1", Label(move));
            Assert.Empty(Errors());
        }

        [Fact]
        public void RewindReloadsTheLevelFromTheSnapshotTenSecondsBackButDoesNothingBeforeOneIsOldEnough()
        {
            LevelScene.Start(scene => Button<PwrpRewind>(scene));
            Stocked<PwrpRewind>(2).OnClick();
            EngineDriver.Frames(2);
            Assert.False(Loading.Instance.GetIsLoading());
            Assert.Equal(2, Count(Powerup.EPowerupType.Rewind));

            LevelScene.Build(BlockType.PowerPlant, new Vector2(-1.0f, 0.0f));
            EngineDriver.RunSeconds(11.0f);
            LevelScene.Build(BlockType.Office, new Vector2(1.0f, 0.0f));
            Live<PwrpRewind>().OnClick();
            Assert.True(Loading.Instance.GetIsLoading());
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));

            Assert.Equal(new[] { BlockType.PowerPlant }, LevelScene.Blocks().Select(b => b.GetBlockType()));
            Assert.Equal(1, Count(Powerup.EPowerupType.Rewind));
            Assert.Equal("1", Label(Live<PwrpRewind>()));
            Assert.Empty(Errors());
        }
    }
}
