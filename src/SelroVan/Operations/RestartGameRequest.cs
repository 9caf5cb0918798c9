/*
 * Restarts the game through ServerRequest; triggered events are attached to the response as for
 * other game operations.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class RestartGameRequest : AbstractGameOperation {

        public RestartGameRequest() : base(OperationCodes.RestartGame) {

        }



        protected override void ExecuteImpl()
        {
            ServerRequest.OnGameRestarted();
        }
    }
}
