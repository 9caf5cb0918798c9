/*
 * Request naming, by string id, the suggestion to mark as completed.
 */
namespace SelroVan.Operations
{
    public class MarkSuggestionAsCompletedRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string strId;

        public MarkSuggestionAsCompletedRequest() : base(OperationCodes.MarkSuggestionAsCompleted)
        {
        }
    }
}
