/*
 * Record binding columns str_id and data to strings, next to inherited id.
 */
using SelroVan.Utils;

namespace SelroVan.GameData{
	public class AIData : AbstractData {

		[DataAttribute(code = 1, name = "str_id")]
		public readonly string strId;
		
		[DataAttribute(code = 2, name = "data")]
		public readonly string data;
		
	}

}
