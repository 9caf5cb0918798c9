/*
 * One upgrades_slots row: the slot index, slot type, the level needed to unlock it and its price.
 */
namespace SelroVan.GameData
{
	public class UpgradeSlotData : AbstractData 
	{
		[DataAttribute(code = (byte)1, name = "slot_index")] public int index;
		[DataAttribute(code = (byte)2, name = "slot_type")] public UpgradeData.SlotType type;
		[DataAttribute(code = (byte)3, name = "level_requirement")] public int level;
		[DataAttribute(code = (byte)4, name = "price")] public int price;
	}
}
