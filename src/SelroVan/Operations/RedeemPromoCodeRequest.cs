/*
 * Promo redemption with an optional promo type and code. Run locally, it ignores both and always
 * reports a valid code with a fixed reward of three cards and a cash array.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class RedeemPromoCodeRequest : AbstractOperation
    {
        [DataAttribute(code = 0, isOptional = true)]
        public PromoType promoType;
        [DataAttribute(code = 1, isOptional = true)]
        public string promoCode;

        public RedeemPromoCodeRequest() : base(OperationCodes.RedeemPromoCode)
        {
        }

        protected override void ExecuteImpl()
        {
            this.response = new RedeemPromoCodeResponse()
            {
                isValid = true,
                reward = new GameUtils.CashAndCardsReward()
                {
                    cards = new int[] { 5600, 5610, 5620 },
                    cash = OperationsCalculator.CreateCashArray(500, 100, 2, 1, 0),
                },
            };
            return;
        }

        /// <summary>
        /// PromoCode is 0, so a request with promoType unset reads as PromoCode.
        /// </summary>
        public enum PromoType
        {
            PromoCode,
            Facebook,
            Twitter
        }
    }
}
