using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan
{
    // A player of a match as the game logic sees it: a team's owner that gets the server events
    public abstract class AbstractUser
    {
        public abstract void SendServerEvent(AbstractEvent e);

        public abstract AccountData GetAccountData();

        public abstract bool IsAi();
    }
}
