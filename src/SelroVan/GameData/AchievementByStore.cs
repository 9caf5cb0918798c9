/*
 * A record links an achievement's string key to a store id and that store's sku, and each field
 * carries a DataAttribute code and name.
 */
using System;

namespace SelroVan.GameData
{
    public class AchievementByStore : AbstractData {
        [DataAttribute(code = 1, name = "str_id")]
        public readonly String strId;

        [DataAttribute(code = 2, name = "store_id")]
        public readonly int storeId;

        [DataAttribute(code = 3, name = "sku")]
        public readonly string sku;
    }
}
