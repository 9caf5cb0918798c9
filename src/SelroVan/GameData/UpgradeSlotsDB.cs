/*
 * Finds an upgrade slot row by slot index and slot type, taken either from an upgrade's own slot
 * fields or from a target type mapped to a slot type. Both lookups scan all rows and return the
 * first match or null.
 */
using System;

namespace SelroVan.GameData
{
	public class UpgradeSlotsDB : AbstractDB<UpgradeSlotsDB, UpgradeSlotData> 
	{		
		public const byte VERSION = 1;

		public override int GetVersion() { return VERSION; }
		public override String GetTableName() { return "upgrades_slots"; }

		/// <summary>
		/// Target types ordered before Unit map to Armor, Unit itself maps to Genes, and those
		/// after Unit map to Mates.
		/// </summary>
		private static UpgradeData.SlotType GetSlotType(UpgradeData.TargetType targetType) 
		{
			int targetTypeValue = (int)targetType;

			UpgradeData.SlotType targetSlotType = targetTypeValue < (int)UpgradeData.TargetType.Unit
				? UpgradeData.SlotType.Armor
				: targetTypeValue > (int)UpgradeData.TargetType.Unit
					? UpgradeData.SlotType.Mates
					: UpgradeData.SlotType.Genes;

			return targetSlotType;
		}

        public static UpgradeSlotData Get(UpgradeData.TargetType targetType, int slotIndex) 
		{
			var targetSlotType = GetSlotType(targetType);
			
            foreach (UpgradeSlotData slotData in UpgradeSlotsDB.Iterator()) 
			{
                if (slotData.index == slotIndex && slotData.type == targetSlotType) 
				{
                    return slotData;
                }
            }

            return null;
        }

		public static UpgradeSlotData Get(UpgradeData upgrade)
		{
			foreach (UpgradeSlotData slot in UpgradeSlotsDB.Iterator()) 
			{
				if (slot.index == upgrade.slotIndex && slot.type == upgrade.slotType) 
				{
					return slot;
				}
			}

			return null;
		}
    }
}
