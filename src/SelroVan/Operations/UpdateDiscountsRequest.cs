/*
 * Discount-update operation that carries the client's store. ExecuteImpl answers it locally with
 * an empty discount dictionary and an end day of 0, whatever store was sent. The response is built
 * fresh on each call, so callers get no shared dictionary between requests.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UpdateDiscountsRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public Store clientStore;

        public UpdateDiscountsRequest() : base(OperationCodes.UpdateDiscounts)
        {
        }

        protected override void ExecuteImpl()
        {
            // Discounts are store campaigns the server runs; offline none is running
            this.response = new UpdateDiscountsResponse()
            {
                discountsData = new UpdateDiscountsResponse.DiscountsData()
                {
                    currentDiscounts = new Dictionary<int, int>(),
                    currentDiscountsEndDay = 0
                }
            };
        }
    }
}
