// Stand-in for the Fyber Unity SDK (FyberPlugin): the offer wall and the rewarded videos AdsHelper
// requests. A request finds an ad at once; started, it shows and closes at once, watched to its end.
using System;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        OFFER_WALL,
        REWARDED_VIDEO
    }

    /// <summary>
    /// Only OK exists here; the SDK also has a status for a failed ad.
    /// </summary>
    public enum AdStatus
    {
        OK
    }

    public class Ad
    {
        private readonly AdFormat format;

        internal Ad(AdFormat format)
        {
            this.format = format;
        }

        public void Start()
        {
            Debug.Log("Fyber: " + format + " shown and closed");
            FyberCallback.Finished(new AdResult { Status = AdStatus.OK, Message = "CLOSE_FINISHED", AdFormat = format });
        }
    }

    public class AdResult
    {
        public AdStatus Status { get; internal set; }
        public string Message { get; internal set; }
        public AdFormat AdFormat { get; internal set; }
    }

    public static class FyberCallback
    {
        /// <summary>
        /// Handlers run inside Request(), before it returns, whereas the SDK raises this later,
        /// once its ad request is answered.
        /// </summary>
        public static event Action<Ad> AdAvailable;
        public static event Action<AdResult> AdFinished;

        internal static void Available(AdFormat format)
        {
            Action<Ad> available = AdAvailable;
            if (available != null)
            {
                available(new Ad(format));
            }
        }

        internal static void Finished(AdResult result)
        {
            Action<AdResult> finished = AdFinished;
            if (finished != null)
            {
                finished(result);
            }
        }
    }

    public class OfferWallRequester
    {
        public static OfferWallRequester Create()
        {
            return new OfferWallRequester();
        }

        public void Request()
        {
            FyberCallback.Available(AdFormat.OFFER_WALL);
        }
    }

    public class RewardedVideoRequester
    {
        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public void Request()
        {
            FyberCallback.Available(AdFormat.REWARDED_VIDEO);
        }
    }
}
