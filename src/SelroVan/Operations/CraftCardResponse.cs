/*
 * Reply carrying the crafted card id, which is 0 after a failed craft. The parameterless
 * constructor leaves cardId at 0.
 */
namespace SelroVan.Operations
{
    public class CraftCardResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int cardId;

        public CraftCardResponse(int cardId) : base(OperationCodes.CraftCards)
        {
            this.cardId = cardId;
        }

        public CraftCardResponse() : base(OperationCodes.CraftCards)
        {
        }
    }
}
