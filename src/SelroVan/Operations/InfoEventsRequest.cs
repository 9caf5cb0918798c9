/*
 * Local InfoEvents operation. It always answers with an InfoEventsResponse holding an empty,
 * non-null list.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class InfoEventsRequest : AbstractOperation
    {
        public InfoEventsRequest() : base(OperationCodes.InfoEvents)
        {
        }

        protected override void ExecuteImpl()
        {
            this.response = new InfoEventsResponse(new List<InfoEventsResponse.InfoEvent>());
        }
    }
}
