/*
 * Paid request naming the InappData product selected for purchase.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class PurchaseCashRequest : AbstractPaidOperation
    {
        [DataAttribute(code = 0)]
        public InappData.Product selectedProduct;

        public PurchaseCashRequest() : base(OperationCodes.PurchaseCash)
        {
        }

        /// <summary>
        /// Looks up the product's store id in InappsDB. It uses the argument, not selectedProduct.
        /// </summary>
        public string GetPurchaseStoreId(InappData.Product product)
        {
            return InappsDB.Get(product).productId;
        }
    }
}
