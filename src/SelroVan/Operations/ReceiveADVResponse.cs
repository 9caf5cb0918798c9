/*
 * Reply saying whether to show an ad and the minimum seconds between ads. The parameterless
 * constructor leaves show false and the period 0.
 */
namespace SelroVan.Operations
{
    public class ReceiveADVResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public bool show;
        [DataAttribute(code = 1)]
        public int minADVPeriodSeconds;
        public ReceiveADVResponse() : base(OperationCodes.ReceiveADV)
        {
        }
        public ReceiveADVResponse(bool showFlag, int minADVPeriodSeconds) : base(OperationCodes.ReceiveADV)
        {
			this.show = showFlag;
            this.minADVPeriodSeconds = minADVPeriodSeconds;
        }
    }
}
