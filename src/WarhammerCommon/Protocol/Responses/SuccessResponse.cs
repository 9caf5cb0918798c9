/*
 * Success reply holding only the UID of the request it answers.
 */
namespace WarhammerCommon.Protocol.Responses
{
    public class SuccessResponse : IResponse
    {
        public long requestUID;

        public long GetRequestUID()
        {
            return requestUID;
        }
    }
}
