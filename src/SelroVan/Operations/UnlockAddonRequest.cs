/*
 * Operation to unlock an add-on; it carries no data fields.
 */
namespace SelroVan.Operations
{
    public class UnlockAddonRequest : AbstractOperation
    {
        public UnlockAddonRequest() : base(OperationCodes.UnlockAddon)
        {
        }
    }
}
