/*
 * Revives the main hero through ServerRequest; the response also carries the triggered events
 * gathered by the base class.
 */
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations {
    class ReviveMainHeroRequest : AbstractGameOperation {

        public ReviveMainHeroRequest() : base(OperationCodes.ReviveMainHero) {

        }



        protected override void ExecuteImpl() {
           ServerRequest.OnMainHeroRevived();
        }
    }
}
