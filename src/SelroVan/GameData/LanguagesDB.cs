/*
 * Defines language records holding an internal name and a localized display name. The table class
 * loads them from "languages" and finds a record by its internal name.
 */
using System;

namespace SelroVan.GameData
{
    public class LanguageData : AbstractData
    {
        [DataAttribute(code = 1, name = "name")] public readonly string name;
        [DataAttribute(code = 2, name = "localized_name")] public readonly string localizedName;
    }

    public class LanguagesDB : AbstractDB<LanguagesDB, LanguageData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "languages";
        }

        /// <summary>
        /// Scans the records in order and returns the first one whose name matches, or null if none
        /// does.
        /// </summary>
        public static LanguageData GetLanguageData(string langName)
        {
            LanguageData retVal = null;
            foreach (LanguageData config in Iterator())
            {
                // The match is exact and case-sensitive, so "en" does not match "EN". The cooldown
                // lookup, by contrast, ignores case.
                if (config.name.Equals(langName))
                {
                    retVal = config;
                    break;
                }
            }
            return retVal;
        }
    }
}
