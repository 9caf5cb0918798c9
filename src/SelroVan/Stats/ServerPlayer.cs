using SelroVan.GameOperations;

namespace SelroVan.Stats
{
    public class ServerPlayer
    {
        // What a player's unit does with a card, as UseCardRequest's action
        public enum AttackAction : byte
        {
            CARD = UseCardRequest.ACTION_USE
        }
    }
}
