/*
 * Drops the given cards from the current unit and then draws exactly two, however many were
 * dropped. The drawn ids go back in the response and are broadcast together with the dropped ones.
 * Throws when no unit is current.
 */
using SelroVan.Events;
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    class DropCardsRequest : AbstractGameOperation {

        [DataAttribute(code = 0)]
        public int[] cardsToDrop;

        public DropCardsRequest() : base(OperationCodes.DropCards) {

        }

        protected override void ExecuteImpl() {
            var unit = serverLogic.GetCurrentUnit();
            if (unit == null)
                throw new System.Exception("No current unit");
            unit.DropCards(cardsToDrop);
            var drawnCards = new int[2];
            for (int i = 0; i < 2; i++) {
                drawnCards[i] = unit.GrabCardFromDeck();
            }
            response = new DropCardsResponse(drawnCards);
            serverLogic.BroadcastUserEvent(new CardsDroppedEvent(cardsToDrop, drawnCards));
        }
    }
}
