/*
 * Defines only its operation code on top of AbstractGameOperation.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class ReconnectGameRequest : AbstractGameOperation {

        public ReconnectGameRequest() : base(OperationCodes.ReconnectGame) {

        }

    }
}
