/*
 * Request to disassemble count copies of the card cardId; both fields are required.
 */
namespace SelroVan.Operations
{
    public class DisassembleCardRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public int cardId;
        [DataAttribute(code = 1)]
        public int count;

        public DisassembleCardRequest() : base(OperationCodes.DisassembleCard)
        {
        }
    }
}
