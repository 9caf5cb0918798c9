namespace WarhammerCommon.Login
{
    /// <summary>
    /// The login server's answer: an error, or the address of the game server to continue with
    /// </summary>
    public class LoginResponse : WarhammerCommon.Protocol.IResponse
    {
        public SelroVan.Operations.LoginResponse.LoginError Error;
        public string GameServerAdress;
    }
}
