/*
 * Table wrapper for ai_data rows, at version 1, with a lookup by string id.
 */
using System;
using SelroVan.Utils;

namespace SelroVan.GameData{
	public class AIDataDB : AbstractDB<AIDataDB, AIData> {
		
		public override int GetVersion() {
				return 1;
		}
		
		public override string GetTableName() {
				return "ai_data";
		}
		
		/// <summary>
		/// Scans every row and returns the data of the first whose strId matches ignoring case, or
		/// null if none does.
		/// </summary>
		public static string TryGetByStrId(string strId) {
			foreach (AIData aiData in Iterator()) {
				if (aiData.strId.Equals(strId, StringComparison.OrdinalIgnoreCase)) {
					return aiData.data;
				}
			}
			return null;
		}
	}
}
