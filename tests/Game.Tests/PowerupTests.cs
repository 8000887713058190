/*
 * Tests for the level's power-up buttons, for the panels that buy power-ups and booster slots, and
 * for the start screen where boosters are dragged into slots before play. Each test starts a level
 * through LevelScene.Start, whose callback builds HUD objects on the HUD prefab before play
 * begins. The test then finds the running copies through LevelScene.Hud, drives time with
 * EngineDriver, and checks ProgressionManager counts, labels and the main loop's state. Helpers
 * fall into two kinds: those that shape the prefab (Button, StartScreen) must be called inside the
 * setup callback, and those that look up live objects (Live, Stocked, OpenStartScreen) are called
 * after it.
 */
using System.Linq;
using Balancity.Host;
using DeltaDNA;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    /// <summary>
    /// Every test ends by asserting that Errors() is empty, so anything the base class collects as
    /// an error during the run fails the test.
    /// </summary>
    public class PowerupTests : EngineTest
    {
        private static ProgressionManager Progression => ProgressionManager.Instance;

        /// <summary>
        /// Tests write prices and power-up packs into this config after the level has started and
        /// before the purchase panels are opened.
        /// </summary>
        private static StoreConfig Store => Progression.GetGlobalConfig().GetStoreConfig();

        /// <summary>
        /// A power-up button under the HUD's power-up buttons, with its count label and the fill
        /// image the timed ones show their life on.
        /// </summary>
        private static T Button<T>(LevelScene scene, float life = 2.0f) where T : Powerup
        {
            // The child is named after the power-up type, so each type gets its own button and
            // Live<T> can find it by component type.
            GameObject go = LevelScene.Child(scene.HudPrefab.GetComponent<HudMenuManager>().m_powerupButtons, typeof(T).Name);
            GameObject label = LevelScene.Child(go, "Label");
            label.AddComponent<Text>();
            GameObject fill = LevelScene.Child(go, "Fill");
            fill.AddComponent<Image>();
            T powerup = go.AddComponent<T>();
            powerup.m_labelObject = label;
            // Life defaults to 2.0, the figure the slow-down test's remaining-life and expiry
            // timings are worked from.
            powerup.m_totalLife = life;
            // Only slow-down and heavy are given the fill image; move and rewind buttons get none.
            if (powerup is PwrpSlowdown slowdown) slowdown.m_fill = fill;
            if (powerup is PwrpHeavy heavy) heavy.m_fill = fill;
            return powerup;
        }

        /// <summary>
        /// Returns the first T under the running HUD's power-up buttons; it finds nothing unless
        /// Button&lt;T&gt; ran in the level's setup callback.
        /// </summary>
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
            // The count is added to the stored progression first, and UpdateValues is called
            // afterwards so the label the tests read shows the new count.
            Progression.AddPowerups(powerup.GetPowerupType(), count);
            powerup.UpdateValues();
            return powerup;
        }

        /// <summary>
        /// Reads the Text that Button&lt;T&gt; added to the label child; tests expect the count as
        /// a string, or "+" when none are left.
        /// </summary>
        private static string Label(Powerup powerup)
        {
            return powerup.m_labelObject.GetComponent<Text>().text;
        }

        private static int Count(Powerup.EPowerupType type)
        {
            return Progression.GetPowerupCount(type);
        }

        /// <summary>
        /// Makes the store panel prefab openable, so a purchase with too few credits shows
        /// "StoreMenuPanel(Clone)" as the current panel.
        /// </summary>
        private static void CoinStorePanel()
        {
            Store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
        }

        /// <summary>
        /// The start screen the HUD holds (inactive until opened), its panel, and the booster slot
        /// purchase panel. Each slot has its lock logos and an unlock button.
        /// </summary>
        private static void StartScreen(LevelScene scene)
        {
            HudMenuManager menu = scene.HudPrefab.GetComponent<HudMenuManager>();
            GameObject root = LevelScene.Child(scene.HudPrefab, "StartScreen");
            // Kept inactive here; OpenStartScreen activates it through the HUD.
            root.SetActive(false);
            // A single slot under "Selection" serves as the template; SelectionSlots later
            // collects every BoosterSlot under this slot's parent.
            GameObject slot = LevelScene.Child(LevelScene.Child(root, "Selection"), "Slot");
            GameObject slotLock = LevelScene.Child(slot, "SlotLock");
            GameObject boosterLock = LevelScene.Child(slot, "BoosterLock");
            GameObject unlock = LevelScene.Child(slot, "Unlock");
            unlock.AddComponent<Button>();
            BoosterSlot slotTemplate = slot.AddComponent<BoosterSlot>();
            // Private fields are filled by name through SceneData.Set, because they are not
            // assigned as public members.
            SceneData.Set(slotTemplate, "m_slotLockLogo", slotLock);
            SceneData.Set(slotTemplate, "m_boosterLockLogo", boosterLock);
            // The Unlock object is the only Button in the slot, so Locked() reads it as the first
            // Button found.
            SceneData.Set(slotTemplate, "m_unlockButton", unlock);
            GameObject icons = LevelScene.Child(root, "Icons");
            icons.AddComponent<CanvasGroup>();
            GameObject icon = LevelScene.Child(icons, "Icon");
            icon.AddComponent<Image>();
            icon.AddComponent<BoosterIcon>();

            StartScreen screen = root.AddComponent<StartScreen>();
            screen.m_boosterSlotTemplate = slot;
            screen.m_boosterIconTemplate = icon;
            screen.m_collectionGrid = LevelScene.Child(root, "Collection");
            // Three goal rows are built; the start-screen test starts two goals and expects the
            // third row to be inactive.
            screen.m_goals = new GameObject[3];
            screen.m_goalTexts = new Text[3];
            for (int i = 0; i < 3; i++)
            {
                screen.m_goals[i] = LevelScene.Child(root, "Goal" + i);
                screen.m_goalTexts[i] = screen.m_goals[i].AddComponent<Text>();
            }
            screen.m_myAnimator = root.AddComponent<Animator>();
            // Each clip lasts 0.5 s, so after the start screen is closed the test runs 0.6 s to
            // let the closing clip finish.
            screen.m_clipOpen = EngineDriver.CreateClip("Open", 0.5f);
            screen.m_clipCloseAll = EngineDriver.CreateClip("CloseAll", 0.5f);
            screen.m_clipOpenCollection = EngineDriver.CreateClip("OpenCollection", 0.5f);
            screen.m_clipCloseFromCollection = EngineDriver.CreateClip("CloseFromCollection", 0.5f);
            menu.m_startScreen = screen;
            menu.m_startScreenPanelPrefab = EngineDriver.CreatePrefab("StartScreenPanel");
            menu.m_startScreenPanelPrefab.AddComponent<StartScreenPanel>();
            menu.m_purchaseBoosterSlotPrefab = EngineDriver.CreatePrefab("PurchaseBoosterSlot");
            // The price Text is the only Text in this prefab, so the slot-purchase test reads it
            // with GetComponentInChildren.
            Text price = LevelScene.Child(menu.m_purchaseBoosterSlotPrefab, "Price").AddComponent<Text>();
            SceneData.Set(menu.m_purchaseBoosterSlotPrefab.AddComponent<PurchaseBoosterSlot>(), "m_priceText", price);
        }

        /// <summary>
        /// Opens the start screen as the level's start does and ends its opening animation.
        /// </summary>
        private static StartScreen OpenStartScreen()
        {
            StartScreen screen = LevelScene.Hud.m_startScreen;
            LevelScene.Hud.OpenStartScreen();
            // Two frames pass before the opening animation is ended by calling OnFinishAnimation
            // directly.
            EngineDriver.Frames(2);
            screen.OnFinishAnimation();
            return screen;
        }

        private static BoosterSlot[] SelectionSlots(StartScreen screen)
        {
            return screen.m_boosterSlotTemplate.transform.parent.GetComponentsInChildren<BoosterSlot>();
        }

        private static bool Locked(BoosterSlot slot)
        {
            // Inactive objects are included so that a hidden Unlock button is still found; the
            // result is that button's own active flag, true meaning the slot shows its unlock
            // button.
            return slot.gameObject.GetComponentsInChildren<Button>(true)[0].gameObject.activeSelf;
        }

        private static T Booster<T>(string id) where T : BoosterBase
        {
            T booster = EngineDriver.CreateAsset<T>();
            // The asset's name and its m_boosterId both come from id; the tests refer to boosters
            // by id.
            booster.name = "Booster_" + id;
            booster.m_boosterId = id;
            return booster;
        }

        /// <summary>
        /// What the event system sends while an icon is dragged and dropped on a slot.
        /// </summary>
        private static void Drag(BoosterIcon icon, BoosterSlot slot)
        {
            // The event data is null. The order is begin, drop, end, then one frame, so whatever
            // the icon does on release can settle before asserts.
            icon.OnBeginDrag(null);
            slot.OnDrop(null);
            icon.OnEndDrag(null);
            EngineDriver.Frame();
        }

        /// <summary>
        /// A terrace block prefab of another look.
        /// </summary>
        private static GameObject TerraceCostume()
        {
            GameObject prefab = EngineDriver.CreatePrefab("TerraceCostume");
            // Layer, "Block" tag, a 1x1 sprite, collider and rigidbody make the prefab a buildable
            // block, like the blocks LevelScene.Build places.
            prefab.layer = LevelScene.BlocksLayer;
            prefab.transform.tag = "Block";
            prefab.AddComponent<SpriteRenderer>().sprite = LevelScene.BlankSprite(1.0f, 1.0f);
            prefab.AddComponent<BoxCollider2D>();
            prefab.AddComponent<Rigidbody2D>();
            // The Terrace points back at its own prefab, and the test checks that built terraces
            // are named "TerraceCostume(Clone)".
            prefab.AddComponent<Terrace>().m_prefabReference = prefab;
            return prefab;
        }

        /// <summary>
        /// Slow-down with the default life of 2.0: tapping at 0.5 s leaves 1.5 s of life and all 3
        /// uses. Resuming runs 1.3 s, a total of 1.8 s, still slowed; another 0.3 s brings the
        /// total to 2.1 s, past 2.0, which ends it and spends one use.
        /// </summary>
        [Fact]
        public void SlowDownSlowsSceneTimeForItsLifeAndASecondTapStopsItKeepingTheCountAndTheLifeLeft()
        {
            LevelScene.Start(scene => Button<PwrpSlowdown>(scene));
            PwrpSlowdown slow = Stocked<PwrpSlowdown>(3);
            Assert.Equal("3", Label(slow));

            slow.OnClick();
            EngineDriver.RunSeconds(0.5f);
            // While active, the time scale is 0.05 and state saves are locked; the life still
            // drains by the seconds the driver runs.
            Assert.Equal(0.05f, Time.timeScale, 3);
            Assert.True(PwrpSlowdown.sUsingSlowDown);
            Assert.True(LevelScene.MainLoop.IsStateSaveLocked());
            slow.OnClick();
            Assert.Equal(1.0f, Time.timeScale);
            Assert.Equal(3, Count(Powerup.EPowerupType.SlowDown));
            // 2.0 total life minus the 0.5 s already used gives 1.5, compared to one decimal
            // place.
            Assert.Equal(1.5f, Progression.GetPowerupRemainingLife(Powerup.EPowerupType.SlowDown), 1);

            slow.OnClick();
            EngineDriver.RunSeconds(1.3f);
            Assert.Equal(0.05f, Time.timeScale, 3);
            EngineDriver.RunSeconds(0.3f);
            Assert.Equal(1.0f, Time.timeScale);
            Assert.False(LevelScene.MainLoop.IsStateSaveLocked());
            Assert.Equal(2, Count(Powerup.EPowerupType.SlowDown));
            Assert.Equal("2", Label(slow));
            // Only one use is counted, the one that ran its life out; the use cut short by a tap
            // adds nothing.
            Assert.Equal(1, LevelScene.MainLoop.PowerupsUsed);
            Assert.Contains(DeltaDNAStandIn.Events, e => e.Name == "game_usePowerup");
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Heavy with a 3.0 s life: 0.8 s used before the early tap leaves 2.2 s, so the 2.5 s run
        /// after the third tap passes its end and spends the single stocked use.
        /// </summary>
        [Fact]
        public void HeavyChainsThePlatformWithExtraMassAndATapEndsItEarlyKeepingTheCountUntilItsLifeRunsOut()
        {
            Rigidbody2D ledge = null;
            LevelScene level = LevelScene.Start(scene =>
            {
                PwrpHeavy prefab = Button<PwrpHeavy>(scene, 3.0f);
                prefab.m_chainsPrefab = EngineDriver.CreatePrefab("Chain");
                prefab.m_chainsPrefab.AddComponent<SpriteRenderer>();
                // A second platform is added at (20, -2); its mass is checked at the end to show
                // it was not left heavy.
                GameObject round = LevelScene.Child(scene.Level, "RoundPlatform");
                round.transform.position = new Vector3(20.0f, -2.0f, 0.0f);
                round.AddComponent<CircleCollider2D>().radius = 2.0f;
                ledge = round.AddComponent<Rigidbody2D>();
                round.AddComponent<Platform>();
            });
            PwrpHeavy heavy = Stocked<PwrpHeavy>(1);
            Rigidbody2D platform = level.Platform.GetComponent<Rigidbody2D>();
            // Counts sprite renderers on the platform and its children, which is where the four
            // chain copies appear; after heavy ends the count is back to 0.
            int Chains() => platform.GetComponentsInChildren<SpriteRenderer>().Length;

            heavy.OnClick();
            EngineDriver.RunSeconds(0.8f);
            // 20001 is the platform's normal mass of 1.0 plus 20000 while heavy is active, with
            // auto mass switched off.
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
            Assert.Equal(1.0f, ledge.mass);
            Assert.Equal(0, Count(Powerup.EPowerupType.Heavy));
            // With no uses left, the label shows "+" instead of a count.
            Assert.Equal("+", Label(heavy));
            Assert.False(LevelScene.MainLoop.IsStateSaveLocked());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Move: a touch away from the block picks nothing, and a tap then cancels without spending
        /// a use. Pressing on the block for 1.2 s makes it kinematic; it then follows the touch and
        /// becomes dynamic again on release.
        /// </summary>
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
                // The chopper speed is set very high.
                prefab.m_chopperSpeed = 100000.0f;
            });
            BaseBlock block = LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            Rigidbody2D body = block.GetComponent<Rigidbody2D>();
            PwrpMove move = Stocked<PwrpMove>(2);
            GameInput input = GameInput.Instance;

            move.OnClick();
            EngineDriver.RunSeconds(0.3f);
            // A touch at (-4, 4) is away from the block at (2, 0), so the body must stay
            // non-kinematic.
            LevelScene.Touch(new Vector2(-4.0f, 4.0f), 30);
            Assert.True(move.IsPowerupActive());
            Assert.False(body.isKinematic);
            move.OnClick();
            Assert.False(move.IsPowerupActive());
            Assert.Equal(2, Count(Powerup.EPowerupType.Move));

            move.OnClick();
            EngineDriver.RunSeconds(0.3f);
            // The grab point (2, 0.5) is 0.5 above the block's centre at (2, 0).
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(2.0f, 0.5f)));
            EngineDriver.RunSeconds(1.2f);
            Assert.True(body.isKinematic);
            input.TestInput(0, true, LevelScene.ToScreen(new Vector2(-2.0f, 3.0f)));
            EngineDriver.Frames(3);
            input.TestInput(0, false, LevelScene.ToScreen(new Vector2(-2.0f, 3.0f)));
            EngineDriver.Frames(2);

            Assert.Equal(-2.0f, block.transform.position.x, 2);
            // The touch ends at (-2, 3) and the block rests at (-2, 2.5), keeping the same 0.5
            // offset from the touch point that it had when grabbed.
            Assert.Equal(2.5f, block.transform.position.y, 2);
            Assert.False(body.isKinematic);
            Assert.False(move.IsPowerupActive());
            Assert.Equal(1, Count(Powerup.EPowerupType.Move));
            Assert.Equal("1", Label(move));
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Rewind: a tap right after the start finds no snapshot old enough, so nothing loads and
        /// no use is spent. After 11 s a snapshot that holds the power plant but not the office
        /// built later is old enough, and tapping reloads from it.
        /// </summary>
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
            // Waits up to 30 s for the reload to finish and the level to play again; the assert
            // fails if it does not.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));

            Assert.Equal(new[] { BlockType.PowerPlant }, LevelScene.Blocks().Select(b => b.GetBlockType()));
            Assert.Equal(1, Count(Powerup.EPowerupType.Rewind));
            Assert.Equal("1", Label(Live<PwrpRewind>()));
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Slow-down costs 100 credits for a pack of 3. With 60 extra credits the purchase opens
        /// the store and changes nothing; adding 60 more makes 120, the purchase leaves 20 and
        /// stocks 3.
        /// </summary>
        [Fact]
        public void APowerupTappedWithNoneLeftOpensItsPurchaseWhichRefusesTooFewCreditsAndThenBuysThePack()
        {
            LevelScene.Start(scene =>
            {
                HudMenuManager menu = scene.HudPrefab.GetComponent<HudMenuManager>();
                menu.m_purchasePowerupPanelPrefab = EngineDriver.CreatePrefab("PurchasePowerup");
                PurchasePowerup panel = menu.m_purchasePowerupPanelPrefab.AddComponent<PurchasePowerup>();
                // Each panel Text sits in a child named after its field, in this order, which is
                // the order the texts are read back in below.
                foreach (string field in new[] { "m_nameText", "m_descriptionText", "m_amountText", "m_priceText" })
                {
                    SceneData.Set(panel, field, LevelScene.Child(menu.m_purchasePowerupPanelPrefab, field).AddComponent<Text>());
                }
                SceneData.Set(panel, "m_iconImage", LevelScene.Child(menu.m_purchasePowerupPanelPrefab, "Icon").AddComponent<Image>());
                Button<PwrpSlowdown>(scene);
            });
            CoinStorePanel();
            // Heavy is listed first, so the panel showing "Slow down" and 100 shows it picked the
            // entry matching the tapped type, not the first one.
            Store.m_powerups = new[]
            {
                new StoreConfig.StorePowerup { m_type = Powerup.EPowerupType.Heavy, m_coinsValue = 50, m_amount = 1, m_nameKey = "pu_heavy" },
                new StoreConfig.StorePowerup { m_type = Powerup.EPowerupType.SlowDown, m_coinsValue = 100, m_amount = 3, m_nameKey = "pu_slow" },
            };
            LocalizationStandIn.Terms["pu_slow"] = "Slow down";
            int credits = Progression.GetCreditsCount();
            Progression.AddCredits(60);
            PwrpSlowdown slow = Live<PwrpSlowdown>();
            Assert.Equal("+", Label(slow));

            slow.OnClick();
            EngineDriver.Frame();
            PurchasePowerup purchase = Assert.IsType<PurchasePowerup>(LevelScene.Hud.CurrentPanel);
            Text[] texts = purchase.gameObject.GetComponentsInChildren<Text>();
            // The description text is expected to be empty.
            Assert.Equal(new[] { "Slow down", "", "3", "100" }, texts.Select(t => t.text));
            Assert.True(LevelScene.MainLoop.IsPaused());
            purchase.Purchase();
            EngineDriver.Frame();
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            Assert.Equal(credits + 60, Progression.GetCreditsCount());
            Assert.Equal(0, Count(Powerup.EPowerupType.SlowDown));

            LevelScene.Hud.CurrentPanel.ClosePanel();
            Progression.AddCredits(60);
            purchase.Purchase();
            EngineDriver.Frames(2);
            // credits + 60 + 60 - 100 = credits + 20.
            Assert.Equal(credits + 20, Progression.GetCreditsCount());
            Assert.Equal(3, Count(Powerup.EPowerupType.SlowDown));
            Assert.Equal("3", Label(slow));
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.False(LevelScene.MainLoop.IsPaused());
            Assert.Contains(DeltaDNAStandIn.Events, e => e.Name == "game_buyPowerup");
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Eleven boosters exist, but only costume and cleaner are unlocked, and cleaner starts
        /// selected. So slot 0 holds cleaner and the collection offers only costume. Dropping
        /// costume on slot 0 sends cleaner back to its collection slot, and cleaner is then dragged
        /// to slot 1.
        /// </summary>
        [Fact]
        public void TheStartScreenShowsTheGoalsTakesTheBoostersDraggedIntoItsSlotsAndStartsThemInPlay()
        {
            BoosterOverrideBlock costume = Booster<BoosterOverrideBlock>("costume");
            costume.m_blockType = BlockType.Terrace;
            costume.m_prefab = TerraceCostume();
            BoosterPolutionFactor cleaner = Booster<BoosterPolutionFactor>("cleaner");
            BoosterBase spare = Booster<BoosterBase>("spare");
            LevelScene.Start(scene =>
            {
                StartScreen(scene);
                // Three named boosters plus eight more give eleven in the vault.
                BoosterVault.Instance.m_boosts = new[] { costume, cleaner, spare }.Concat(Enumerable.Range(0, 8).Select(i => Booster<BoosterBase>("more" + i))).ToArray();
            });
            Progression.UnlockBooster("costume");
            Progression.UnlockBooster("cleaner");
            PlayerProfile.SelectedBoosters = "cleaner";
            LocalizationStandIn.Terms["goal_homes"] = "Build 3 homes";
            LocalizationStandIn.Terms["goal_height"] = "Reach 50 m";
            foreach (string key in new[] { "goal_homes", "goal_height" })
            {
                GoalManual goal = EngineDriver.CreateAsset<GoalManual>();
                goal.m_goalId = key;
                goal.m_localizationDescriptionKey = key;
                goal.m_keepAfterSession = false;
                GoalsManager.Instance.StartGoal(goal);
            }

            StartScreen screen = OpenStartScreen();
            Assert.Equal(new[] { "Build 3 homes", "Reach 50 m" }, screen.m_goalTexts.Take(2).Select(t => t.text));
            Assert.False(screen.m_goals[2].activeSelf);
            Assert.True(LevelScene.MainLoop.IsPaused());
            BoosterSlot[] slots = SelectionSlots(screen);
            // Four selection slots, the last locked.
            Assert.Equal(new[] { false, false, false, true }, slots.Select(Locked));
            BoosterIcon cleanerIcon = slots[0].Icon;
            Assert.Same(cleaner, cleanerIcon.BoosterBase);

            screen.OpenCollectionDialog();
            screen.OnFinishAnimation();
            BoosterIcon[] offered = screen.m_boosterIconTemplate.transform.parent.GetComponentsInChildren<BoosterIcon>().Where(i => i.Slot.Type == BoosterSlot.EType.Collection).ToArray();
            BoosterIcon costumeIcon = Assert.Single(offered);
            Assert.Same(costume, costumeIcon.BoosterBase);
            BoosterSlot costumeHome = costumeIcon.Slot;
            // Dropping on the collection slot of another booster, here the locked spare, leaves
            // the icon in its own home slot.
            Drag(costumeIcon, screen.FindCollectionSlotFor(spare));
            Assert.Same(costumeHome, costumeIcon.Slot);
            Drag(costumeIcon, slots[0]);
            Assert.Same(costumeIcon, slots[0].Icon);
            Assert.Same(screen.FindCollectionSlotFor(cleaner), cleanerIcon.Slot);
            Drag(cleanerIcon, slots[1]);

            screen.OnPressStart();
            // This drag comes after start was pressed; the saved selection "costume,cleaner" below
            // shows it did not reorder the slots.
            Drag(cleanerIcon, slots[0]); // while the screen closes
            EngineDriver.RunSeconds(0.6f);
            Assert.Equal(0.5f, cleanerIcon.transform.localScale.x, 3);
            screen.OnFinishAnimation();
            EngineDriver.Frames(2);
            Assert.Equal("costume,cleaner", PlayerProfile.SelectedBoosters);
            Assert.Null(LevelScene.Hud.CurrentPanel);
            Assert.False(LevelScene.MainLoop.IsPaused());
            Assert.Equal("TerraceCostume(Clone)", LevelScene.Build(BlockType.Terrace, new Vector2(-4.0f, 0.0f)).name);
            // The cleaner booster sets the pollution factor to 0.8, and the happiness factor near
            // the new power plant is checked against that.
            Assert.Equal(0.8f, LevelScene.MainLoop.CurrentPerks.PolutionFactor);
            LevelScene.Build(BlockType.PowerPlant, new Vector2(3.0f, 0.0f));
            Assert.Equal(0.84f, PolutionManager.CalculateHappinessFactorAt(Vector3.zero), 3);

            EngineDriver.RunSeconds(11.0f);
            // After an 11 s run a rewind snapshot is old enough. After the reload the perks and
            // the terrace costume must still apply.
            Assert.True(LevelScene.MainLoop.RestoreRewind());
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));
            Assert.Equal(0.8f, LevelScene.MainLoop.CurrentPerks.PolutionFactor);
            Assert.Equal("TerraceCostume(Clone)", LevelScene.Build(BlockType.Terrace, new Vector2(-2.0f, 0.0f)).name);
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Base cost 500 with 1800 extra credits: the first slot costs 500 and leaves 1300. The
        /// next slot is priced at 1500, which is more than 1300, so the purchase opens the store
        /// and leaves credits and slot count unchanged.
        /// </summary>
        [Fact]
        public void BuyingABoosterSlotSpendsItsPriceAddsAStartScreenSlotAndRaisesThePriceBeyondTheCreditsLeft()
        {
            LevelScene.Start(StartScreen);
            CoinStorePanel();
            Store.m_boosterBaseCost = 500;
            int credits = Progression.GetCreditsCount();
            Progression.AddCredits(1800);
            StartScreen screen = OpenStartScreen();

            LevelScene.Hud.ShowPurchaseBoosterSlotDialog();
            EngineDriver.Frame();
            PurchaseBoosterSlot purchase = Assert.IsType<PurchaseBoosterSlot>(LevelScene.Hud.CurrentPanel);
            Assert.Equal("500", purchase.gameObject.GetComponentInChildren<Text>().text);
            purchase.Purchase();
            EngineDriver.Frames(2);
            Assert.Equal(credits + 1300, Progression.GetCreditsCount());
            Assert.Equal(4, Progression.GetUnlockedBuildSlots());
            // Five selection slots now, four unlocked and the last locked.
            Assert.Equal(new[] { false, false, false, false, true }, SelectionSlots(screen).Select(Locked));

            LevelScene.Hud.ShowPurchaseBoosterSlotDialog();
            EngineDriver.Frame();
            purchase = Assert.IsType<PurchaseBoosterSlot>(LevelScene.Hud.CurrentPanel);
            Assert.Equal("1500", purchase.gameObject.GetComponentInChildren<Text>().text);
            purchase.Purchase();
            EngineDriver.Frame();
            Assert.Equal("StoreMenuPanel(Clone)", LevelScene.Hud.CurrentPanel.name);
            Assert.Equal(credits + 1300, Progression.GetCreditsCount());
            Assert.Equal(4, Progression.GetUnlockedBuildSlots());
            Assert.Empty(Errors());
        }
    }
}
