/*
 * Operation to unlock one upgrade slot, given by its index, the upgrade's target type and the
 * upgrade id, tagged with codes 0 to 2.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UnlockUpgradeSlotRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public int slotIndex;
        [DataAttribute(code = 1)]
        public UpgradeData.TargetType targetType;
        [DataAttribute(code = 2)]
        public int upgradeId;

        public UnlockUpgradeSlotRequest() : base(OperationCodes.UnlockUpgradeSlot)
        {
        }
    }
}
