/*
 * Reply carrying optional discount data: an int-to-int map currentDiscounts, the day the discounts
 * end, and title text id, content text id and image URL fields.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UpdateDiscountsResponse : AbstractResponse
    {
        [DataAttribute(code = 0, isOptional = true)]
        public DiscountsData discountsData;

        public UpdateDiscountsResponse() : base(OperationCodes.UpdateDiscounts)
        {
        }

        /// <summary>
        /// Every field is optional, so a partly filled DiscountsData is allowed.
        /// </summary>
        [SendableClass]
        public class DiscountsData
        {
            [DataAttribute(code = 0, isOptional = true)]
            public Dictionary<int, int> currentDiscounts;
            [DataAttribute(code = 1, isOptional = true)]
            public int currentDiscountsEndDay;
            [DataAttribute(code = 2, isOptional = true)]
            public string titleTextId;
            [DataAttribute(code = 3, isOptional = true)]
            public string contentTextId;
            [DataAttribute(code = 4, isOptional = true)]
            public string imageUrl;
        }
    }
}
