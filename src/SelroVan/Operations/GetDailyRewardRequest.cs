/*
 * Local daily-reward operation. It looks up the account's current reward day and, when one exists,
 * returns that reward in a GetDailyRewardResponse.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class GetDailyRewardRequest : AbstractOperation
    {
        public GetDailyRewardRequest() : base(OperationCodes.GetDailyReward)
        {
        }

        protected override void ExecuteImpl()
        {
            var dayReward = AccountUtils.GetCurrentDailyReward(account);
            // A negative day means no reward. The default AbstractResponse built by Execute is
            // then returned unchanged.
            if (dayReward < 0)
            {
                return;
            }
            var response = new GetDailyRewardResponse();
            response.reward = GameUtils.GetReward(dayReward, account);
            this.response = response;
        }
    }
}
