/*
 * Rewarded-video request whose action either asks for the state or reports one watched video.
 * GetState is 0, the default.
 */
namespace SelroVan.Operations
{
    public class RewardedVideoRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public Action action;

        public RewardedVideoRequest() : base(OperationCodes.RewardedVideo)
        {
        }

        public enum Action
        {
            GetState,
            NotifyOneVideoWatched,
        }
    }
}
