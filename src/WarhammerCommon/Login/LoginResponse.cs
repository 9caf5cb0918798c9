/*
 * Login reply sent under tag 3, carrying a login error code and a game server address.
 */
namespace WarhammerCommon.Login
{
    public class LoginResponse : WarhammerCommon.Protocol.IResponse
    {
        public SelroVan.Operations.LoginResponse.LoginError Error;
        public string GameServerAdress;
    }
}
