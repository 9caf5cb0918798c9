/*
 * Tells ServerRequest the arena game has ended; triggered events are still attached to its
 * response.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class EndArenaGameRequest : AbstractGameOperation {

        public EndArenaGameRequest() : base(OperationCodes.EndArenaGame) {

        }



        protected override void ExecuteImpl() {
           ServerRequest.OnArenaGameEnded();
        }
    }
}
