// Stand-in for the Google Play Games plug-in (GooglePlayGames): the player is never signed in, so a
// sign-in answers "not signed in", achievement reports fail at once and the game skips its achievement path.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        /// <summary>
        /// Answers false before returning; the plug-in calls back only after its sign-in flow ends.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            callback(false);
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public Achievement GetAchievement(string achievementId)
        {
            return new Achievement { Id = achievementId };
        }

        public void SignOut()
        {
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public string Id { get; set; }

        public int CurrentSteps { get; set; }

        public bool IsUnlocked { get; set; }
    }
}
