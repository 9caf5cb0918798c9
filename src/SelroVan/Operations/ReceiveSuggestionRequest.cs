/*
 * Local suggestions operation that ignores account state and always returns the same list.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class ReceiveSuggestionRequest : AbstractOperation
    {
        public ReceiveSuggestionRequest() : base(OperationCodes.ReceiveSuggestion)
        {
        }

        protected override void ExecuteImpl()
        {
            // All values are fixed, so every local call returns one identical starter-pack
            // suggestion.
            var suggestions = new List<SuggestionState>
            {
                new SuggestionState() { expirationTimeSec = 60, rewardId = 2000, strId = "suggestion.starter.pack", impressDelaySec = 1000 },
            };
            this.response = new ReceiveSuggestionResponse(suggestions);
        }
    }
}
