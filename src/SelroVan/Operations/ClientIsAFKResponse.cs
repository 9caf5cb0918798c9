/*
 * Empty reply for ClientIsAFK, holding only the inherited base fields.
 */
namespace SelroVan.Operations
{
    public class ClientIsAFKResponse : AbstractResponse
    {
        public ClientIsAFKResponse() : base(OperationCodes.ClientIsAFK)
        {
        }
    }
}
