/*
 * Response telling the client whether its matchmaking abort took effect.
 */
namespace SelroVan.Operations {
    public class AbortMatchMakingResponse : AbstractResponse {
        [DataAttribute(code = 0)]
        public bool isAborted;

        public AbortMatchMakingResponse() : base(OperationCodes.AbortMatchMaking) {
        }
    }
}
