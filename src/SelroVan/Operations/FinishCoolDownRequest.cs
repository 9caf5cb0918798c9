/*
 * Request to finish the cooldown named by key, sending an int price with it. Both fields are
 * required.
 */
namespace SelroVan.Operations
{
    public class FinishCoolDownRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string key;
        [DataAttribute(code = 1)]
        public int price;

        public FinishCoolDownRequest() : base(OperationCodes.FinishCoolDown)
        {
        }
    }
}
