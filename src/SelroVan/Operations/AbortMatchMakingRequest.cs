/*
 * Request for the abort-matchmaking operation, carrying one required flag, playWithBot, under code
 * 0.
 */
namespace SelroVan.Operations
{
    internal class AbortMatchMakingRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public bool playWithBot;
        public AbortMatchMakingRequest() : base(OperationCodes.AbortMatchMaking)
        {
        }
    }
}
