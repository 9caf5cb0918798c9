/*
 * Base for paid operations. It adds optional receipt, json and signature strings under codes 255,
 * 254 and 253. Its ExecuteImpl replaces the default response with a PaidOperationResponse that has
 * the same operation code.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public abstract class AbstractPaidOperation : AbstractOperation
    {
        [DataAttribute(code = 255, isOptional = true)]
        public string receipt;
        [DataAttribute(code = 254, isOptional = true)]
        public string json;
        [DataAttribute(code = 253, isOptional = true)]
        public string signature;

        protected AbstractPaidOperation(OperationCodes operationCode) : base(operationCode)
        {
        }

        /// <summary>
        /// isTestPurchase starts true. IsTransactionIdValid only checks that the id is neither null
        /// nor empty.
        /// </summary>
        private class PurchaseCheckResult
        {
            public string transactionId;
            public string orderDetails;
            public bool isTestPurchase = true;

            public bool IsTransactionIdValid()
            {
                return !string.IsNullOrEmpty(transactionId);
            }
        }

        protected override void ExecuteImpl()
        {
            response = new PaidOperationResponse(base.operationCode);
        }
    }
}
