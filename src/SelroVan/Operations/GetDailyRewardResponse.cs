/*
 * Reply for GetDailyReward. nextRewardDay is required; the reward, last day and season are
 * optional. GetDailyRewardRequest fills only reward, so nextRewardDay stays 0 there.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class GetDailyRewardResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int nextRewardDay;
        [DataAttribute(code = 1, isOptional = true)]
        public GameUtils.CashAndCardsReward reward;
        [DataAttribute(code = 2, isOptional = true)]
        public int lastRewardDay;
        [DataAttribute(code = 3, isOptional = true)]
        public int nextRewardSeason;

        public GetDailyRewardResponse() : base(OperationCodes.GetDailyReward)
        {
        }
    }
}
