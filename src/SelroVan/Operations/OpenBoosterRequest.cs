/*
 * Local booster opening. It creates GameParameters.boosterCardsCount cards at Booster craft level
 * and returns their ids in creation order.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class OpenBoosterRequest : AbstractOperation
    {
        public OpenBoosterRequest() : base(OperationCodes.OpenBooster)
        {
        }

        protected override void ExecuteImpl()
        {
            int[] cardIds = new int[GameParameters.boosterCardsCount];

            bool hasOnlyCommonCards = true;
            bool hasOnlyBoosterCommonCards = false;
            for (int i = 0; i < cardIds.Length; i++)
            {
                // If every earlier card was Common, the last card is created with the flag set.
                // With 5 cards and four Commons, card 5 gets true. With a single-card booster,
                // that card gets true.
                if (i == cardIds.Length - 1 && hasOnlyCommonCards)
                {
                    hasOnlyBoosterCommonCards = true;
                }

                cardIds[i] = AccountUtils.CreateCard(AccountUtils.CraftLevel.Booster, ServerRequest.account, hasOnlyBoosterCommonCards);
                var card = CardsDB.Get(cardIds[i]);
                // Stays true only while every card created so far is Common; one non-Common card
                // clears it for good.
                hasOnlyCommonCards &= card.rarity == CardData.Rarity.Common;
            }
            base.response = new OpenBoosterResponse(cardIds);
        }
    }
}
