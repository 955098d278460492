// Stand-in for GooglePlayGames.BasicApi.PlayGamesClientConfiguration (Google Play Games plug-in before v11) and its Builder.
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Unlike the plug-in's configuration, this stub carries only the ID-token request setting.
    /// </summary>
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        private PlayGamesClientConfiguration(Builder builder)
        {
            IsRequestingIdToken = builder.requestIdToken;
        }

        public bool IsRequestingIdToken { get; private set; }

        public class Builder
        {
            internal bool requestIdToken;

            public Builder RequestIdToken()
            {
                requestIdToken = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
            }
        }
    }
}
