/*
 * Abstract user that receives server events, exposes account data and reports whether it is AI.
 */
using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan
{
    public abstract class AbstractUser
    {
        public abstract void SendServerEvent(AbstractEvent e);

        public abstract AccountData GetAccountData();

        public abstract bool IsAi();
    }
}
