/*
 * Login reply. error is always sent and the game server address is optional. LoginError values go
 * out as 0, 1 and 2 in declaration order.
 */
namespace SelroVan.Operations
{
    public class LoginResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public LoginError error;
        [DataAttribute(code = 1, isOptional = true)]
        public string gameServerAdress;

        public LoginResponse() : base(OperationCodes.Login)
        {
        }

        public enum LoginError
        {
            None,
            ClientOutdated,
            Maintenance
        }
    }
}
