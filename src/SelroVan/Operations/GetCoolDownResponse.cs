/*
 * Reply mapping cooldown ids to elapsed seconds and current price. items starts as an empty
 * dictionary and is filled through Add.
 */
using System.Collections.Generic;

namespace SelroVan.Operations
{
    public class GetCoolDownResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public Dictionary<string, CoolDownState> items = new Dictionary<string, CoolDownState>();

        public GetCoolDownResponse() : base(OperationCodes.GetCoolDown)
        {
        }

        public void Add(string strId, int secondsElapsed, int currentPrice)
        {
            var state = new CoolDownState();
            state.seconds = secondsElapsed;
            state.currentPrice = currentPrice;
            // Dictionary.Add throws ArgumentException on a repeated id, so each id can be added
            // only once per response.
            items.Add(strId, state);
        }

        [SendableClass]
        public class CoolDownState
        {
            [DataAttribute(code = 0)]
            public int seconds;
            [DataAttribute(code = 1)]
            public int currentPrice;
        }
    }
}
