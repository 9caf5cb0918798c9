/*
 * Local craft operation. Unless an enhancer is used, it rolls against the craft level's fail
 * chance; on success it picks a card through GetCard. The result goes into a CraftCardResponse.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class CraftCardRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public AccountUtils.CraftLevel craftLevel;
        [DataAttribute(code = 1)]
        public bool useCraftEnhancer;

        public CraftCardRequest() : base(OperationCodes.CraftCards)
        {
        }

        protected override void ExecuteImpl()
        {
            CraftChanceData chanceData = CraftChancesDB.Get(craftLevel);
            // Stays 0 when the craft fails, and that 0 is what the response carries.
            int cardId = 0;
            // With the enhancer the roll is skipped. Otherwise a roll of at least failChance
            // succeeds: with failChance 250, a roll of 249 fails and 250 succeeds.
            if (useCraftEnhancer || GameUtils.Random(1000) >= chanceData.failChance)
            {
                cardId = GetCard(ServerRequest.account, craftLevel);
            }
            this.response = new CraftCardResponse(cardId);
            Log.Debug("Crafted card " + cardId + CardsDB.Get(cardId));
        }

        private static int GetCard(AccountData account, AccountUtils.CraftLevel craftLevel)
        {
            // Until tutorial steps 3 and 4 are both completed, a fixed card id is returned in
            // place of a generated one.
            if (!GameUtils.IsTutorialCompleted(account, 3))
            {
                return 5030;
            }
            else if (!GameUtils.IsTutorialCompleted(account, 4))
            {
                return 191200;
            }
            else
            {
                return AccountUtils.CreateCard(craftLevel, account, false);
            }
        }
    }
}
