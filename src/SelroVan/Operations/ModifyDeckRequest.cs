/*
 * Request with an armor type and a required int-to-int map, deckCards, describing that deck's
 * contents.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class ModifyDeckRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public AccountData.ArmorType armorType;
        [DataAttribute(code = 1)]
        public Dictionary<int, int> deckCards;

        public ModifyDeckRequest() : base(OperationCodes.ModifyDeck)
        {
        }
    }
}
