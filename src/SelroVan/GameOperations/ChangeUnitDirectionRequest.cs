/*
 * Applies the sent direction through the game logic, then broadcasts a UnitChangedDirectionEvent
 * with that same direction.
 */
using SelroVan.Events;
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    class ChangeUnitDirectionRequest : AbstractGameOperation {

        [DataAttribute(code = 0)]
        public ServerUnit.Direction direction;

        public ChangeUnitDirectionRequest() : base(OperationCodes.ChangeUnitDirection) {

        }

        protected override void ExecuteImpl() {
            serverLogic.ChangeUnitDirecton(direction);
            serverLogic.BroadcastUserEvent(new UnitChangedDirectionEvent(direction));
        }
    }
}
