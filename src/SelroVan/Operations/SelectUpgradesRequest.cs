/*
 * Request sending the chosen upgrade ids as a required int array.
 */
namespace SelroVan.Operations
{
    public class SelectUpgradesRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public int[] upgradesIds;

        public SelectUpgradesRequest() : base(OperationCodes.SelectUpgrades)
        {
        }
    }
}
