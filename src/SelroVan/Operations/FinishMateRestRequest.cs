/*
 * Request with a required PlayerUnits value in mate and a required int array userPrice.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class FinishMateRestRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public AccountData.PlayerUnits mate;
        [DataAttribute(code = 1)]
        public int[] userPrice;

        public FinishMateRestRequest() : base(OperationCodes.FinishMateRest)
        {
        }
    }
}
