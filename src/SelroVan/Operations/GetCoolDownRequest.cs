/*
 * Request without fields that asks for the current cooldown states.
 */
namespace SelroVan.Operations
{
    public class GetCoolDownRequest : AbstractOperation
    {
        public GetCoolDownRequest() : base(OperationCodes.GetCoolDown)
        {
        }
    }
}
