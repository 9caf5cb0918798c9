/*
 * Error reply that pairs the UID of the failed request with its error message.
 */
namespace WarhammerCommon.Protocol.Responses
{
    public class ErrorResponse : IResponse
    {
        public long requestUID;
        public string ErrorMessage;

        public long GetRequestUID()
        {
            return requestUID;
        }
    }
}
