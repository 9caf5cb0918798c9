/*
 * Reply for paid operations, with optional flags for an already processed purchase and a test
 * purchase. Both start false.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class PaidOperationResponse : AbstractResponse
    {
        [DataAttribute(code = 0, isOptional = true)]
        public bool alreadyProcessed;
        [DataAttribute(code = 1, isOptional = true)]
        public bool isTestPurchase;

        public PaidOperationResponse(OperationCodes code) : base(code)
        {

        }
    }
}
