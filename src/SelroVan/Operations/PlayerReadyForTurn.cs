/*
 * Signals that the player is ready for the turn, optionally carrying a client time value.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class PlayerReadyForTurn : AbstractGameOperation {
        [DataAttribute(code = 0, isOptional = true)]
        public long clientTime;

        public PlayerReadyForTurn() : base(OperationCodes.PlayerReadyForTurn) {

        }

        public PlayerReadyForTurn(long clientTime) : base(OperationCodes.PlayerReadyForTurn) {
            this.clientTime = clientTime;
        }


        /// <summary>
        /// The body is empty, so the operation does no game work of its own beyond the base class's
        /// handling of triggered events.
        /// </summary>
        protected override void ExecuteImpl() {

        }
    }
}
