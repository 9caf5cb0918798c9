/*
 * Operation to upgrade a card, given by card id, by a count.
 */
namespace SelroVan.Operations
{
    public class UpgradeCardsRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public int cardId;
        [DataAttribute(code = 1)]
        public int count;

        public UpgradeCardsRequest() : base(OperationCodes.UpgradeCards)
        {
        }
    }
}
