/*
 * Redeem reply. isValid is required; reward and redeemError are optional. RedeemError.None is 0,
 * so a reply without an error set reads as None.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class RedeemPromoCodeResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public bool isValid;
        [DataAttribute(code = 1, isOptional = true)]
        public GameUtils.CashAndCardsReward reward;
        [DataAttribute(code = 2, isOptional = true)]
        public RedeemError redeemError;

        public RedeemPromoCodeResponse() : base(OperationCodes.RedeemPromoCode)
        {
        }

        public enum RedeemError
        {
            None,
            CodeIsInvalid,
            CodeAlreadyUsed,
        }
    }
}
