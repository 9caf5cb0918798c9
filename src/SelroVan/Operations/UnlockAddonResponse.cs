/*
 * Reply to UnlockAddon with an optional cash-and-cards reward, which is null when none is set.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class UnlockAddonResponse : AbstractResponse
    {
        [DataAttribute(code = 0, isOptional = true)]
        public GameUtils.CashAndCardsReward reward;

        public UnlockAddonResponse() : base(OperationCodes.UnlockAddon)
        {
        }
    }
}
