// Stand-in for a Google Play Games achievement (GooglePlayGames.PlayGamesAchievement), read from
// the progress recorded in PlayGamesStandIn.
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesAchievement : IAchievement
    {
        internal PlayGamesAchievement(string id)
        {
            this.id = id;
            currentSteps = PlayGamesStandIn.AchievementSteps.GetValueOrDefault(id);
            completed = PlayGamesStandIn.AchievementProgress.GetValueOrDefault(id) >= 100.0;
        }

        public string id { get; set; }

        public int currentSteps { get; }

        /// <summary>No achievement definitions are held, so the total is the steps recorded.</summary>
        public int totalSteps => currentSteps;

        public bool completed { get; }
    }
}
