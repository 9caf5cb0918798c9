/*
 * Defines the CARD attack action as the card-use request's action value.
 */
using SelroVan.GameOperations;

namespace SelroVan.Stats
{
    public class ServerPlayer
    {
        public enum AttackAction : byte
        {
            CARD = UseCardRequest.ACTION_USE
        }
    }
}
