/*
 * Base record with an int id; SetData, Save and Load each pass the whole object to Serializer for
 * map or binary input and output.
 */
using System.IO;
using SelroVan.Utils;

namespace SelroVan.GameData{
	public abstract class AbstractData {
		
		[DataAttribute(code = 0, name = "id")]
		public int id;
		
		public void SetData(ValuesMap map) {
			Serializer.SetData(this, map);
		}
		
		public void Save(BinaryWriter writer) {
			Serializer.Save(this, writer);
		}
		
		public void Load(BinaryReader reader) {
			Serializer.Load(this, reader);
		}
	}
}
