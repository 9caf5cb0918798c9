/*
 * Reply listing card ids for DropCards. The parameterless constructor leaves cardsDrawed null
 * until it is filled.
 */
namespace SelroVan.Operations
{
    public class DropCardsResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int[] cardsDrawed;

        public DropCardsResponse(int[] cardsDrawed) : base(OperationCodes.DropCards)
        {
            this.cardsDrawed = cardsDrawed;
        }

        public DropCardsResponse() : base(OperationCodes.DropCards)
        {
        }
    }
}
