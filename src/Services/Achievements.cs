/*
 * Sends achievement updates to Google Play Games, opens the platform's achievement screen, and
 * reads back step counts. Each public method first checks GameServices.Connected, and if it is not
 * connected it logs a warning and does nothing else. Results come back through callbacks: a
 * logging callback for updates, and a caller-supplied dictionary callback for loading.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

#pragma warning disable 0618 // "New" UnityEngine.SocialPlatform API not fully ready.

namespace Balancity.Services
{
    public class Achievements
    {
        private static void AchievementCallback(bool result)
        {
            Debug.Log("ACHIEVEMENT callback:" + result);
        }

        /// <summary>
        /// Passing m_stepsToGet or more reports 100% progress, which unlocks the achievement. Fewer
        /// steps go through SetStepsAtLeast, which raises the stored step count but does not lower
        /// it.
        /// </summary>
        public static void Update(Achievement achievement, int steps)
        {
            if (!GameServices.Connected)
            {
                Debug.LogWarning("Not connected to game services, can't update achievement!");
                return;
            }

            Debug.Log("Increment achievement " + achievement.name + " to " + steps + " / " + achievement.m_stepsToGet);

            if (steps >= achievement.m_stepsToGet)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievement.ID, 100.0, AchievementCallback);
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.SetStepsAtLeast(achievement.ID, steps, AchievementCallback);
            }
        }

        public static void ShowSystemUI()
        {
            if (!GameServices.Connected)
            {
                Debug.LogWarning("Not connected to game services, can't show achievement UI!");
                return;
            }
            GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
        }

        /// <summary>
        /// When not connected, the callback is never invoked, so callers must not wait on it.
        /// </summary>
        public static void LoadAll(System.Action<Dictionary<string, int>> callback)
        {
            if (!GameServices.Connected)
            {
                Debug.LogWarning("Not connected to game services, can't show achievement UI!");
                return;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(gpgAchievements =>
            {
                Dictionary<string, int> achievements = new Dictionary<string, int>();

                foreach (IAchievement achievement in gpgAchievements)
                {
                    PlayGamesAchievement pa = achievement as PlayGamesAchievement;
                    // Maps each achievement id to its total steps once completed, or else to its
                    // current steps. So a completed 10-step achievement reads as 10.
                    achievements[pa.id] = pa.completed ? pa.totalSteps : pa.currentSteps;
                }

                callback.Invoke(achievements);
            });
        }
    }
}
