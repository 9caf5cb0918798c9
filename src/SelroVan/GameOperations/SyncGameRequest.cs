/*
 * Carries optional per-unit info and derives directly from AbstractOperation, so it has no
 * game-logic Execute wrapper.
 */
using System.Collections.Generic;
using SelroVan.Operations;

namespace SelroVan.GameOperations {
    public class SyncGameRequest : AbstractOperation {
        [DataAttribute(code = 0, isOptional = true)]
        public List<SyncGameResponse.UnitInfo> units;

        public SyncGameRequest() : base(OperationCodes.SyncGame) {
        }
    }
}
