/*
 * Reply for reconnecting to a game: saved game bytes, a PvP flag, the turn index and the remaining
 * time, all required.
 */
namespace SelroVan.Operations
{
    public class ReconnectGameResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public byte[] savedGame;
        [DataAttribute(code = 1)]
        public bool isPvp;
        [DataAttribute(code = 2)]
        public int turnIndex;
        [DataAttribute(code = 3)]
        public int timeRemaining;

        public ReconnectGameResponse() : base(OperationCodes.ReconnectGame)
        {
        }
    }
}
