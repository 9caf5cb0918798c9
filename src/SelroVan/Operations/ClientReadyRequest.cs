/*
 * Signals through ServerRequest that the client is ready for the game.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class ClientReadyRequest : AbstractGameOperation {

        public ClientReadyRequest() : base(OperationCodes.ClientReady) {

        }



        protected override void ExecuteImpl() {
            ServerRequest.OnGameReady();
        }
    }
}
