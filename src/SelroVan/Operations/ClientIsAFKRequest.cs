/*
 * AFK notification. Run locally, it returns a ClientIsAFKResponse that has only the base fields.
 */
namespace SelroVan.Operations
{
    public class ClientIsAFKRequest : AbstractOperation
    {
        public ClientIsAFKRequest() : base(OperationCodes.ClientIsAFK)
        {
        }

        protected override void ExecuteImpl()
        {
            base.response = new ClientIsAFKResponse();
        }
    }
}
