/*
 * Reply carrying suggestion states. The parameterless constructor leaves the list null. The list
 * constructor keeps a reference to the passed list without copying it.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class ReceiveSuggestionResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public List<SuggestionState> suggestions;

        public ReceiveSuggestionResponse() : base(OperationCodes.ReceiveSuggestion)
        {
        }

        public ReceiveSuggestionResponse(List<SuggestionState> suggestions) : base(OperationCodes.ReceiveSuggestion)
        {
            this.suggestions = suggestions;
        }
    }
}
