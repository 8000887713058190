/*
 * Drives the main menu on a scene built by MainMenuScene: the splash and update panels at boot,
 * the main panel's counters and badges, scenario purchases, mission and challenge buttons, the
 * booster selection grid, message boxes, connecting panels, the cheats export and the audio
 * settings. Each test sets config, localisation terms or service answers before BootToMainMenu. It
 * then calls panel methods directly and runs the loop for set times before asserting. Most tests
 * end by expecting Errors() to be empty, or to equal the exact errors their path logs.
 */
using System.IO;
using System.Linq;
using Balancity.Host;
using DeltaDNA;
using GooglePlayGames;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    public class MenuTests : MenuTest
    {
        /// <summary>
        /// The level file name is "Level" plus the uid, so M2 loads LevelM2.
        /// </summary>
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
            // No image decision point is registered, so the splash message request fails and the
            // splash is shown anyway.
            BootToMainMenu();

            // InRange with a lower bound of 0 checks that the first line was logged and comes no
            // later than the second, which fixes the order: request, then error, then splash.
            Assert.InRange(LogIndex("Requesting image message:splashMessage"), 0, LogIndex("RequestSplashMessage Error:Could not create image message"));
            Assert.InRange(LogIndex("RequestSplashMessage Error"), 0, LogIndex("SHOW THE SPLASH PANEL!"));
            Assert.True(scene.Splash.gameObject.activeSelf);

            // Reloading the menu scene skips the splash, so the rebuilt scene opens the main panel
            // and plays the intro.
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
            // With this decision point the image message is displayed before the splash is shown.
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

            // The tutorial is unfinished, so Play loads FreeBuild after passing through Empty, and
            // no menu manager is left.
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
            // With the tutorial level finished, Play tries the autosave. The file holds text that
            // is not a save, so loading fails with one error and the main panel opens with nothing
            // loading.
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

            // With the default config the update is mandatory: the panel opens with Continue
            // hidden, and pressing Continue leaves it the current panel.
            Assert.Same(scene.UpdatePanel, scene.Manager.CurrentPanel);
            Assert.False(scene.UpdatePanel.m_continue_button.activeSelf);
            scene.UpdatePanel.PressContinue();
            EngineDriver.Frames(2);
            Assert.Same(scene.UpdatePanel, scene.Manager.CurrentPanel);

            scene.UpdatePanel.OpenUpdate();
            // OpenUpdate opens the Google Play update address from the store config.
            Assert.Equal(Progression.GetGlobalConfig().GetStoreConfig().m_googlePlayUpdateUrl, EngineDriver.LastOpenedUrl);
            Assert.Empty(Errors());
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
            // With latest 111 and mandatory 100, the panel opens with Continue shown, and pressing
            // it moves on. With both at 100, the panel stays shut. Either way the splash ends up
            // current.
            BootToMainMenu(config);

            Assert.Equal(opens, scene.UpdatePanel.gameObject.activeSelf);
            if (opens)
            {
                Assert.True(scene.UpdatePanel.m_continue_button.activeSelf);
                scene.UpdatePanel.PressContinue();
                EngineDriver.Frames(2);
            }
            Assert.Same(scene.Splash, scene.Manager.CurrentPanel);
            Assert.Empty(Errors());
        }

        [Fact]
        public void MainMenuShowsMaxHeightChallengeCountAndNewBadges()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            // Three challenges with the first finished give "1/3". T02's showNew and CityA's
            // m_showNew turn on the two badges.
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

            // Recording _T02_NEW as finished marks T02 as seen, and unlocking CityA clears its
            // mark, so both badges hide after the reload.
            Progression.AddFinishedLevel("_T02_NEW");
            Progression.UnlockScenario("CityA");
            LoadScene(MainMenuManager.SceneName);
            Assert.Same(scene.Main, scene.Manager.CurrentPanel);
            Assert.False(scene.NewChallenges.activeSelf);
            Assert.False(scene.NewScenarios.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ScenariosListShowsLocksAndNewMarksBuysWithCreditsAndOpensTheStoreWhenShort()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            StoreConfig store = config.GetStoreConfig();
            // 1500 starting credits minus the CityA purchase leaves 400, so CityA cost 1100 here.
            // 400 is too few for CityB.
            store.m_startFreeCredits = 1500;
            // The store prefab gets a panel component, so the manager can open it when credits run
            // short.
            store.m_storeMenuPanelPrefab.AddComponent<BaseMenuPanel>();
            MainMenuScene scene = new MainMenuScene
            {
                ScenarioInfos = new[] { Scenario("CityA", true, true), Scenario("CityB", true, false), Scenario("CityC", false, true) },
            };
            BootToMainMenu(config);

            scene.Manager.OpenPanel(scene.Scenarios);
            ScenariosMenuPanel.ScenarioInfo[] infos = scene.ScenarioInfos;
            // Before any purchase every scenario shows its lock. The new icon shows only where the
            // scenario is both available and marked new, so unavailable CityC shows none.
            Assert.All(infos, info => Assert.True(info.m_lockedImage.activeSelf));
            Assert.Equal(new[] { true, false, false }, infos.Select(info => info.m_newIcon.activeSelf));

            // Selecting unavailable CityC records its mark as seen under _SN_CityC_NEW and loads
            // nothing.
            scene.Scenarios.SelectScenario(2);
            Assert.True(Progression.HasFinishedLevel("_SN_CityC_NEW"));
            Assert.False(Loading.Instance.GetIsLoading());

            scene.Scenarios.SelectScenario(0);
            Assert.Equal(400, Progression.GetCreditsCount());
            Assert.True(Progression.HasUnlockedScenario("CityA"));
            Assert.Contains(DeltaDNAStandIn.Events, e => e.Name == "game_buyScenario" && (string)e.Parameters["scenarioName"] == "CityA");

            // Too few credits: nothing is spent or unlocked, and the store panel opens instead.
            scene.Scenarios.SelectScenario(1);
            Assert.Equal(400, Progression.GetCreditsCount());
            Assert.False(Progression.HasUnlockedScenario("CityB"));
            Assert.Equal("StoreMenuPanel(Clone)", scene.Manager.CurrentPanel.name);

            // The CityA purchase started a load of that scene, which completes here.
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
            Assert.Equal("CityA", Loading.Instance.GetLastLoadedSceneName());
            Assert.Empty(Errors());
        }
    
        /// <summary>
        /// Lock, NotAvailable and Check start inactive, so Init has to switch on the ones it needs.
        /// </summary>
        private static MissionIcon Icon(Transform parent, MessageBoxPanel messageBox)
        {
            GameObject go = MainMenuScene.Child(parent, "MissionIcon");
            MissionIcon icon = go.AddComponent<MissionIcon>();
            icon.m_icon = go.AddComponent<Image>();
            icon.m_lock = MainMenuScene.Child(go.transform, "Lock", false);
            icon.m_notAvailable = MainMenuScene.Child(go.transform, "NotAvailable", false);
            icon.m_check = MainMenuScene.Child(go.transform, "Check", false);
            icon.m_messageBox = messageBox;
            return icon;
        }

        [Fact]
        public void MissionIconsLockAfterAnUnwonMissionAndOpenOnesLoadTheirScene()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            config.MissionsConfiguration.m_challenges = new[] { Challenge("M1"), Challenge("M2"), Challenge("M3") };
            LocalizationStandIn.Terms["selectChallenge_locked"] = "Win the mission before";
            LocalizationStandIn.Terms["selectChallenge_comming_soon"] = "Coming soon";
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu(config);
            Progression.AddFinishedLevel("M1");
            // The box is instantiated and then deactivated, so that pressing an icon opens it
            // through the manager.
            MessageBoxPanel messageBox = Object.Instantiate(scene.MessageBoxPrefab, scene.Manager.transform).GetComponent<MessageBoxPanel>();
            messageBox.gameObject.SetActive(false);

            // A null uid is appended after the last challenge, giving a fourth icon with no
            // challenge behind it.
            string[] slots = Progression.GetGlobalConfig().MissionsConfiguration.GetChallengesInfo().Select(c => c.m_levelUID).Append(null).ToArray();
            MissionIcon[] icons = slots.Select(uid => Icon(scene.Manager.transform, messageBox)).ToArray();
            for (int i = 0; i < slots.Length; i++) icons[i].Init(slots[i]);

            // Expected: M1 finished and checked; M2 open, since M1 is won; M3 locked, since M2 is
            // unwon; the null slot not available.
            Assert.Equal(new[] { true, false, false, false }, icons.Select(icon => icon.m_check.activeSelf));
            Assert.Equal(new[] { false, false, true, false }, icons.Select(icon => icon.m_lock.activeSelf));
            Assert.Equal(new[] { false, false, false, true }, icons.Select(icon => icon.m_notAvailable.activeSelf));

            // The locked and coming-soon presses reuse the same box with different terms, and
            // neither starts a load.
            icons[2].Press();
            Assert.Same(messageBox, scene.Manager.CurrentPanel);
            Assert.Equal("Win the mission before", MainMenuScene.MessageOf(messageBox));
            icons[3].Press();
            Assert.Equal("Coming soon", MainMenuScene.MessageOf(messageBox));
            Assert.False(Loading.Instance.GetIsLoading());

            icons[1].Press();
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
            Assert.Equal("LevelM2", Loading.Instance.GetLastLoadedSceneName());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Each image field is an inactive child named after the field. Both message boxes have one
        /// OK button, which matches the one-button prefab they use.
        /// </summary>
        private static ChallengeButton ChallengeTemplate(Transform parent, GameObject messageBoxPrefab)
        {
            GameObject template = MainMenuScene.Child(parent, "ChallengeButton", false);
            ChallengeButton button = template.AddComponent<ChallengeButton>();
            foreach (string field in new[] { "m_checkmarkIconImage", "m_rewardedAdImage", "m_lockedImage", "m_backgroundEnabledImage", "m_backgroundDisabledImage", "m_newIcon" })
            {
                SceneData.Set(button, field, MainMenuScene.Child(template.transform, field, false));
            }
            SceneData.Set(button, "m_challengeNameText", MainMenuScene.Label(template.transform, ""));
            SceneData.Set(button, "m_challengeIconImage", MainMenuScene.Child(template.transform, "Icon").AddComponent<Image>());
            SceneData.Set(button, "m_lockedMessageBox", MainMenuScene.Box(template, messageBoxPrefab, "challenge_locked", "generic_ok"));
            SceneData.Set(button, "m_unavailableMessageBox", MainMenuScene.Box(template, messageBoxPrefab, "challenge_unavailable", "generic_ok"));
            return button;
        }

        private static bool Shown(ChallengeButton button, string field)
        {
            // Reads a non-public instance field by name and casts it to a GameObject.
            return ((GameObject)typeof(ChallengeButton).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button)).activeSelf;
        }

        [Fact]
        public void ChallengeButtonsShowLocksAndNewMarksOpenTheirMessageBoxesAndLoadAnUnlockedChallenge()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            config.MissionsConfiguration.m_challenges = new[]
            {
                Challenge(ProgressionManager.OldFTUELevelUID), Challenge("T02", showNew: true), Challenge("T03", available: false), Challenge("T04"),
            };
            LocalizationStandIn.Terms["Challenges/T02"] = "Second city";
            LocalizationStandIn.Terms["challenge_locked"] = "Locked";
            LocalizationStandIn.Terms["challenge_unavailable"] = "Not yet";
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu(config);
            Progression.AddFinishedLevel(ProgressionManager.OldFTUELevelUID);

            // The template stays inactive; each button is a clone initialised with one challenge's
            // info.
            ChallengeButton template = ChallengeTemplate(scene.Manager.transform, scene.MessageBoxPrefab);
            ChallengeButton[] buttons = Progression.GetGlobalConfig().MissionsConfiguration.GetChallengesInfo().Select(info =>
            {
                ChallengeButton button = Object.Instantiate(template, scene.Manager.transform);
                button.Init(info);
                return button;
            }).ToArray();

            // The first Text under a button is the name label, because the image children created
            // before it carry no Text. It shows the Challenges/T02 term.
            Assert.Equal("Second city", buttons[1].GetComponentsInChildren<Text>()[0].text);
            // Only the finished first challenge is checked. T03 is unavailable, so it is locked
            // with the disabled background. T04 is locked because T02 before it is unfinished.
            // Only T02 shows the new mark.
            Assert.Equal(new[] { true, false, false, false }, buttons.Select(b => Shown(b, "m_checkmarkIconImage")));
            Assert.Equal(new[] { false, false, true, true }, buttons.Select(b => Shown(b, "m_lockedImage")));
            Assert.Equal(new[] { false, false, true, false }, buttons.Select(b => Shown(b, "m_backgroundDisabledImage")));
            Assert.Equal(new[] { false, true, false, false }, buttons.Select(b => Shown(b, "m_newIcon")));

            // A locked button opens its locked box and an unavailable one opens its own box.
            // Neither loads anything.
            buttons[3].Select();
            Assert.Equal("Locked", MainMenuScene.MessageOf(scene.Manager.CurrentPanel));
            buttons[2].Select();
            Assert.Equal("Not yet", MainMenuScene.MessageOf(scene.Manager.CurrentPanel));
            Assert.False(Loading.Instance.GetIsLoading());

            // Selecting T02 hides its new icon, records _T02_NEW and loads Challenges/T02.
            buttons[1].Select();
            Assert.False(Shown(buttons[1], "m_newIcon"));
            Assert.True(Progression.HasFinishedLevel("_T02_NEW"));
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
            Assert.Equal("Challenges/T02", Loading.Instance.GetLastLoadedSceneName());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Builds a booster panel whose catalogue grid sits inside a content object, with separate
        /// slot and exchange objects. The widget prefab has buttons, an image, a change label and
        /// four 0.1-second clips on its Animation; the panel fills its grids from this template.
        /// </summary>
        private static BoosterMenuPanel BoosterPanel(Transform parent)
        {
            BoosterMenuPanel panel = MainMenuScene.Panel<BoosterMenuPanel>(parent);
            panel.m_catalogueContent = MainMenuScene.Child(panel.transform, "Content");
            panel.m_catalogueGrid = MainMenuScene.Child(panel.m_catalogueContent.transform, "Grid").AddComponent<GridLayoutGroup>();
            panel.m_selectionGrid = MainMenuScene.Child(panel.transform, "Slots").AddComponent<GridLayoutGroup>();
            panel.m_instruction = MainMenuScene.Child(panel.transform, "Instruction", false);
            panel.m_exchange = MainMenuScene.Child(panel.transform, "Exchange");

            GameObject template = EngineDriver.CreatePrefab("BoosterWidget");
            GameObject buttons = MainMenuScene.Child(template.transform, "Buttons");
            GameObject image = MainMenuScene.Child(template.transform, "Image");
            Text changeText = MainMenuScene.Label(template.transform, "");
            BoosterButton widget = template.AddComponent<BoosterButton>();
            widget.m_changeText = changeText.gameObject;
            widget.m_panel = panel;
            widget.m_buttons = buttons;
            widget.m_boosterImage = image.AddComponent<Image>();
            widget.m_animation = template.AddComponent<Animation>();
            widget.m_popIn = EngineDriver.CreateClip("PopIn", 0.1f);
            widget.m_popOut = EngineDriver.CreateClip("PopOut", 0.1f);
            widget.m_fadeIn = EngineDriver.CreateClip("FadeIn", 0.1f);
            widget.m_fadeOut = EngineDriver.CreateClip("FadeOut", 0.1f);
            foreach (AnimationClip clip in new[] { widget.m_popIn, widget.m_popOut, widget.m_fadeIn, widget.m_fadeOut })
            {
                EngineDriver.AddClip(widget.m_animation, clip);
            }
            panel.m_selectionWidgetTemplate = template;
            return panel;
        }

        private static BoosterBase Booster(string id)
        {
            BoosterBase booster = EngineDriver.CreateAsset<BoosterBase>();
            booster.name = "Booster_" + id;
            booster.m_boosterId = id;
            return booster;
        }

        [Fact]
        public void BoosterMenuPutsACollectionBoosterInASlotAndReadsTheSavedSelectionBack()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            BoosterBase heavy = Booster("HeavyPlus");
            // The vault holds two boosters, with HeavyPlus first.
            BoosterVault.Instance.m_boosts = new[] { heavy, Booster("Heavy") };
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu(config);
            BoosterMenuPanel panel = BoosterPanel(scene.Manager.transform);
            scene.Manager.OpenPanel(panel);
            // 1.5 seconds lets the panel fill the 8 slots and the catalogue.
            EngineDriver.RunSeconds(1.5f);

            BoosterButton[] slots = panel.m_selectionGrid.GetComponentsInChildren<BoosterButton>();
            BoosterButton[] items = panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>();
            Assert.Equal(8, slots.Length);
            Assert.Equal(21, items.Length);
            Assert.Same(heavy, items[0].BoosterRef);
            // Tapping the last item must not leave a copy under the catalogue content that points
            // back at an item.
            items[20].OnTap();
            Assert.DoesNotContain(panel.m_catalogueContent.GetComponentsInChildren<BoosterButton>(), b => b.DummyParent != null);

            // Tapping an item makes a copy under the content whose DummyParent is that item.
            // Tapping change on the copy enters the selecting state.
            void Pick(BoosterButton item)
            {
                item.OnTap();
                panel.m_catalogueContent.GetComponentsInChildren<BoosterButton>().Single(b => b.DummyParent == item.gameObject).OnTapChange();
                Assert.Equal(BoosterMenuPanel.EState.selecting, panel.State);
            }
            Pick(items[0]);
            EngineDriver.RunSeconds(0.5f);
            // Cancelling returns to browsing, empties the exchange, saves nothing and restores all
            // 21 items.
            panel.CancelSelection();
            EngineDriver.RunSeconds(1.5f);
            Assert.Equal(BoosterMenuPanel.EState.browsing, panel.State);
            Assert.Empty(panel.m_exchange.GetComponentsInChildren<BoosterButton>(true));
            Assert.Equal("", PlayerProfile.SelectedBoosters);
            items = panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>();
            Assert.Equal(21, items.Length);

            Pick(items[0]);
            // Tapping slot 0 while selecting places HeavyPlus there and saves its id.
            slots[0].OnTap();
            EngineDriver.RunSeconds(1.0f);
            Assert.Equal(BoosterMenuPanel.EState.browsing, panel.State);
            Assert.Same(heavy, slots[0].BoosterRef);
            Assert.Equal("HeavyPlus", PlayerProfile.SelectedBoosters);

            panel.ClosePanel();
            EngineDriver.Frames(2);
            // On reopening, the saved selection is read back: slot 0 holds HeavyPlus and the
            // catalogue no longer lists it.
            scene.Manager.OpenPanel(panel);
            EngineDriver.RunSeconds(0.2f);
            BoosterButton held = panel.m_selectionGrid.GetComponentsInChildren<BoosterButton>()[0];
            Assert.Same(heavy, held.BoosterRef);
            Assert.DoesNotContain(heavy, panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>().Select(b => b.BoosterRef));
            held.OnTap(); // removed while the collection is still filling
            held.OnTapChange();
            EngineDriver.RunSeconds(1.5f);
            // Removing the held booster brings the catalogue back to 21 items.
            Assert.Equal(21, panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>().Length);
            // Each pick takes catalogue item 0. That is HeavyPlus first, then Heavy once HeavyPlus
            // is in slot 0, so the save lists the ids in slot order, separated by commas.
            Pick(panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>()[0]);
            panel.m_selectionGrid.GetComponentsInChildren<BoosterButton>()[0].OnTap();
            EngineDriver.RunSeconds(1.0f);
            Pick(panel.m_catalogueGrid.GetComponentsInChildren<BoosterButton>()[0]);
            panel.m_selectionGrid.GetComponentsInChildren<BoosterButton>()[1].OnTap();
            EngineDriver.RunSeconds(1.0f);
            Assert.Equal("HeavyPlus,Heavy", PlayerProfile.SelectedBoosters);
            Assert.Empty(Errors());
        }

        [Fact]
        public void MessageBoxOpensWithItsTextsAndTheBackKeyPressesItsCancelButton()
        {
            LocalizationStandIn.Terms["quit_question"] = "Quit?";
            LocalizationStandIn.Terms["generic_yes"] = "Yes";
            LocalizationStandIn.Terms["generic_no"] = "No";
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();
            BaseMenuPanel under = scene.Manager.CurrentPanel;
            GameObject twoButtons = MainMenuScene.MessageBoxPanelPrefab(2);
            // Two terms on a two-button prefab, so the cancel index is 1.
            MessageBox box = MainMenuScene.Box(scene.Manager.gameObject, twoButtons, "quit_question", "generic_yes", "generic_no");

            box.OpenMessageBox();
            MessageBoxPanel panel = box.Panel;
            int answered = -1;
            // The listener on the second button records the answer. The back key has to press that
            // button, since it is the cancel button.
            panel.GetComponentsInChildren<Button>()[1].onClick.AddListener(() =>
            {
                answered = 1;
                box.CloseMessageBox();
            });
            Assert.Same(panel, scene.Manager.CurrentPanel);
            Assert.Equal(new[] { "Yes", "No", "Quit?" }, panel.GetComponentsInChildren<Text>().Select(text => text.text));

            panel.OnBackButtonPressed();
            EngineDriver.Frames(2);
            Assert.Equal(1, answered);
            // After two frames the panel object is destroyed, so it compares equal to null, and
            // the manager is back on the panel beneath.
            Assert.True(panel == null);
            Assert.Same(under, scene.Manager.CurrentPanel);
            Assert.Empty(Errors());

            // One button term against the two-button prefab: the box logs one error and leaves the
            // message empty.
            MessageBox wrong = MainMenuScene.Box(scene.Manager.gameObject, twoButtons, "quit_question", "generic_ok");
            wrong.OpenMessageBox();
            Assert.Equal("", MainMenuScene.MessageOf(wrong.Panel));
            Assert.Equal(new[] { "[Error] MessageBox buttons count does not match prefab buttons count!" }, Errors());
        }

        [Fact]
        public void FacebookConnectingPanelFromTheSplashOpensTheErrorBoxWhenLoginIsCancelledAndCloses()
        {
            LocalizationStandIn.Terms["connect_error"] = "Could not connect";
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();

            // Connect opens the connecting panel. The login is cancelled here, so after 1.5
            // seconds the panel is gone and its error box shows the connect_error term.
            scene.Splash.Connect();
            FacebookConnectingPanel connecting = Assert.IsType<FacebookConnectingPanel>(scene.Manager.CurrentPanel);
            EngineDriver.RunSeconds(1.5f);

            Assert.True(connecting == null);
            Assert.Equal("Could not connect", MainMenuScene.MessageOf(scene.Manager.CurrentPanel));
            Assert.True(LogIndex("Cancelled Login pop up confirmation") >= 0);
            Assert.Empty(Errors());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GameServicesConnectingPanelSavesTheSignInAnswerAsAutoSignInAndCloses(bool refuse)
        {
            PlayGamesStandIn.RefuseSignIn = refuse;
            // The saved flag starts opposite to the answer, so the test can see it overwritten:
            // after a refusal 0 must be saved, after an acceptance 1.
            PlayerPrefs.SetInt("AutoSignInGameServices", refuse ? 1 : 0);
            MainMenuScene scene = new MainMenuScene();
            BootToMainMenu();
            BaseMenuPanel under = scene.Manager.CurrentPanel;

            scene.Manager.OpenPanelPrefab(MainMenuScene.ConnectingPanelPrefab<GameServicesConnectingPanel>(scene.MessageBoxPrefab));
            Assert.IsType<GameServicesConnectingPanel>(scene.Manager.CurrentPanel);
            EngineDriver.RunSeconds(1.5f);

            string prefs = File.ReadAllText(Path.Combine(m_dataPath, "PlayerPrefs.json"));
            // PlayerPrefs.json stores integers as "i:" followed by the number.
            Assert.Contains("\"AutoSignInGameServices\":\"i:" + (refuse ? 0 : 1) + "\"", prefs);
            // Only a refused sign-in opens an error box over the panel beneath and logs the login
            // failure.
            Assert.Equal(refuse, scene.Manager.CurrentPanel is MessageBoxPanel);
            Assert.Equal(refuse, scene.Manager.CurrentPanel != under);
            Assert.Equal(refuse, Errors().Contains("[Error] Failed to login to social platform"));
        }

        [Fact]
        public void CheatsPanelResetsGoalsAndExportsTheLiveData()
        {
            BootToMainMenu();
            Progression.AddAchievedGoal("goal_a");
            Progression.AddAchievedGoal("goal_b");
            CheatsMenuPanel cheats = new GameObject("Cheats").AddComponent<CheatsMenuPanel>();

            cheats.ResetGoals();
            Assert.Empty(Progression.Goals);

            cheats.TestLiveData();
            string[] lines = File.ReadAllLines(Path.Combine(m_dataPath, "dataexport.txt"));
            Assert.Contains(lines, line => line.StartsWith("global"));
            // At least one store line must have the value 1100 after its tab.
            Assert.Contains(lines, line => line.StartsWith("store") && line.EndsWith("\t1100"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void MusicAndSoundSettingsSetTheMixerAndAreReadBackAtTheNextStart()
        {
            BootToMainMenu();
            // Music off should set its mixer volume to -80 and sound on should set its volume to
            // 0. Both settings must also be read back at the next boot after Reset.
            AudioManager.Instance.MusicEnabled = false;
            AudioManager.Instance.SoundFxEnabled = true;
            AssertMixer(-80f, 0f);

            EngineDriver.Reset();
            BootToMainMenu();
            Assert.False(AudioManager.Instance.MusicEnabled);
            Assert.True(AudioManager.Instance.SoundFxEnabled);
            AssertMixer(-80f, 0f);
            Assert.Empty(Errors());
        }

        private static void AssertMixer(float music, float sound)
        {
            Assert.True(EngineDriver.GetMixerFloat(AudioManager.Instance.m_audioMixer, "MusicVolume", out float musicVolume));
            Assert.True(EngineDriver.GetMixerFloat(AudioManager.Instance.m_audioMixer, "SoundFxVolume", out float soundVolume));
            // The two volumes are compared as one tuple, with exact float equality.
            Assert.Equal((music, sound), (musicVolume, soundVolume));
        }
    }
}
