/*
 * User backed by the local account: its server events go straight to the scene's GameLogic through
 * the IPhotonListener interface, and it is never AI.
 */
using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan
{
    public class LocalUser : AbstractUser
    {
        public override void SendServerEvent(AbstractEvent e)
        {
            ((IPhotonListener)SingletonOneScene<GameLogic>.Instance()).OnServerEvent(e);
        }

        public override AccountData GetAccountData()
        {
            return ServerRequest.account;
        }

        public override bool IsAi()
        {
            return false;
        }
    }
}
