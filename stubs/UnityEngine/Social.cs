// Stand-in for the Unity engine (UnityEngine): Social, with no signed-in platform.
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public string id
            {
                get { return "0"; }
            }
        }

        static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        /// <summary>
        /// Does nothing, where Unity opens the platform's achievements view.
        /// </summary>
        public static void ShowAchievementsUI()
        {
        }
    }
}
