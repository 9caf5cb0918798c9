/*
 * Reply holding the opened booster's card ids. The parameterless constructor leaves cardIds null.
 */
namespace SelroVan.Operations
{
    public class OpenBoosterResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int[] cardIds;

        public OpenBoosterResponse(int[] cardIds) : base(OperationCodes.OpenBooster)
        {
            this.cardIds = cardIds;
        }

        public OpenBoosterResponse() : base(OperationCodes.OpenBooster)
        {
        }
    }
}
