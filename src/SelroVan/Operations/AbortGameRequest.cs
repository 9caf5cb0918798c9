/*
 * Aborts the game through ServerRequest; AbstractGameOperation skips attaching triggered events
 * for this exact type.
 */
using SelroVan;
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class AbortGameRequest : AbstractGameOperation {

        public AbortGameRequest() : base(OperationCodes.AbortGame) {

        }



        protected override void ExecuteImpl() {
           ServerRequest.OnGameAborted();
        }
    }
}
