/*
 * Request reporting whether the match was PvP and whether the user won. Run locally, it always
 * answers show true with a 300-second minimum period.
 */
namespace SelroVan.Operations
{
    public class ReceiveADVRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public bool isPvp;
        [DataAttribute(code = 1)]
        public bool isUserWin;
        public ReceiveADVRequest() : base(OperationCodes.ReceiveADV)
        {
        }
        protected override void ExecuteImpl()
        {
			var response = new ReceiveADVResponse(true, 300);
			base.response = response;
        }
    }
}
