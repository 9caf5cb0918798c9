/*
 * Operation to unlock the given armor type, sent under the UnlockArmor code.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UnlockArmorRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public AccountData.ArmorType armorType;

        public UnlockArmorRequest() : base(OperationCodes.UnlockArmor)
        {
        }
    }
}
