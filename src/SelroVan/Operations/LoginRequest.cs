/*
 * Login request carrying the login, a tutorial-start flag, and optional client version and device
 * id. It also defines constant host:port strings for IPv6, production and beta game servers.
 */
namespace SelroVan.Operations
{
    public class LoginRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string login;
        [DataAttribute(code = 1)]
        public bool isTutorialStarting;
        [DataAttribute(code = 2, isOptional = true)]
        public string clientVersion;
        [DataAttribute(code = 3, isOptional = true)]
        public string deviceId;

        public LoginRequest() : base(OperationCodes.Login)
        {
        }

        /// <summary>
        /// Each constant is a host and port joined by a colon.
        /// </summary>
        public const string IPV6_STUB_GAME_SERVER_ADDRESS = "host-v6.server.example:9500";
        public const string DIRECT_PROD_GAME_SERVER_ADDRESS = "host-main.server.example:443";
        public const string DIRECT_BETA_GAME_SERVER_ADDRESS = "host-test.server.example:443";
    }
}
