/*
 * Records the QTE time reservation through the game logic, then broadcasts a
 * PlayerReservedQteTimeEvent.
 */
using SelroVan.Events;
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    public class ReserveQteTimeRequest : AbstractGameOperation {

        public ReserveQteTimeRequest() : base(OperationCodes.ReserveQteTime) {
        }

        protected override void ExecuteImpl() {
            serverLogic.PlayerReserverQteTime();
            serverLogic.BroadcastUserEvent(new PlayerReservedQteTimeEvent());
        }
    }
}
