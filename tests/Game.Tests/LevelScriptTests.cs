/*
 * Runs level-script steps inside a live level and checks what each one changes. Each test creates
 * its steps in the setup callback it passes to LevelScene.Start. It then advances simulated time
 * with EngineDriver and reads the log, the HUD, the managers and the scene objects. A step counts
 * as started once its "Run step" log line appears, so seeing the next step's line shows the
 * previous step has finished. Each test ends by checking that Errors() is empty.
 */
using System;
using System.Linq;
using System.Reflection;
using Balancity.Host;
using Balancity.LevelScript;
using I2.Loc;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

namespace Balancity.Tests
{
    public class LevelScriptTests : GoalTest
    {
        /// <summary>
        /// Each step gets its own child GameObject under scene.Level, so turning that object off
        /// (as "Skipped" does) turns off just that step.
        /// </summary>
        private static T Step<T>(LevelScene scene, string name) where T : BaseStep
        {
            return LevelScene.Child(scene.Level, name).AddComponent<T>();
        }

        /// <summary>
        /// LogIndex is non-negative once the text is in the log. The trailing space makes the name
        /// match whole, so "Fire" would not match a "Fires" line.
        /// </summary>
        private static bool Ran(string step)
        {
            return LogIndex("Run step " + step + " ") >= 0;
        }

        private static bool Finished => LogIndex("Finished Level Script!") >= 0;

        [Fact]
        public void StepsThatActRunInOrderEachFinishingOnceItsChangeIsMadeAndInactiveStepsAreLeftOut()
        {
            // These are captured by the setup lambda and checked after the script has run.
            GameObject shown = null, hidden = null, dancer = null;
            LevelScene.Start(scene =>
            {
                // The HUD's scroll helper needs an object for HudItemsStep to show, and the test
                // checks it after the run.
                scene.HudPrefab.GetComponent<HudMenuManager>().m_scrollHelper = LevelScene.Child(scene.HudPrefab, "ScrollHelper");
                shown = LevelScene.Child(scene.Level, "Shown");
                // It starts inactive so the activation step has a visible effect.
                shown.SetActive(false);
                hidden = LevelScene.Child(scene.Level, "Hidden");
                ActorsActivationStep actors = Step<ActorsActivationStep>(scene, "Actors");
                // The null entry sits among real actors, and the final Errors() check expects it
                // to cause no error.
                actors.m_actorsToActivate = new[] { shown, null };
                actors.m_actorsToDeactivate = new[] { hidden };
                CameraLookAtStep look = Step<CameraLookAtStep>(scene, "Look");
                // SceneData.Set writes a field by name, which covers the fields the test doesn't
                // assign directly.
                SceneData.Set(look, "m_cameraTargetPos", new Vector2(3.0f, 6.0f));
                SceneData.Set(look, "m_cameraTargetZoom", 5.0f);
                LevelConfigStep config = Step<LevelConfigStep>(scene, "Config");
                config.m_powerupButtons = LevelConfigStep.ConfigAction.Disable;
                config.m_upsideDownGravity = LevelConfigStep.ConfigAction.Enable;
                config.m_fires = LevelConfigStep.ConfigAction.Disable;
                SceneData.Set(Step<GivePowerupsStep>(scene, "Give"), "m_type", Powerup.EPowerupType.Heavy);
                Step<HudItemsStep>(scene, "Hud").m_scrollHelper = true;
                SceneData.Set(Step<MarkLevelAsFinishedStep>(scene, "Mark"), "m_scenarioUID", "Mission1");
                Step<RaiseHeightStep>(scene, "Raise");
                ToolButtonsStep tools = Step<ToolButtonsStep>(scene, "Tools");
                SceneData.Set(tools, "m_toolButtonsAction", 1);
                SceneData.Set(tools, "m_toolButtons", new[] { BlockType.Tree });
                SceneData.Set(tools, "m_enableDestroyButton", true);
                FTUEStep ftue = Step<FTUEStep>(scene, "Ftue");
                SceneData.Set(ftue, "m_finishFTUE", true);
                SceneData.Set(ftue, "m_analyticsKey", "Intro");
                dancer = LevelScene.Child(scene.Level, "Dancer");
                Animation dance = dancer.AddComponent<Animation>();
                // With autoplay off, the clip plays only when the Play step starts it.
                dance.playAutomatically = false;
                PlayAnimationStep play = Step<PlayAnimationStep>(scene, "Play");
                play.m_actorToPlay = dancer;
                play.m_animationToPlay = EngineDriver.CreateClip("Dance", 1.0f);
                // Because the step waits for its 1-second clip, Last cannot start until the clip
                // ends.
                play.m_waitForFinish = true;
                EngineDriver.AddClip(dance, play.m_animationToPlay);
                // Only the object is deactivated, so the step stays in the hierarchy, yet the test
                // expects it never to run.
                Step<WaitStep>(scene, "Skipped").gameObject.SetActive(false);
                Step<WaitStep>(scene, "Last").m_waitSeconds = 0.0f;
            });

            // Play starts within a second, because every earlier step completes without waiting on
            // the player.
            Assert.True(EngineDriver.RunUntil(() => Ran("Play"), 1.0f));
            // At 0.8 s the 1-second clip is still playing, so Last must not have started yet.
            EngineDriver.RunSeconds(0.8f);
            Assert.False(Ran("Last"));
            Assert.True(EngineDriver.RunUntil(() => Finished, 1.0f));
            string[] order = { "Actors", "Look", "Config", "Give", "Hud", "Mark", "Raise", "Tools", "Ftue", "Play", "Last" };
            // Sorting the names by where their "Run step" line appears in the log gives the order
            // they actually ran. It equals the declared list only if they ran in exactly that
            // sequence.
            Assert.Equal(order, order.OrderBy(step => LogIndex("Run step " + step + " ")));
            Assert.False(Ran("Skipped"));

            Assert.True(shown.activeSelf);
            Assert.False(hidden.activeSelf);
            // These are loose bounds toward the target (3, 6) and zoom 5, so the check holds
            // whether or not the camera has fully arrived.
            Assert.True(Camera.main.transform.position.x > 0.0f && Camera.main.orthographicSize < 7.0f);
            Assert.False(LevelScene.Hud.m_powerupButtons.activeSelf);
            // A positive y means upward gravity, which is the Enable set on m_upsideDownGravity.
            Assert.Equal(new Vector2(0.0f, 10.0f), Physics2D.gravity);
            Assert.False(LevelConfig.Instance.m_firesEnabled);
            Assert.Equal(1, ProgressionManager.Instance.GetPowerupCount(Powerup.EPowerupType.Heavy));
            Assert.True(LevelScene.Hud.m_scrollHelper.activeSelf);
            Assert.True(ProgressionManager.Instance.HasFinishedLevel("Mission1"));
            Assert.Equal(1, LevelScene.MainLoop.CurrentMilestone);
            // Only Tree is listed for the tools step, so Residential ends up disabled while Tree
            // and the destroy button stay enabled.
            Assert.False(LevelScene.Button(BlockType.Residential).Enabled);
            Assert.True(LevelScene.Button(BlockType.Tree).Enabled && LevelScene.DestroyButton.Enabled);
            // Finishing the FTUE also marks a level named from "FTUE_" plus the analytics key as
            // finished.
            Assert.True(ProgressionManager.Instance.HasCompletedFTUE() && ProgressionManager.Instance.HasFinishedLevel("FTUE_Intro"));
            Assert.Contains(AnalyticsStandIn.Events, e => e.Name == "game.ftueProgress" && (string)e.Data["ftueKey"] == "Intro");
            Assert.Empty(Errors());
        }

        [Fact]
        public void AdvisorAndViewStepsWaitForThePlayerToDismissEachTextAndBringTheSpotIntoView()
        {
            // The terms are keyed "Advisor/" plus each text given to the step, and the test
            // expects the translated strings to be shown.
            LocalizationStandIn.Terms["Advisor/Hello"] = "Hello mayor";
            LocalizationStandIn.Terms["Advisor/Build"] = "Build a home";
            LevelScene.Start(scene =>
            {
                AdvisorStep advisorStep = Step<AdvisorStep>(scene, "Advisor");
                SceneData.Set(advisorStep, "m_advisorTexts", new[] { "Hello", "Build" });
                SceneData.Set(advisorStep, "m_waitMode", Advisor.WaitMode.WaitForTap);
                Step<OnVisibleStep>(scene, "Visible").transform.position = new Vector3(12.0f, 5.0f, 0.0f);
            });
            Advisor advisor = Advisor.Instance;

            // Text appears letter by letter, so the first visible state is "H".
            Assert.True(EngineDriver.RunUntil(() => advisor.m_advisorTextNoImage.text == "H", 1.0f));
            // A tap during typing makes the whole text appear by the next frame.
            advisor.OnAdvisorTap();
            EngineDriver.Frame();
            Assert.Equal("Hello mayor", advisor.m_advisorTextNoImage.text);
            // In WaitForTap mode the text stays for 2 seconds without any tap.
            EngineDriver.RunSeconds(2.0f);
            Assert.Equal("Hello mayor", advisor.m_advisorTextNoImage.text);
            advisor.OnAdvisorTap();
            Assert.True(EngineDriver.RunUntil(() => advisor.m_advisorTextNoImage.text == "Build a home", 2.0f));
            // The next step doesn't start while the advisor still has a text up.
            Assert.False(Ran("Visible"));
            advisor.OnAdvisorTap();
            Assert.True(EngineDriver.RunUntil(() => Ran("Visible") && !advisor.m_advisorPanel.activeSelf, 1.0f));

            // After a second the step is still waiting, because (12, 5) is not yet in view.
            EngineDriver.RunSeconds(1.0f);
            Assert.False(Finished);
            CameraController.Instance.LookAt(new Vector2(12.0f, 5.0f));
            Assert.True(EngineDriver.RunUntil(() => Finished, 3.0f));
            Assert.Empty(Errors());
        }

        [Fact]
        public void CityStepsWaitForTheirBlocksJobsHeightAndPopulationCountingOnlyBlocksBuiltSinceTheyStarted()
        {
            // The 20 passed here matches the 20 credits checked at the end.
            GoalManualCounter counter = Goal<GoalManualCounter>("HomesCounter", 20);
            // "[COUNT]" is replaced by m_blocksCount, which gives the panel title "Build 2 homes"
            // that Panel looks up.
            LocalizationStandIn.Terms["goal_homes"] = "Build [COUNT] homes";
            LevelScene.Start(scene =>
            {
                GoalSetup(scene, 0, 1, counter);
                scene.Milestones.m_milestones[0].m_maxPopulation = 100;
                WaitBlockStep homes = Step<WaitBlockStep>(scene, "Homes");
                homes.m_waitForBlockType = BlockType.Residential;
                homes.m_blocksCount = 2;
                homes.m_goal = counter;
                homes.m_overrideDescriptionString = "goal_homes";
                Step<WaitGoalPrize>(scene, "Prize");
                WaitBlockArrayStep park = Step<WaitBlockArrayStep>(scene, "Park");
                park.m_waitForBlockType = new[] { BlockType.Tree, BlockType.Terrace };
                park.m_blocksCount = 1;
                Step<WaitForFullJobsStep>(scene, "Jobs");
                Step<WaitHeightStep>(scene, "High").m_height = 10;
                WaitHeightAndPopulationStep people = Step<WaitHeightAndPopulationStep>(scene, "People");
                people.m_height = 10;
                people.m_population = 30;
            });
            // Credits are read after setup, so the final check measures only what the goal paid.
            int credits = Credits;

            // Both blocks come before any later step has started. The Terrace is then left out of
            // the park count, and the Residential counts as the first of the two homes.
            LevelScene.Build(BlockType.Terrace, new Vector2(6.0f, 0.0f));
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            // The null-conditional allows for the panel not existing yet while polling.
            Assert.True(EngineDriver.RunUntil(() => Panel("Build 2 homes")?.m_progressText.text == "1/2", 1.0f));
            LevelScene.Build(BlockType.Residential, new Vector2(2.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Ran("Prize") && Achieved(counter), 1.0f));
            Assert.True(EngineDriver.RunUntil(() => Ran("Park"), 10.0f));
            // The range asserts that the closing state was logged at or before the point where
            // Park starts.
            Assert.InRange(LogIndex("Change to:ClosingToFinished"), 0, LogIndex("Run step Park"));
            // A Tree on its own doesn't end Park. Jobs starts only after a new Terrace joins it,
            // so the earlier Terrace was not counted.
            LevelScene.Build(BlockType.Tree, new Vector2(-6.0f, 0.0f));
            EngineDriver.RunSeconds(0.5f);
            Assert.False(Ran("Jobs"));
            LevelScene.Build(BlockType.Terrace, new Vector2(4.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Ran("Jobs"), 0.5f));

            // After the Windmill alone, High has not started, so Jobs is still waiting. Once the
            // Office is built, High starts.
            LevelScene.Build(BlockType.Windmill, new Vector2(-2.0f, 0.0f));
            EngineDriver.RunSeconds(1.5f);
            Assert.False(Ran("High"));
            LevelScene.Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Ran("High"), 1.5f));
            Assert.False(Ran("People"));
            // People starts within 5 seconds, which is when High's 10-unit height is met without
            // any new block.
            Assert.True(EngineDriver.RunUntil(() => Ran("People"), 5.0f));
            EngineDriver.RunSeconds(1.5f);
            Assert.False(Finished);
            // The extra home supplies what People still needs, so the script finishes.
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 1.5f));
            Assert.True(EngineDriver.RunUntil(() => Finished, 2.0f));
            Assert.Equal(credits + 20, Credits);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TriggerStepsCountOnlySettledBlocksOfTheirKindsInTheirAreaAndTheOneOfEachStepWaitsForThemToWork()
        {
            GoalManualCounter counter = Goal<GoalManualCounter>("HomesCounter");
            LocalizationStandIn.Terms["goal_homes"] = "Build [COUNT] homes";
            LevelScene.Start(scene =>
            {
                // This scene's goal setup is given 2 where the block test gave 1, and the only
                // change the test makes to the counter is through UnlockGoal.
                GoalSetup(scene, 0, 2, counter);
                // With the centre at x 4 and width 5, the area spans x 1.5 to 6.5.
                WaitForTrigger homes = Area<WaitForTrigger>(scene, "Homes", new Vector2(4.0f, 0.5f), 5.0f);
                homes.gameObject.AddComponent<UnlockGoal>().m_goalToUnlock = counter;
                homes.m_blockType = BlockType.Residential;
                homes.m_amount = 2;
                homes.m_goal = counter;
                homes.m_reuseExistingGoal = true;
                homes.m_overrideDescriptionString = "goal_homes";
                // With the centre at x -4 and width 4, this area spans x -6 to -2. It needs a
                // Residential and an Office.
                Area<WaitForTriggerOneofEach>(scene, "Pair", new Vector2(-4.0f, 0.5f), 4.0f).m_blockType = new[] { BlockType.Residential, BlockType.Office };
            });

            // Only one goal panel is active at the start.
            Assert.Single(Panels(), p => p.gameObject.activeSelf);
            // An Office inside the Homes area is not a Residential, so the count stays 0/2.
            LevelScene.Build(BlockType.Office, new Vector2(2.0f, 0.0f));
            EngineDriver.RunSeconds(0.5f);
            Assert.Equal("0/2", Panel("Build 2 homes").m_progressText.text);
            LevelScene.Build(BlockType.Residential, new Vector2(4.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Panel("Build 2 homes").m_progressText.text == "1/2", 1.0f));
            // x 6 is still inside 1.5 to 6.5, so this home completes the goal and Pair starts.
            LevelScene.Build(BlockType.Residential, new Vector2(6.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Ran("Pair") && Achieved(counter), 1.0f));

            // Two Offices inside the Pair area are not enough without a Residential.
            LevelScene.Build(BlockType.Office, new Vector2(-5.5f, 0.0f));
            LevelScene.Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
            EngineDriver.RunSeconds(1.5f);
            Assert.False(Finished);
            // x -1 is outside the Pair span, and a PowerPlant is not a listed kind, so the script
            // still isn't finished.
            LevelScene.Build(BlockType.PowerPlant, new Vector2(-1.0f, 0.0f));
            EngineDriver.RunSeconds(1.5f);
            Assert.False(Finished);
            // x -2.5 is inside -6 to -2, which gives Pair its Residential.
            LevelScene.Build(BlockType.Residential, new Vector2(-2.5f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => Finished, 2.0f));
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Adds a trigger box centred on the step, width by 1 unit. For example, width 5 at x 4
        /// covers x 1.5 to 6.5.
        /// </summary>
        private static T Area<T>(LevelScene scene, string name, Vector2 centre, float width) where T : BaseStep
        {
            T step = Step<T>(scene, name);
            step.transform.position = centre;
            BoxCollider2D area = step.gameObject.AddComponent<BoxCollider2D>();
            area.size = new Vector2(width, 1.0f);
            area.isTrigger = true;
            return step;
        }

        [Fact]
        public void DisasterStepsStartTheirDisastersAndWaitUntilTheyAreOverThenTheMissionFinishScreenOpens()
        {
            LevelScene.Start(scene =>
            {
                // A 1-second quake ends well inside the 3-second wait for Fires below.
                scene.Managers.GetComponent<EarthquakeManager>().m_earthquakeDuration = new Vector2(1.0f, 1.0f);
                scene.Managers.GetComponent<FireMgr>().m_fireVFX = EngineDriver.CreatePrefab("FireVfx");
                scene.Managers.GetComponent<FireMgr>().m_fireVFX.AddComponent<Fire>();
                // A 1-second burn lets the fire destroy the terrace within the 2-second wait for
                // the end.
                scene.Prefab(BlockType.Terrace).GetComponent<Terrace>().m_fireBurnTime = 1.0f;
                GameObject finish = EngineDriver.CreatePrefab("MissionFinish");
                finish.AddComponent<BaseMenuPanel>();
                scene.HudPrefab.GetComponent<HudMenuManager>().m_missionFinishPrefab = finish;
                SceneData.Set(Step<ForceDisasterStep>(scene, "Quake"), "m_type", 3);
                SceneData.Set(Step<WaitDisasterStep>(scene, "QuakeOver"), "m_type", 3);
                ForceMultipleDisasterStep fires = Step<ForceMultipleDisasterStep>(scene, "Fires");
                // DisasterType is a non-public nested enum, so the one-element array of it is
                // built through reflection before SceneData.Set stores it.
                Type kind = typeof(ForceMultipleDisasterStep).GetNestedType("DisasterType", BindingFlags.NonPublic);
                Array types = Array.CreateInstance(kind, 1);
                types.SetValue(Enum.ToObject(kind, 0), 0);
                SceneData.Set(fires, "m_types", types);
                SceneData.Set(Step<WaitDisasterStep>(scene, "FiresOut"), "m_type", 0);
                Step<FinishMissionStep>(scene, "Finish");
            });
            BaseBlock terrace = LevelScene.Build(BlockType.Terrace, new Vector2(0.0f, 0.0f));

            // The quake is already running right after start, before any time passes.
            Assert.True(EarthquakeManager.Instance.IsEarthquakeActive());
            Assert.False(Ran("Fires"));
            Assert.True(EngineDriver.RunUntil(() => Ran("Fires"), 3.0f));
            Assert.False(EarthquakeManager.Instance.IsEarthquakeActive());
            // One frame after Fires starts, the single terrace is on fire.
            EngineDriver.Frame();
            Assert.Equal(1, FireMgr.Instance.GetFireCount());
            Assert.False(Ran("Finish"));
            Assert.True(EngineDriver.RunUntil(() => Finished, 2.0f));
            // Unity's == returns true against null for a destroyed object, which is how the burnt
            // terrace is detected.
            Assert.True(terrace == null);
            // The panel opened at the end is the clone of the prefab set as m_missionFinishPrefab.
            Assert.Equal("MissionFinish(Clone)", LevelScene.Hud.CurrentPanel.name);
            Assert.Empty(Errors());
        }
    }
}
