/*
 * Reply with the number of videos still available to watch, a cooldown in seconds, and an optional
 * cash array. The three-argument constructor lets cash be omitted, which leaves it null.
 */
namespace SelroVan.Operations
{
    public class RewardedVideoResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int videosAvailableToWatch;
        [DataAttribute(code = 1)]
        public int coolDownSeconds;
		[DataAttribute(code = 2, isOptional = true)]
		public int[] cash;

        public RewardedVideoResponse() : base(OperationCodes.RewardedVideo)
        {
        }
        public RewardedVideoResponse(int videosAvailableToWatch, int coolDownSeconds, int[] cash = null) : base(OperationCodes.RewardedVideo)
        {
			this.videosAvailableToWatch = videosAvailableToWatch;
            this.coolDownSeconds = coolDownSeconds;
			this.cash = cash;
        }
    }
}
