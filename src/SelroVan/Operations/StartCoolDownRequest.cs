/*
 * Request to start the cooldown named by key, its only field.
 */
namespace SelroVan.Operations
{
    public class StartCoolDownRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string key;

        public StartCoolDownRequest() : base(OperationCodes.StartCoolDown)
        {
        }
    }
}
