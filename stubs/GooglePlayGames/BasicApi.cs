// Stand-in for the Google Play Games client configuration (GooglePlayGames.BasicApi).
namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadNetworkOnly = 1
    }

    public struct PlayGamesClientConfiguration
    {
        internal bool SavedGamesEnabled { get; private set; }

        public class Builder
        {
            private bool m_savedGames;

            public Builder EnableSavedGames()
            {
                m_savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { SavedGamesEnabled = m_savedGames };
            }
        }
    }
}
