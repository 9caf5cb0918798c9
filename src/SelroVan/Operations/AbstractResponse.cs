/*
 * Base reply type. It records the operation code and carries optional triggered events, the id of
 * the request it answers, and a server timestamp taken from GameUtils.CurrentTime when the object
 * is created.
 */
using SelroVan.Events;

namespace SelroVan.Operations
{
    public class AbstractResponse
    {
        public readonly OperationCodes code;

        [DataAttribute(code = AbstractOperation.KEY_TRIGGERED_EVENTS, isOptional = true)]
        public AbstractGameEvent[] triggeredEvents;
        [DataAttribute(code = AbstractOperation.KEY_REQUEST_UID, isOptional = true)]
        public long requestUID;
        [DataAttribute(code = AbstractOperation.KEY_SERVER_TIMESTAMP_UTC, isOptional = true)]
        public long serverTimestampUTC = GameUtils.CurrentTime();

        public AbstractResponse(OperationCodes code)
        {
            this.code = code;
        }

        /// <summary>
        /// Use this when the request id is known at construction; the other constructor leaves it 0
        /// until it is set.
        /// </summary>
        public AbstractResponse(OperationCodes code, long requestUID)
        {
            this.code = code;
            this.requestUID = requestUID;
        }
    }
}
