/*
 * Passes the turn, but in PvP games only when the request's unitTurnIndex matches the logic's;
 * otherwise the request does nothing.
 */
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    class EndTurnRequest : AbstractGameOperation {

        public EndTurnRequest() : base(OperationCodes.EndTurn) {

        }

        protected override void ExecuteImpl() {
            if (serverLogic.IsPvpGame && serverLogic.UnitTurnIndex != this.unitTurnIndex) {
                return;
            }

            serverLogic.PassTurn(false);
        }
    }
}
