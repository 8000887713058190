using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Runs the player's goals: starts them (from the vault or from the level script), updates their
    /// trackers while playing, records finished ones in ProgressionManager and hands out their
    /// rewards through the HUD goal panels or a reward balloon. Lives for the whole run, across
    /// scenes.
    /// </summary>
    public class GoalsManager
    {
        private const string BackupFileName = "balance_autosave_goals";

        private static GoalsManager s_instance = null;

        /// <summary>
        /// Running goals, and finished ones until their HUD panel has closed.
        /// </summary>
        private List<GoalBase.GoalTracker> m_activeGoals = new List<GoalBase.GoalTracker>();
        private List<TARewardBalloon> m_rewardBalloons = new List<TARewardBalloon>();

        private bool m_updatesBlocked = false;
        private float m_blockUpdatesUntil = 0.0f;
        private float m_blockNewGoalsUntil = 0.0f;

        public static GoalsManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GoalsManager();
                }
                return s_instance;
            }
        }

        private GoalsManager()
        {
        }

        private HudGoalsContainer Container
        {
            get
            {
                return ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer;
            }
        }

        /// <summary>
        /// Called when the level starts playing. Finished goals are dropped. A fresh session (not
        /// loaded from a saved state) also drops the goals not kept after a session and starts the
        /// kept ones again, so their counts are measured in this level; a loaded one lets the kept
        /// ones listen to game events again, now that the load has re-created the saved blocks.
        /// Every goal gets a panel in this level's HUD, then free goal slots are filled from the
        /// vault.
        /// </summary>
        public void StartPlaying(bool loaded)
        {
            m_updatesBlocked = false;
            m_blockUpdatesUntil = 0.0f;
            m_blockNewGoalsUntil = 0.0f;
            m_rewardBalloons.Clear();

            for (int i = m_activeGoals.Count - 1; i >= 0; i--)
            {
                GoalBase.GoalTracker tracker = m_activeGoals[i];
                GoalBase goal = tracker.GoalBase;
                if (goal == null || tracker.HasCompleted || (!loaded && !goal.m_keepAfterSession))
                {
                    Unsubscribe(tracker);
                    m_activeGoals.RemoveAt(i);
                }
                else
                {
                    Unsubscribe(tracker);
                    if (loaded)
                    {
                        Subscribe(tracker);
                    }
                    else
                    {
                        tracker.OnStart();
                    }
                }
            }

            HudGoalsContainer hgc = Container;
            foreach (GoalBase.GoalTracker tracker in m_activeGoals)
            {
                hgc.AddGoal(tracker.GoalBase, tracker);
            }

            StartNewGoals();
        }

        /// <summary>
        /// Pumped by MainLoop while playing. Updates every running tracker and shows its progress or
        /// completion; a finished goal leaves the list once its panel has closed. New goals are
        /// picked when no block is on.
        /// </summary>
        public void Update()
        {
            if (UpdatesBlocked)
            {
                return;
            }

            HudGoalsContainer hgc = Container;
            foreach (GoalBase.GoalTracker tracker in m_activeGoals.ToArray())
            {
                if (tracker.HasCompleted)
                {
                    if (!hgc.IsShowing(tracker))
                    {
                        m_activeGoals.Remove(tracker);
                    }
                    continue;
                }
                UpdateTracker(tracker, hgc);
            }

            if (Time.time >= m_blockNewGoalsUntil)
            {
                StartNewGoals();
            }
        }

        /// <summary>
        /// Starts the goal whether or not it is running already or the goal limit is reached, and
        /// shows it in the HUD.
        /// </summary>
        public GoalBase.GoalTracker StartGoal(GoalBase goal)
        {
            Debug.Log("Start goal " + goal.m_goalId);
            GoalBase.GoalTracker tracker = goal.CreateTracker();
            tracker.OnStart();
            m_activeGoals.Add(tracker);
            Container.AddGoal(goal, tracker);
            return tracker;
        }

        /// <summary>
        /// Returns the running tracker of the goal, or starts the goal when none runs.
        /// </summary>
        public GoalBase.GoalTracker GetOrStartGoal(GoalBase goal)
        {
            GoalBase.GoalTracker tracker = FindRunningTracker(goal);
            if (tracker != null)
            {
                return tracker;
            }
            return StartGoal(goal);
        }

        public bool IsDoingGoal(GoalBase goal)
        {
            return FindRunningTracker(goal) != null;
        }

        /// <summary>
        /// Ends every running tracker of the goal; the next Update sees it completed.
        /// </summary>
        public void ManuallyEndGoal(GoalBase goal)
        {
            foreach (GoalBase.GoalTracker tracker in m_activeGoals)
            {
                if (!tracker.HasCompleted && tracker.GoalBaseId == goal.m_goalId)
                {
                    tracker.ManuallyEndGoal();
                }
            }
        }

        /// <summary>
        /// True while a reward balloon has not gone away, or a finished goal's panel has not yet
        /// handed out the goal's reward. A goal with a reward that has just reached its target (in
        /// this frame, before the next Update) is completed here first, so it counts as pending.
        /// </summary>
        public bool GoalsPendingWithPrizes()
        {
            HudGoalsContainer hgc = Container;
            bool pending = false;
            foreach (GoalBase.GoalTracker tracker in m_activeGoals.ToArray())
            {
                GoalBase goal = tracker.GoalBase;
                if (goal != null && goal.HasRewards)
                {
                    if (!tracker.HasCompleted && !UpdatesBlocked)
                    {
                        UpdateTracker(tracker, hgc);
                    }
                    pending |= tracker.HasCompleted && hgc.IsRewardPending(tracker);
                }
            }

            m_rewardBalloons.RemoveAll(balloon => balloon == null);
            return pending || m_rewardBalloons.Count > 0;
        }

        /// <summary>
        /// The description of the i-th goal in the list, or null past the last one.
        /// </summary>
        public string GetGoalDescription(int i)
        {
            if (i < 0 || i >= m_activeGoals.Count)
            {
                return null;
            }
            return m_activeGoals[i].GetGoalDescription();
        }

        /// <summary>
        /// Called with every autosave: writes the running trackers to a file beside the autosave.
        /// Trackers of a class that is not serializable are left out.
        /// </summary>
        public void BackupProgress()
        {
            List<GoalBase.GoalTracker> trackers = m_activeGoals.FindAll(tracker => !tracker.HasCompleted && tracker.GetType().IsDefined(typeof(SerializableAttribute), false));

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(BackupFilePath, FileMode.Create);
            bf.Serialize(file, trackers);
            file.Close();
            Debug.Log("Goals backed up: " + trackers.Count);
        }

        /// <summary>
        /// Called when the autosave is loaded: replaces the goals with the ones written by
        /// BackupProgress (those still in the vault). The level start that follows (StartPlaying
        /// with loaded set) keeps them and lets them listen to game events again.
        /// </summary>
        public void RestoreProgress()
        {
            if (!File.Exists(BackupFilePath))
            {
                Debug.Log("No goals backup");
                return;
            }

            List<GoalBase.GoalTracker> trackers;
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Open(BackupFilePath, FileMode.Open);
                trackers = (List<GoalBase.GoalTracker>)bf.Deserialize(file);
                file.Close();
            }
            catch
            {
                Debug.LogError("Error loading goals backup");
                return;
            }

            foreach (GoalBase.GoalTracker tracker in m_activeGoals)
            {
                Unsubscribe(tracker);
            }
            m_activeGoals = trackers.FindAll(tracker => tracker.GoalBase != null);
            Debug.Log("Goals restored: " + m_activeGoals.Count);
        }

        /// <summary>
        /// No tracker updates and no new goals until UnblockUpdates.
        /// </summary>
        public void BlockUpdates()
        {
            m_updatesBlocked = true;
        }

        public void UnblockUpdates()
        {
            m_updatesBlocked = false;
        }

        /// <summary>
        /// No tracker updates and no new goals for the given seconds of game time.
        /// </summary>
        public void BlockUpdatesFor(float seconds)
        {
            m_blockUpdatesUntil = Mathf.Max(m_blockUpdatesUntil, Time.time + seconds);
        }

        /// <summary>
        /// No new goals for the given seconds of game time; trackers keep updating.
        /// </summary>
        public void BlockNewGoalsFor(float seconds)
        {
            m_blockNewGoalsUntil = Mathf.Max(m_blockNewGoalsUntil, Time.time + seconds);
        }

        /// <summary>
        /// True while BlockUpdates or BlockUpdatesFor holds the trackers back.
        /// </summary>
        private bool UpdatesBlocked
        {
            get
            {
                return m_updatesBlocked || Time.time < m_blockUpdatesUntil;
            }
        }

        private string BackupFilePath
        {
            get
            {
                return Application.persistentDataPath + "/" + BackupFileName;
            }
        }

        private GoalBase.GoalTracker FindRunningTracker(GoalBase goal)
        {
            foreach (GoalBase.GoalTracker tracker in m_activeGoals)
            {
                if (!tracker.HasCompleted && tracker.GoalBaseId == goal.m_goalId)
                {
                    return tracker;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks a running tracker and shows its progress, or completes its goal.
        /// </summary>
        private void UpdateTracker(GoalBase.GoalTracker tracker, HudGoalsContainer hgc)
        {
            switch (tracker.UpdateGoalProgress())
            {
                case GoalBase.EGoalProgress.JustProgressed:
                    hgc.ShowProgression(tracker);
                    break;
                case GoalBase.EGoalProgress.JustCompleted:
                    CompleteGoal(tracker, hgc);
                    break;
            }
        }

        /// <summary>
        /// Records the goal as achieved and unlocks its reward booster. A goal with a tap actor
        /// prefab clears its panel and pays through the reward balloon made from the prefab; any
        /// other goal plays the achieved sequence on its panel, which pays the reward. Either way
        /// the coins are paid once.
        /// </summary>
        private void CompleteGoal(GoalBase.GoalTracker tracker, HudGoalsContainer hgc)
        {
            GoalBase goal = tracker.GoalBase;
            if (goal == null)
            {
                return;
            }

            Debug.Log("Goal completed " + goal.m_goalId);
            MonoSingleton<ProgressionManager>.Instance.AddAchievedGoal(goal.m_goalId);
            if (goal.m_rewardBooster != null)
            {
                MonoSingleton<ProgressionManager>.Instance.UnlockBooster(goal.m_rewardBooster.m_boosterId);
            }

            if (goal.m_tapActorPrefab != null)
            {
                hgc.RemoveGoal(tracker);

                Vector3 position = Camera.main.transform.position;
                position.z = 0.0f;
                GameObject balloonObject = UnityEngine.Object.Instantiate(goal.m_tapActorPrefab, position, Quaternion.identity);
                TARewardBalloon balloon = balloonObject.GetComponent<TARewardBalloon>();
                if (balloon != null)
                {
                    balloon.GoalBase = goal;
                    m_rewardBalloons.Add(balloon);
                }
            }
            else
            {
                hgc.ShowAchieved(tracker);
            }
        }

        /// <summary>
        /// Starts vault goals while fewer goals run than both the vault's and the player's limits
        /// allow. Each time the candidate with the highest m_priority is taken (the first in the
        /// vault on a tie), among the goals that are not running, pass CheckSelectionReqs and are
        /// out of their cool-down.
        /// </summary>
        private void StartNewGoals()
        {
            GoalsVault vault = GoalsVault.Instance;
            if (vault == null)
            {
                return;
            }

            int maxGoals = System.Math.Min(vault.m_maxGoals, MonoSingleton<ProgressionManager>.Instance.MaxGoals);
            while (m_activeGoals.Count < maxGoals)
            {
                GoalBase best = null;
                foreach (GoalBase goal in vault.m_goals)
                {
                    if (goal != null && (best == null || goal.m_priority > best.m_priority) && !IsDoingGoal(goal) && IsOutOfCoolDown(goal) && goal.CheckSelectionReqs())
                    {
                        best = goal;
                    }
                }

                if (best == null)
                {
                    return;
                }
                StartGoal(best);
            }
        }

        /// <summary>
        /// A goal never achieved may start. An achieved one may start again only when m_coolDown is
        /// not negative and at least m_coolDown seconds of play have passed since it was achieved.
        /// </summary>
        private bool IsOutOfCoolDown(GoalBase goal)
        {
            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;
            double finishedAt = progression.HasFinishedGoal(goal.m_goalId);
            if (finishedAt < 0)
            {
                return true;
            }
            if (goal.m_coolDown < 0)
            {
                return false;
            }
            return progression.UpdatePlayedTime() - finishedAt >= goal.m_coolDown * 1000.0;
        }

        /// <summary>
        /// Registers a restored tracker for the events its OnStart registered it for, without
        /// resetting its progress.
        /// </summary>
        private static void Subscribe(GoalBase.GoalTracker tracker)
        {
            BaseBlock.ICreateBlockCallBack blockCallBack = tracker as BaseBlock.ICreateBlockCallBack;
            if (blockCallBack != null)
            {
                BaseBlock.RegisterCreateBlockCallBack(blockCallBack);
            }
            ChopperTarget.IChopperTargetDestroyedCallBack targetCallBack = tracker as ChopperTarget.IChopperTargetDestroyedCallBack;
            if (targetCallBack != null)
            {
                ChopperTarget.RegisterTargetDestroyedCallBack(targetCallBack);
            }
        }

        /// <summary>
        /// Stops a tracker listening to game events, so a dropped tracker counts nothing and a
        /// started-again one is not registered twice.
        /// </summary>
        private static void Unsubscribe(GoalBase.GoalTracker tracker)
        {
            BaseBlock.ICreateBlockCallBack blockCallBack = tracker as BaseBlock.ICreateBlockCallBack;
            if (blockCallBack != null)
            {
                BaseBlock.UnregisterCreateBlockCallBack(blockCallBack);
            }
            ChopperTarget.IChopperTargetDestroyedCallBack targetCallBack = tracker as ChopperTarget.IChopperTargetDestroyedCallBack;
            if (targetCallBack != null)
            {
                ChopperTarget.UnregisterTargetDestroyedCallBack(targetCallBack);
            }
        }
    }
}
