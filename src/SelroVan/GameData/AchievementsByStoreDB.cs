/*
 * Maps achievements to store-specific SKUs, read from the achievements_by_store table at version
 * 1.
 */
using System;

using System.Runtime.CompilerServices;


namespace SelroVan.GameData
{
	public class AchievementsByStoreDB : AbstractDB<AchievementsByStoreDB, AchievementByStore>
	{

    public AchievementsByStoreDB() : base()
    {
    }

    public override int GetVersion()
		{
			return 1;
		}

		public override string GetTableName ()
		{
			return "achievements_by_store";
		}

    /// <summary>
    /// Scans the rows from Iterator() in order. It returns the first SKU whose id matches ignoring
    /// case and whose storeId equals the store's integer value, or null when no row matches.
    /// </summary>
    public static string TryGetSku(string strId, Store store)
    {
      foreach (AchievementByStore abs in Iterator())
      {
        if (abs.strId.Equals(strId, StringComparison.OrdinalIgnoreCase)
          && abs.storeId == (int)store)
        {
          return abs.sku;
        }
      }
      return null;
    }
  }
}
