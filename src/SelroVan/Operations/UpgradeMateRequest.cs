/*
 * Operation to apply one upgrade, given by id, to a chosen mate of the account.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UpgradeMateRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public AccountData.Mate mate;
        [DataAttribute(code = 1)]
        public int upgradeId;

        public UpgradeMateRequest() : base(OperationCodes.UpgradeMate)
        {
        }
    }
}
