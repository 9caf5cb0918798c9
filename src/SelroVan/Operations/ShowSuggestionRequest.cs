/*
 * Request naming, by string id, a suggestion that has been shown.
 */
namespace SelroVan.Operations
{
    public class ShowSuggestionRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string strId;

        public ShowSuggestionRequest() : base(OperationCodes.ShowSuggestion)
        {
        }
    }
}
