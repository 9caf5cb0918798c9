/*
 * Base for in-game requests. Execute stores the game logic for subclasses and runs the
 * parameterless Execute. It then attaches the delayed events processed by the logic to the
 * response and clears them. AbortGameRequest, matched by exact type, skips this, so its response
 * carries no triggered events.
 */
using SelroVan;
using SelroVan.Events;
using SelroVan.GameEvents;
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    public abstract class AbstractGameOperation : AbstractOperation{
        /// <summary>
        /// In PvP games, EndTurnRequest compares this against the logic's UnitTurnIndex.
        /// </summary>
        [DataAttribute(code = 253, isOptional = true)]
        public int unitTurnIndex;
        protected ServerGameLogic serverLogic;

        protected AbstractGameOperation(OperationCodes operationCode) : base(operationCode) {
        }

        public AbstractResponse Execute(ServerGameLogic serverLogic) {
            this.serverLogic = serverLogic;
            return GrabAndInsertTriggerredEvents(Execute());
        }

        private AbstractResponse GrabAndInsertTriggerredEvents(AbstractResponse response) {
            if (this.GetType() == typeof(AbortGameRequest)) {
                return response;
            }
            response.triggeredEvents = serverLogic.ProcessDelayedEvents();
            serverLogic.ClearDelayedEvents(true);
            return response;
        }
    }
}
