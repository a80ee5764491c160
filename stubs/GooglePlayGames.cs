// Stand-in for Google Play Games, a sign-in service: activating it makes it Social.Active,
// and its user signs in at once under the machine's user name.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance;

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform();
        }

        public static void Activate()
        {
            Social.Active = Instance;
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public string userName { get; private set; } = string.Empty;

        public void Authenticate(Action<bool> callback)
        {
            userName = Environment.UserName;
            callback(true);
        }
    }
}
