// Stand-in for the Google Play Games platform (GooglePlayGames.PlayGamesPlatform): a local player
// who signs in unless a test refuses, achievements recorded in PlayGamesStandIn, saved games as files.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_instance;

        private readonly PlayGamesClientConfiguration m_configuration;
        private readonly LocalPlayer m_localUser = new LocalPlayer();
        private readonly ISavedGameClient m_savedGames = new FileSavedGameClient();

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            m_configuration = configuration;
        }

        /// <summary>The platform, made with the default configuration if none was initialised.</summary>
        public static PlayGamesPlatform Instance => s_instance ??= new PlayGamesPlatform(default);

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes this platform the one behind Social.localUser.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.ActiveUser = Instance.m_localUser;
            Debug.Log("Play Games platform activated");
            return Instance;
        }

        /// <summary>Null unless the player is signed in and the configuration enabled saved games.</summary>
        public ISavedGameClient SavedGame =>
            m_localUser.authenticated && m_configuration.SavedGamesEnabled ? m_savedGames : null;

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (!m_localUser.authenticated)
            {
                callback(new IAchievement[0]);
                return;
            }
            // Only ids with recorded steps or progress are listed. The real platform lists every
            // achievement defined for the game.
            var ids = PlayGamesStandIn.AchievementSteps.Keys.Union(PlayGamesStandIn.AchievementProgress.Keys);
            callback(ids.Select(id => (IAchievement)new PlayGamesAchievement(id)).ToArray());
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (m_localUser.authenticated)
            {
                // Keeps the highest percentage exactly as given. There are no achievement
                // definitions here, so the value is never turned into an unlock or into steps as
                // the real platform does.
                PlayGamesStandIn.AchievementProgress[achievementID] =
                    Math.Max(progress, PlayGamesStandIn.AchievementProgress.GetValueOrDefault(achievementID));
            }
            callback?.Invoke(m_localUser.authenticated);
        }

        public void SetStepsAtLeast(string achId, int steps, Action<bool> callback)
        {
            if (m_localUser.authenticated)
            {
                PlayGamesStandIn.AchievementSteps[achId] =
                    Math.Max(steps, PlayGamesStandIn.AchievementSteps.GetValueOrDefault(achId));
            }
            callback?.Invoke(m_localUser.authenticated);
        }

        /// <summary>Shows nothing: there is no system UI here.</summary>
        public void ShowAchievementsUI()
        {
        }

        public void SignOut()
        {
            m_localUser.SignOut();
        }

        internal static void ResetInstance()
        {
            s_instance = null;
        }

        private sealed class LocalPlayer : ILocalUser
        {
            private const string PlayerName = "Player";

            public bool authenticated { get; private set; }

            public string userName => authenticated ? PlayerName : string.Empty;

            public void Authenticate(Action<bool> callback)
            {
                // Answers at once from RefuseSignIn, with no sign-in UI and no server round trip.
                authenticated = !PlayGamesStandIn.RefuseSignIn;
                callback?.Invoke(authenticated);
            }

            internal void SignOut()
            {
                authenticated = false;
            }
        }
    }
}
