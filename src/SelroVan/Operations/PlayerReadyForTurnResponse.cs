/*
 * Reply to PlayerReadyForTurn with the current timer value in milliseconds and a client time, both
 * required longs.
 */
namespace SelroVan.Operations
{
    public class PlayerReadyForTurnResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public long currentTimerValueMs;
        [DataAttribute(code = 1)]
        public long clientTime;

        public PlayerReadyForTurnResponse() : base(OperationCodes.PlayerReadyForTurn)
        {
        }
    }
}
