/*
 * Reply listing info events. Each event has an id, text ids for the title, content and link text,
 * and image and link URLs.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class InfoEventsResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public List<InfoEvent> infoEvents;

        /// <summary>
        /// Leaves infoEvents null. InfoEventsRequest uses the list constructor instead.
        /// </summary>
        public InfoEventsResponse() : base(OperationCodes.InfoEvents)
        {
        }

        public InfoEventsResponse(List<InfoEvent> infoEvents) : base(OperationCodes.InfoEvents)
        {
			// Keeps a reference to the passed list; it is not copied.
			this.infoEvents = infoEvents;
        }

        [SendableClass]
        public class InfoEvent
        {
            [DataAttribute(code = 0)]
            public long id;
            [DataAttribute(code = 1)]
            public string titleTextId;
            [DataAttribute(code = 2)]
            public string contentTextId;
            [DataAttribute(code = 3)]
            public string imageUrl;
            [DataAttribute(code = 4)]
            public string linkUrl;
            [DataAttribute(code = 5)]
            public string linkTextId;
			/// <summary>
			/// Unlike the other fields, store has no DataAttribute code.
			/// </summary>
			public Store store;
        }
    }
}
