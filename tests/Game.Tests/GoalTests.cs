/*
 * Runs the goal system end to end in a playing level. Goal assets built in code either sit in the
 * goals vault, which starts them itself, or are unlocked by level steps. Each test then advances
 * frames and checks which goals GoalsManager is running, what the HUD goal panels read and how
 * many coins ProgressionManager holds. GoalSetup has to be called from the LevelScene.Start setup
 * hook, because it writes into the HUD prefab and the vault before the scene's objects wake. Every
 * test records its credit count once the level plays and asserts totals relative to it.
 */
using System;
using System.Linq;
using Balancity.Host;
using Balancity.LevelScript;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    /// <summary>
    /// Builds the goal assets and HUD goal panels a level's data would hold.
    /// </summary>
    public abstract class GoalTest : EngineTest
    {
        /// <summary>
        /// Sets both the asset name and m_goalId to id. Achieved looks goals up by m_goalId, so two
        /// goals sharing an id in one test could not be told apart. With the defaults a goal pays
        /// nothing and has priority 0.
        /// </summary>
        protected static T Goal<T>(string id, int rewardCoins = 0, int priority = 0) where T : GoalBase
        {
            T goal = EngineDriver.CreateAsset<T>();
            goal.name = id;
            goal.m_goalId = id;
            goal.m_rewardCoins = rewardCoins;
            goal.m_priority = priority;
            return goal;
        }

        /// <summary>
        /// The vault's goals and limit, and goal panels under the HUD's goals container; height
        /// steps pay no coins, so credits count only goal rewards.
        /// </summary>
        protected static void GoalSetup(LevelScene scene, int maxGoals, int panels, params GoalBase[] goals)
        {
            // The vault keeps goals in the order passed in. The first test passes them in an order
            // unrelated to their priorities, so which one starts first is decided by m_priority,
            // not by position.
            GoalsVault.Instance.m_goals = goals;
            // This is one of two caps on running goals; ProgressionManager.MaxGoals is the other,
            // and the first test has to raise that to 2 before a second vault goal can start.
            GoalsVault.Instance.m_maxGoals = maxGoals;
            // Overrides the 10 that LevelScene.CreateGlobalConfig sets, which is why expected
            // totals such as credits + 65 add up from goal rewards alone.
            ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().m_heightCreditsToWin = 0;
            // Tests find panels by these templates with their tokens filled in, e.g. [TARGET] = 15
            // gives "Reach 15 people".
            LocalizationStandIn.Terms["goal_buildblock_build_plural"] = "Build [COUNT] [BLOCKTYPE]";
            LocalizationStandIn.Terms["goal_reach_population"] = "Reach [TARGET] people";
            // The panels go into the HUD prefab rather than a live HUD, so they are present in the
            // HUD the level makes from that prefab; Panels() later reads them back from the live
            // HUD's container.
            GameObject container = scene.HudPrefab.GetComponent<HudMenuManager>().m_hudGoalsContainer.gameObject;
            // The panel count bounds how many goals can be shown together; the tests pass 2, 5, 3
            // and 1 to match how many goals they expect on screen at once.
            for (int i = 0; i < panels; i++)
            {
                GameObject go = LevelScene.Child(container, "GoalPanel" + i);
                // A RectTransform is needed because the second test reads each panel's
                // anchoredPosition.x to follow it sliding between -500 and 0.
                go.AddComponent<RectTransform>();
                HudGoalDescription panel = go.AddComponent<HudGoalDescription>();
                panel.m_descriptionText = LevelScene.Child(go, "Description").AddComponent<Text>();
                panel.m_progressText = LevelScene.Child(go, "Progress").AddComponent<Text>();
                panel.m_check = LevelScene.Child(go, "Check").AddComponent<Image>();
                panel.m_reward = LevelScene.Child(go, "Reward");
                panel.m_sucessSound = LevelScene.Child(go, "Sound");
                panel.m_completeBackground = LevelScene.Child(go, "Complete");
                panel.m_openButtonImage = LevelScene.Child(go, "Open").AddComponent<Image>();
                panel.m_getRewardVFXPrefab = EngineDriver.CreatePrefab("RewardVfx");
                panel.m_animation = go.AddComponent<Animation>();
                // Kept off so that the clips play only when the panel starts them.
                panel.m_animation.playAutomatically = false;
                // Each clip lasts 0.5 s and carries an event at 0.5 s naming a method, so the
                // panel hears when the check or reward animation has ended.
                panel.m_clipCompleteCheckpoint = EngineDriver.CreateClip("GoalCheck", 0.5f, (0.5f, "OnClipEndShowCheckpoint"));
                panel.m_clipShowReward = EngineDriver.CreateClip("GoalReward", 0.5f, (0.5f, "OnClipEndShowReward"));
                // A clip has to be added to the Animation component before that component can play
                // it.
                EngineDriver.AddClip(panel.m_animation, panel.m_clipCompleteCheckpoint);
                EngineDriver.AddClip(panel.m_animation, panel.m_clipShowReward);
                panel.m_rewardWaitTime = 1.0f;
            }
        }

        protected static HudGoalDescription[] Panels()
        {
            // Passing true includes inactive panels, so callers filter on activeSelf themselves,
            // as the tests do when counting shown panels.
            return LevelScene.Hud.m_hudGoalsContainer.GetComponentsInChildren<HudGoalDescription>(true);
        }

        /// <summary>
        /// The panel showing the description, or null.
        /// </summary>
        protected static HudGoalDescription Panel(string description)
        {
            // Only an active panel with exactly this text matches, so once a goal's panel is
            // hidden the lookup returns null.
            return Panels().FirstOrDefault(p => p.gameObject.activeSelf && p.m_descriptionText.text == description);
        }

        protected static int Credits => ProgressionManager.Instance.GetCreditsCount();

        protected static bool Achieved(GoalBase goal)
        {
            // Any result of zero or more counts as finished; the lookup goes by m_goalId, not by
            // the asset itself.
            return ProgressionManager.Instance.HasFinishedGoal(goal.m_goalId) >= 0;
        }

        /// <summary>
        /// A robbery at pos, cleared by a chopper attack trigger held over it.
        /// </summary>
        protected static void KillRobbery(Vector2 pos)
        {
            // Target and attack are both placed at pos, so their boxes overlap from the first
            // physics step.
            GameObject target = new GameObject("Target");
            target.transform.position = pos;
            target.AddComponent<BoxCollider2D>();
            target.AddComponent<Robbery>().m_hitTime = 0.2f;
            GameObject attack = new GameObject("ChopperAttack");
            attack.transform.position = pos;
            attack.AddComponent<BoxCollider2D>().isTrigger = true;
            // The Rigidbody2D lets 2D physics report the trigger overlap between the attack and
            // the target's box, which starts the robbery's 0.2 s hit.
            attack.AddComponent<Rigidbody2D>();
            attack.AddComponent<ChopperAttack>().m_type = ChopperTarget.Type.Robbery;
            // Unity's == treats a destroyed object as null, so this waits up to 1 s for the
            // robbery to be removed.
            Assert.True(EngineDriver.RunUntil(() => target == null, 1.0f));
            // Removing the attack keeps it from clearing a later robbery put at the same spot; the
            // autosave test calls this twice at (3, 6).
            UnityEngine.Object.Destroy(attack);
        }
    }

    public class GoalTests : GoalTest
    {
        [Fact]
        public void VaultGoalsStartByPriorityWithinBothGoalLimitsShowTheirProgressAndPayTheirCoinsOnce()
        {
            // Homes has priority 5 and people has priority 1, so homes starts first. Height
            // (priority 9) needs homes achieved, and manual has autostart off. The supported-city
            // setting on elsewhere keeps it out as well, so the opening assertions find only homes
            // running.
            GoalBuildBlock homes = Goal<GoalBuildBlock>("BuildHomes", 40, 5);
            homes.m_blockType = BlockType.Residential;
            homes.m_countMin = homes.m_countMax = 2;
            GoalReachPopulation people = Goal<GoalReachPopulation>("People", 25, 1);
            people.m_minTargetPopulation = people.m_maxTargetPopulation = 15;
            people.m_coolDown = 20.0f;
            // This booster is the people goal's reward; after that goal is achieved it is checked
            // for among the unlocked boosters.
            people.m_rewardBooster = EngineDriver.CreateAsset<BoosterPolutionFactor>();
            people.m_rewardBooster.m_boosterId = "CleanAir";
            GoalReachHeight height = Goal<GoalReachHeight>("Height", 0, 9);
            height.m_minTargetHeight = height.m_maxTargetHeight = 12;
            height.m_requiredGoals = new GoalBase[] { homes };
            GoalManual manual = Goal<GoalManual>("Manual", 10, 10);
            manual.m_autoStart = false;
            GoalKillChopperTarget elsewhere = Goal<GoalKillChopperTarget>("Elsewhere", 10, 10);
            elsewhere.m_supportedCities = "Mission";
            LevelScene.Start(scene =>
            {
                GoalSetup(scene, 2, 2, manual, elsewhere, height, people, homes);
                // Raises the first milestone's population cap from the 20 that LevelScene gives it
                // to 100.
                scene.Milestones.m_milestones[0].m_maxPopulation = 100;
            });
            GoalsManager goals = GoalsManager.Instance;
            // Baseline for the later totals of +65 and +90.
            int credits = Credits;

            // The vault allows two goals, yet only homes runs at first: MaxGoals holds people back
            // until it is raised below.
            Assert.True(goals.IsDoingGoal(homes));
            Assert.False(goals.IsDoingGoal(people) || goals.IsDoingGoal(height) || goals.IsDoingGoal(manual) || goals.IsDoingGoal(elsewhere));
            Assert.Equal("0/2", Panel("Build 2 block_Residential_0_p").m_progressText.text);
            // One frame after MaxGoals becomes 2, people takes the second slot and gets its own
            // panel.
            ProgressionManager.Instance.MaxGoals = 2;
            EngineDriver.Frame();
            Assert.True(goals.IsDoingGoal(people));
            Assert.NotNull(Panel("Reach 15 people"));

            LevelScene.PowerAndJobs();
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            // The first home moves the panel from 0/2 to 1/2.
            Assert.True(EngineDriver.RunUntil(() => Panel("Build 2 block_Residential_0_p").m_progressText.text == "1/2", 2.0f));
            LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            // The second home completes homes and brings the population to the 15 that people
            // needs, so both end together.
            Assert.True(EngineDriver.RunUntil(() => Achieved(homes) && Achieved(people), 3.0f));
            // Height's required goal is now achieved, yet height is not running at this moment; it
            // is only found running later, after the rewards have been counted.
            Assert.False(goals.IsDoingGoal(height));
            // 40 for homes plus 25 for people; the coins arrive over time, hence the 10 s wait.
            Assert.True(EngineDriver.RunUntil(() => Credits == credits + 65, 10.0f));
            // Lists the reward booster in the booster vault so that GetUnlockedBoosters can report
            // it; Single then requires exactly that one booster to be unlocked.
            ProgressionManager.Instance.GetGlobalConfig().BossterVaultInstance.m_boosts = new BoosterBase[] { people.m_rewardBooster };
            Assert.Same(people.m_rewardBooster, ProgressionManager.Instance.GetUnlockedBoosters().Single());
            Assert.True(EngineDriver.RunUntil(() => goals.IsDoingGoal(height), 5.0f));
            // With its reward paid, people no longer runs, and height holds a slot instead.
            Assert.False(goals.IsDoingGoal(people));

            // The third home goes above the first one at x = 0, adding height for the height goal.
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 1.5f));
            Assert.True(EngineDriver.RunUntil(() => Achieved(height), 10.0f));
            // The total settles at +90, 25 above the +65 seen earlier. The three seconds that
            // follow must leave it unchanged, which checks that no reward is credited a second
            // time.
            Assert.True(EngineDriver.RunUntil(() => Credits == credits + 90, 25.0f));
            EngineDriver.RunSeconds(3.0f);
            Assert.Equal(credits + 90, Credits);
            // An achieved goal is not restarted.
            Assert.False(goals.IsDoingGoal(homes));
            Assert.Empty(Errors());
        }

        [Fact]
        public void GoalsUnlockedByLevelStepsRunTogetherBeyondTheLimitAndEachEndsOnItsOwnCondition()
        {
            // Rewards of 10 + 20 + 15, plus 0 for the camera goal, make the +45 expected at the
            // end.
            GoalKillChopperTarget robberies = Goal<GoalKillChopperTarget>("Robberies", 10);
            robberies.m_type = ChopperTarget.Type.Robbery;
            robberies.m_countMin = robberies.m_countMax = 2;
            GoalReachHeightPeople city = Goal<GoalReachHeightPeople>("City", 20);
            city.m_minTargetHeight = city.m_maxTargetHeight = 10;
            city.m_minTargetPopulation = city.m_maxTargetPopulation = 20;
            GoalManual manual = Goal<GoalManual>("Manual", 15);
            GoalMoveCamera camera = Goal<GoalMoveCamera>("Camera");
            LevelScene.Start(scene =>
            {
                // With a vault limit of 0, none of these goals start from the vault; each runs
                // only because a level step unlocks it. Five panels leave room for all of them.
                GoalSetup(scene, 0, 5, robberies, city, manual, camera);
                GameObject start = LevelScene.Child(scene.Level, "Start");
                start.AddComponent<WaitStep>().m_waitSeconds = 0.0f;
                start.AddComponent<UnlockGoal>().m_goalToUnlock = robberies;
                start.AddComponent<UnlockGoal>().m_goalToUnlock = manual;
                UnlockGoal again = start.AddComponent<UnlockGoal>();
                // Manual is unlocked a second time with m_checkUnique set; the count of four shown
                // panels below checks that it does not appear twice.
                again.m_goalToUnlock = manual;
                again.m_checkUnique = true;
                // An UnlockGoal with no goal assigned; the empty error log at the end shows the
                // level carries on without complaint.
                start.AddComponent<UnlockGoal>();
                UnlockGoal late = start.AddComponent<UnlockGoal>();
                late.m_goalToUnlock = city;
                // City is unlocked 0.5 s after the others, still inside the 1 s wait below.
                late.m_delay = 0.5f;
                GameObject look = LevelScene.Child(scene.Level, "Look");
                look.AddComponent<WaitCameraStep>();
                look.AddComponent<UnlockGoal>().m_goalToUnlock = camera;
                // This step comes after Look, and manual stays running until the camera has been
                // moved, after which both end achieved.
                LevelScene.Child(scene.Level, "Finish").AddComponent<FinishManualGoal>().m_goalToFinish = manual;
            });
            GoalsManager goals = GoalsManager.Instance;
            int credits = Credits;

            Assert.True(EngineDriver.RunUntil(() => goals.IsDoingGoal(camera), 1.0f));
            Assert.True(goals.IsDoingGoal(robberies) && goals.IsDoingGoal(manual) && goals.IsDoingGoal(city));
            // Robberies, manual, city and camera make four panels, with manual shown only once.
            Assert.Equal(4, Panels().Count(p => p.gameObject.activeSelf));
            Assert.Equal("0/2", Panel("Extinguish 2 Fires").m_progressText.text);
            HudGoalDescription[] shown = Panels().Where(p => p.gameObject.activeSelf).ToArray();
            // Distinct collapses the panels' x positions, so a one-element result means every
            // shown panel sits at the same x.
            float[] PanelsX() => shown.Select(p => p.GetComponent<RectTransform>().anchoredPosition.x).Distinct().ToArray();
            // After 6 s all shown panels rest at x = -500. Each tap on one panel's open button
            // moves all of them, to 0 and then back to -500, within 1.2 s.
            EngineDriver.RunSeconds(6.0f);
            Assert.Equal(new[] { -500.0f }, PanelsX());
            shown[0].OnTapOpenButton();
            EngineDriver.RunSeconds(1.2f);
            Assert.Equal(new[] { 0.0f }, PanelsX());
            shown[0].OnTapOpenButton();
            EngineDriver.RunSeconds(1.2f);
            Assert.Equal(new[] { -500.0f }, PanelsX());

            // Two robberies at different spots take the goal from 0/2 to 1/2 to achieved.
            KillRobbery(new Vector2(3.0f, 6.0f));
            Assert.True(EngineDriver.RunUntil(() => Panel("Extinguish 2 Fires").m_progressText.text == "1/2", 1.0f));
            KillRobbery(new Vector2(-3.0f, 6.0f));
            Assert.True(EngineDriver.RunUntil(() => Achieved(robberies), 1.0f));
            shown[0].OnTapOpenButton(); // while the achieved panel slides open
            LevelScene.PowerAndJobs();
            // One home is not enough for city's height of 10 and population of 20, so it keeps
            // running; the second home ends it.
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            EngineDriver.RunSeconds(1.5f);
            Assert.True(goals.IsDoingGoal(city));
            Assert.False(goals.IsDoingGoal(robberies));
            LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => !goals.IsDoingGoal(city), 2.0f));

            Assert.True(goals.IsDoingGoal(camera) && goals.IsDoingGoal(manual));
            // Moving the camera achieves the camera goal, and within the same wait manual ends as
            // well.
            CameraController.Instance.LookAt(new Vector2(3.0f, 5.0f));
            Assert.True(EngineDriver.RunUntil(() => Achieved(camera) && Achieved(manual), 3.0f));
            Assert.True(EngineDriver.RunUntil(() => Credits == credits + 45, 10.0f));
            // Three more seconds without change show that no reward is paid twice.
            EngineDriver.RunSeconds(3.0f);
            Assert.Equal(credits + 45, Credits);
            Assert.All(new GoalBase[] { robberies, city, manual, camera }, g => Assert.True(Achieved(g)));
            // Once every goal has ended, no panel stays shown.
            Assert.DoesNotContain(Panels(), p => p.gameObject.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void AnAutosaveKeepsTheRunningGoalsAndTheirCountsForItsResumeWhichSkipsTheStepsBeforeTheCheckpoint()
        {
            GoalBuildBlock homes = Goal<GoalBuildBlock>("BuildHomes", 40);
            homes.m_blockType = BlockType.Residential;
            homes.m_countMin = homes.m_countMax = 2;
            GoalKillChopperTarget robberies = Goal<GoalKillChopperTarget>("Robberies", 10);
            robberies.m_type = ChopperTarget.Type.Robbery;
            robberies.m_countMin = robberies.m_countMax = 2;
            GoalMoveCamera camera = Goal<GoalMoveCamera>("Camera");
            LevelScene.Start(scene =>
            {
                // All three goals come from the Start step, not from the vault, whose limit is 0.
                GoalSetup(scene, 0, 3, homes, robberies, camera);
                GameObject start = LevelScene.Child(scene.Level, "Start");
                start.AddComponent<WaitStep>().m_waitSeconds = 0.0f;
                foreach (GoalBase goal in new GoalBase[] { homes, robberies, camera })
                {
                    start.AddComponent<UnlockGoal>().m_goalToUnlock = goal;
                }
                // The checkpoint follows Start, and the resume begins from it, so Start is not run
                // again.
                LevelScene.Child(scene.Level, "Checkpoint").AddComponent<CheckpointStep>();
                // A target height of 1000 is never reached, so the script stays on this step while
                // the test saves.
                LevelScene.Child(scene.Level, "High").AddComponent<WaitHeightStep>().m_height = 1000;
            });
            GoalsManager goals = GoalsManager.Instance;
            LevelScene.PowerAndJobs();
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            KillRobbery(new Vector2(3.0f, 6.0f));
            // Reaching High means the checkpoint has already run, so the save below is taken after
            // it.
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Run step High") >= 0, 1.0f));
            Assert.Equal("1/2", Panel("Build 2 block_Residential_0_p").m_progressText.text);
            ProgressionManager.Instance.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            // The save holds each running goal with its count: one home and one robbery, 1/2 each.
            LevelScene.MainLoop.AutoSave();

            Loading.Instance.LoadScene("MainMenu");
            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 10.0f));
            // On an inactive object, the added SplashPanel's Awake and OnEnable do not run; only
            // Play is called, and the test then waits for the saved level to play.
            GameObject menu = new GameObject("SplashPanel");
            menu.SetActive(false);
            menu.AddComponent<SplashPanel>().Play();
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 10.0f));

            Assert.True(goals.IsDoingGoal(homes) && goals.IsDoingGoal(robberies));
            Assert.False(goals.IsDoingGoal(camera));
            Assert.Equal(2, Panels().Count(p => p.gameObject.activeSelf));
            Assert.Equal("1/2", Panel("Extinguish 2 Fires").m_progressText.text);
            Assert.Equal("1/2", Panel("Build 2 block_Residential_0_p").m_progressText.text);
            // Start ran once, before the save. Checkpoint ran twice: once before the save and once
            // on resume.
            Assert.Equal(1, EngineDriver.Log.Count(l => l.Contains("Run step Start")));
            Assert.Equal(2, EngineDriver.Log.Count(l => l.Contains("Run step Checkpoint")));
            LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            // This is the same spot as before the save; the earlier attack was destroyed, so only
            // this one counts.
            KillRobbery(new Vector2(3.0f, 6.0f));
            // Each goal reaches 2/2 from its restored 1/2.
            Assert.True(EngineDriver.RunUntil(() => Achieved(homes) && Achieved(robberies), 2.0f));
            Assert.Empty(Errors());
        }

        [Fact]
        public void TappingTheRewardBalloonOfAnAchievedGoalCreditsItsCoinsOnceAndEndsTheWaitForThePrize()
        {
            // The balloon prefab and the tap-actor mask share this layer, so touches are tested
            // against the balloon.
            const int TapLayer = 9;
            GoalManual manual = Goal<GoalManual>("Manual", 30);
            manual.m_tapActorPrefab = EngineDriver.CreatePrefab("RewardBalloon");
            manual.m_tapActorPrefab.layer = TapLayer;
            manual.m_tapActorPrefab.AddComponent<BoxCollider2D>();
            TARewardBalloon balloonPrefab = manual.m_tapActorPrefab.AddComponent<TARewardBalloon>();
            balloonPrefab.m_animationController = manual.m_tapActorPrefab.AddComponent<Animation>();
            balloonPrefab.m_animationController.playAutomatically = false;
            // The pop clip raises OnFinishAnimation at its 0.5 s end.
            balloonPrefab.m_onTapAnimation = EngineDriver.CreateClip("BalloonPop", 0.5f, (0.5f, "OnFinishAnimation"));
            EngineDriver.AddClip(balloonPrefab.m_animationController, balloonPrefab.m_onTapAnimation);
            LocalizationStandIn.Terms["Advisor/TapBalloon"] = "Tap the balloon";
            LevelScene.Start(scene =>
            {
                GoalSetup(scene, 0, 1, manual);
                // 1 << 9 = 512, a mask holding only the balloon's layer.
                ProgressionManager.Instance.GetGlobalConfig().m_tapActorsMask = new LayerMask { value = 1 << TapLayer };
                GameObject start = LevelScene.Child(scene.Level, "Start");
                // The Start step unlocks manual and finishes it in the same step, so it is
                // achieved and has no shown panel by the time the balloon exists.
                start.AddComponent<UnlockGoal>().m_goalToUnlock = manual;
                start.AddComponent<FinishManualGoal>().m_goalToFinish = manual;
                WaitGoalPrize prize = LevelScene.Child(scene.Level, "Prize").AddComponent<WaitGoalPrize>();
                // These fields ask the prize wait to show the advisor with the TapBalloon term 1 s
                // in and hide it at 10 s.
                SceneData.Set(prize, "m_useAdvisor", true);
                SceneData.Set(prize, "m_advisorText", "TapBalloon");
                SceneData.Set(prize, "m_timeToShowAdvisor", 1.0f);
                SceneData.Set(prize, "m_timeToHideAdvisor", 10.0f);
                LevelScene.Child(scene.Level, "After").AddComponent<WaitStep>().m_waitSeconds = 0.0f;
            });
            Advisor advisor = Advisor.Instance;
            int credits = Credits;

            // FindObjectsOfTypeAll also returns the prefab, whose TARewardBalloon is named
            // "RewardBalloon"; matching the "(Clone)" name keeps only the spawned copy.
            TARewardBalloon Balloon() => Resources.FindObjectsOfTypeAll<TARewardBalloon>().SingleOrDefault(b => b.name == "RewardBalloon(Clone)");
            Assert.True(EngineDriver.RunUntil(() => Balloon() != null, 1.0f));
            TARewardBalloon balloon = Balloon();
            Assert.True(Achieved(manual));
            Assert.DoesNotContain(Panels(), p => p.gameObject.activeSelf);
            // A touch away from the balloon pays nothing, leaves the balloon and does not end the
            // prize wait, while the advisor text still appears.
            LevelScene.Touch(new Vector2(4.0f, 2.0f));
            Assert.True(EngineDriver.RunUntil(() => advisor.m_advisorTextNoImage.text == "Tap the balloon", 4.0f));
            Assert.Equal(credits, Credits);
            Assert.True(balloon != null);
            Assert.True(LogIndex("Run step After") < 0);

            // Two taps on the balloon, yet the total rises by 30 only once.
            LevelScene.Touch(balloon.transform.position);
            LevelScene.Touch(balloon.transform.position);
            Assert.True(EngineDriver.RunUntil(() => Credits == credits + 30, 5.0f));
            // The balloon is destroyed once its pop has played.
            Assert.True(balloon == null);
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Run step After") >= 0, 2.0f));
            // The advisor hides within a second of the wait ending, well before its 10 s hide
            // time.
            Assert.True(EngineDriver.RunUntil(() => !advisor.m_advisorPanel.activeSelf, 1.0f));
            EngineDriver.RunSeconds(2.0f);
            Assert.Equal(credits + 30, Credits);
            Assert.Empty(Errors());
        }
    }
}
