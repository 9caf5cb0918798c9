/*
 * Defines cooldown records, each with a string id, a timeout in seconds and a price. The table
 * class loads them from "cooldown" and adds a lookup by string id.
 */
using System;

namespace SelroVan.GameData
{
    public class CoolDownData : AbstractData
    {
        [DataAttribute(code = 1, name = "str_id")] public readonly string strId;
        [DataAttribute(code = 2, name = "timeout_sec")] public readonly int timeoutSeconds;
        [DataAttribute(code = 3, name = "price")] public readonly int price;
    }

    public class CoolDownDB : AbstractDB<CoolDownDB, CoolDownData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "cooldown";
        }

        public static CoolDownData TryGetByStrId(string strId)
        {
            // This is a linear scan over all records, and the first match is returned.
            foreach (CoolDownData config in Iterator())
            {
                // The comparison is ordinal and ignores case, so "Daily" matches "daily". When no
                // record matches, the method returns null.
                if (config.strId.Equals(strId, StringComparison.OrdinalIgnoreCase))
                {
                    return config;
                }
            }
            return null;
        }
    }
}
